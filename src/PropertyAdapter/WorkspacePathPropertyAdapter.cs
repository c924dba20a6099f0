/*
 * Exposes the parent project's workspace-relative path as an editable string and validates typed
 * characters. Reading returns the entry's relative path, or an empty string when there is no
 * workspace or entry. Writing a blank value deletes an existing entry through a command. A
 * non-blank value sets the existing entry's relative path, or creates a new entry through a
 * command when none exists. Change handlers are passed on to a file-monitoring adapter, and
 * changes from an optional enabled-state adapter are re-raised from this adapter.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.Workflow.BL.CommandData;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
   [Private]
   class WorkspacePathPropertyAdapter : IPropertyAdapter, IPropertyValidateValue
   {
      #region private members
      private readonly IBrowsable m_ParentBrowsable;
      private readonly IVciViewModelInternal m_ViewModel;
      private readonly IPropertyAdapter m_WorkspaceFileMonitoringAdapter;
      private readonly IVciSupportProvider m_VciSupportProvider;
      private readonly IWorkspaceStorageQueryHelper m_WorkspaceStorageQueryHelper;
      /// <summary>
      /// This adapter can be null, and every use of it is guarded.
      /// </summary>
      readonly IPropertyAdapter m_EnabledObjectPropertyAdapter;

      #endregion private members

      #region constructor
      internal WorkspacePathPropertyAdapter(IBrowsable parentBrowsable, IVciViewModelInternal viewModel,
          IPropertyAdapter workspaceFileMonitoringAdapter, IVciSupportProvider vciSupportProvider, IWorkspaceStorageQueryHelper storageQueryHelper, IPropertyAdapter enabledObjectPropertyAdapter)
      {
         m_ParentBrowsable = parentBrowsable;
         m_ViewModel = viewModel;
         m_WorkspaceFileMonitoringAdapter = workspaceFileMonitoringAdapter;
         m_VciSupportProvider = vciSupportProvider;
         m_WorkspaceStorageQueryHelper = storageQueryHelper;
         m_EnabledObjectPropertyAdapter = enabledObjectPropertyAdapter;
      }

      #endregion constructor

      #region public member

      #region IPropertyAdapter

      event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
      {
         add
         {
            // Subscribers are attached to the file-monitoring adapter as well, so its
            // notifications reach them directly with that adapter's own arguments.
            m_WorkspaceFileMonitoringAdapter.PropertyChanged += value;
            m_PropertyChanged += value;
            if (m_EnabledObjectPropertyAdapter != null)
            {
               m_EnabledObjectPropertyAdapter.PropertyChanged += StateAdapterPropertyChanged;
            }
         }
         remove
         {
            m_WorkspaceFileMonitoringAdapter.PropertyChanged -= value;
            m_PropertyChanged -= value;
            if (m_EnabledObjectPropertyAdapter != null)
            {
               m_EnabledObjectPropertyAdapter.PropertyChanged -= StateAdapterPropertyChanged;
            }
         }
      }

      void StateAdapterPropertyChanged(object sender, PropertyAdapterUpdateEventArgs e)
      {
         // With no subscribers there is nothing to re-raise.
         if (m_PropertyChanged == null)
         {
            return;
         }
         // The state adapter's change is re-raised with this adapter as the sender, with the
         // reason Name and with UpdateControlState set, instead of forwarding the original
         // arguments.
         var adapterUpdateEventArgs = new PropertyAdapterUpdateEventArgs
            {
               PropertyChangedReason = PropertyChangedReason.Name,
               UpdateControlState = true
            };
         m_PropertyChanged(this, adapterUpdateEventArgs);
      }

      public object GetService(Type serviceType)
      {
         // Only a request for IPropertyValidateValue is answered, with this object, and any other
         // service type gets null.
         if (serviceType != typeof(IPropertyValidateValue))
         {
            return null;
         }
         return this;
      }

      private event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;

      public object PropertyValue
      {
         get
         {
            if (m_ViewModel.Workspace == null)
            {
               // An empty string is returned rather than null when there is no workspace or entry.
               return "";
            }

            // The cast requires the parent to be a ProjectBrowsable, and any other browsable
            // throws InvalidCastException.
            var projectGuid = ((ProjectBrowsable)m_ParentBrowsable).Guid;
            IWorkspaceEntry workspaceEntry;

            if (!m_ViewModel.Workspace.TryGetWorkspaceEntryForObject(projectGuid, out workspaceEntry))
            {
               return "";
            }
            return workspaceEntry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.PropertyValue;
         }
         set
         {
            // The parent is retained on every assignment, including blank ones that end up
            // changing nothing.
            m_ViewModel.RetainedBrowsables.Retain(m_ParentBrowsable);
            // The value is cast to string and converted before the blank checks below, so it is
            // converted even when it is blank.
            var safeRelativeFilePath = SafeRelativeFilePath.Create((string)value);
            var workspace = m_ViewModel.Workspace;

            if (workspace != null)
            {
               var projectGuid = ((ProjectBrowsable)m_ParentBrowsable).Guid;

               IWorkspaceEntry workspaceEntry;
               if (workspace.TryGetWorkspaceEntryForObject(projectGuid, out workspaceEntry))
               {
                  // A blank or whitespace-only value on an existing entry deletes that entry
                  // through a command run by the command processor of the parent's working
                  // context.
                  if (string.IsNullOrWhiteSpace((string)value))
                  {
                     ICommandProcessor commandProcessor =
                        new CommonServiceLoader(
                           WorkingContext.FindWorkingContextForGivenObjects(new IBrowsable[] { m_ParentBrowsable })).
                           LoadCommandProcessor();
                     new DeleteWorkspaceEntryCommandData(new[] { workspaceEntry }).Execute(commandProcessor);
                  }
                  else
                  {
                     // A non-blank value on an existing entry is written straight into the entry's
                     // relative path adapter, without a command.
                     workspaceEntry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.PropertyValue = safeRelativeFilePath.RelativePath;
                  }
                  // Returning here keeps an existing entry from also reaching the create path
                  // below.
                  return;
               }
            }

            // When there is no entry or no workspace, blank input does nothing.
            if (string.IsNullOrWhiteSpace((string)value))
            {
               return;
            }
            var serviceLoader = new CommonServiceLoader(WorkingContext.FindWorkingContextForGivenObjects(new IBrowsable[] { m_ParentBrowsable }));
            ICommandProcessor processor = serviceLoader.LoadCommandProcessor();

            // The workspace passed here is the one read above, which can be null when the view
            // model has no workspace.
            new CreateWorkspaceEntryCommandData(m_ParentBrowsable, safeRelativeFilePath, workspace).Execute(processor);
         }
      }

      void IPropertyAdapter.SetValueWithoutCommand(object value)
      {
         // Only the PropertyValue setter can change the value; this explicit member always throws.
         throw new NotSupportedException("This property adapter doesn't support being set directly");
      }

      public TypeConverter TypeConverter
      {
         get
         {
            return TypeDescriptor.GetConverter(typeof(string));
         }
      }

      public object TypeEditor
      {
         get
         {
            return null;
         }
      }

      bool IPropertyAdapter.ReadOnly
      {
         get
         {
            // Read-only follows the core persistence flag, so the path becomes editable or fixed
            // together with the project's storage.
            return m_ViewModel.CorePersistence.IsReadOnly;
         }
      }

      bool IPropertyAdapter.Browsable
      {
         get
         {
            return true;
         }
      }

      bool IPropertyAdapter.Enable
      {
         get
         {
            return true;
         }
      }

      string IPropertyAdapter.PropertyName
      {
         get
         {
            return "WorkspacePath";
         }
      }

      object IPropertyAdapter.PropertyOwner
      {
         get
         {
            return m_ParentBrowsable;
         }
      }

      Type IPropertyAdapter.PropertyType
      {
         get
         {
            return typeof(string);
         }
      }

      #endregion IPropertyAdapter

      #region IPropertyValidateValue

      /// <summary>
      /// Rejects a path that holds one of the characters GetInvalidPathCharacters lists, or another
      /// character the platform forbids in a path; the message names the characters. The
      /// platform's own directory separator stays allowed.
      /// </summary>
      bool IPropertyValidateValue.ValidateValue(object inputValue, ITypeDescriptorContext typeContext, System.Globalization.CultureInfo cultureInfo, IErrorInfo errorInfo)
      {
         // Each occurrence of the directory separator followed by a space is removed from the
         // space-separated list, so the first test below never rejects the separator.
         string invalidPathCharacters = GetInvalidPathCharacters().Replace(Path.DirectorySeparatorChar + " ", "");
         string path = inputValue as string ?? string.Empty;
         foreach (char character in path)
         {
            // The first test skips whitespace, so the spaces that separate entries in the list do
            // not reject spaces in the input. The second test checks the platform's full list,
            // including the control characters the listed string leaves out. For example, "a*b"
            // fails on '*'.
            if ((!Char.IsWhiteSpace(character) && invalidPathCharacters.IndexOf(character) >= 0)
               || Array.IndexOf(Path.GetInvalidPathChars(), character) >= 0)
            {
               if (errorInfo != null)
               {
                  // The message names the listed characters, with the trailing space trimmed off.
                  errorInfo.ErrorDescription = MultilingualTextFactory.CreateResourceBased("WorkspacePathInvalidCharsError", typeof(WorkspacePathPropertyAdapter), invalidPathCharacters.Trim()).ToString();
                  errorInfo.ErrorState = ErrorState.Warning;
               }
               return false;
            }
         }

         // Valid input clears any earlier error and state, so a warning from a previous check does
         // not remain.
         if (errorInfo != null)
         {
            errorInfo.ErrorDescription = null;
            errorInfo.ErrorState = ErrorState.None;
         }
         return true;
      }

      #endregion IPropertyValidateValue

      #endregion public member

      #region private member

      /// <summary>
      /// Each kept character is followed by one space. The separator removal and the trim in
      /// ValidateValue depend on that format.
      /// </summary>
      private string GetInvalidPathCharacters()
      {
         // Return a list of invalid path characters.
         // Use the GetInvalidPathChars() function to return an array of chars that are not allowed to be used in path.
         // Combine that list with any additional invalid characters required for our checks below, excluding whitespace and control chars.
         const string wellKnownPathChars = "* ? : / ";    // Well known chars not allowed in path.

         string invalidPathChars = "";
         foreach (char invalidChar in Path.GetInvalidPathChars())
         {
            if (!Char.IsWhiteSpace(invalidChar) && !(Char.IsControl(invalidChar)))
            {
               invalidPathChars += invalidChar + " ";        // Build up character list with required spacing, ignoring whitespace and control chars.
            }
         }

         // Add additional list of well known characters (no need to check for duplicates).
         invalidPathChars += wellKnownPathChars;

         return invalidPathChars;
      }
      #endregion private member
   }
}
