using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Basics.Extensions;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.CommonServices.CommonObjectIdService.Provider;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.ClipboardService;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
	/// <summary>
	/// Basic browsable for directories and files in the BLMOProject
	/// </summary>
	[Private]
	abstract class BrowsableBase : IBrowsable, IBrowsableTypeInfo, IObjectScopeProvider, IServiceProvider, IStrongCommonObjectIdSupport
	{
		IPropertyContainer m_PropertyContainer;
		IPropertyAdapter m_WorkspacePropertyAdapter;
		readonly IVciViewModel m_VciViewModel;

		internal BrowsableBase(IVciViewModel vciViewModel)
		{
			m_VciViewModel = vciViewModel; 
		}

        /// <summary>
		/// Get property adapters
		/// </summary>
		/// <returns></returns>
		protected abstract IEnumerable<IPropertyAdapter> GetPropertyAdapters();

		/// <summary>
		/// Returns the singular type name
		/// </summary>
		protected abstract string SingleTypeName { get; }

		/// <summary>
		/// Returns the plural type name
		/// </summary>
		protected abstract string PluralTypeName { get; }


		/// <summary>
		/// Gets or builds a property container.
		/// </summary>
		/// <returns></returns>
		private IPropertyContainer GetOrBuildPropertyContainer()
		{
			if(m_PropertyContainer == null)
			{
				// The container is built once and cached, so adapters from GetPropertyAdapters are
				// created on the first request only. Subclass adapters come first and the
				// workspace adapter is always appended last.
				m_PropertyContainer = new PropertyContainer(GetPropertyAdapters().ToArray().Concat(GetMandatoryProperties()).ToArray());
			}
			return m_PropertyContainer;
		}


		private IEnumerable<IPropertyAdapter> GetMandatoryProperties ()
		{
			// Goes through the getter so the container and any direct caller share the same cached
			// workspace adapter instance.
			yield return GetWorkspacePropertyAdapter();
		}


		/// <summary>
		/// Builds and returns the workspace property adapter
		/// </summary>
		/// <returns>property adapter for the workspace property</returns>
		public IPropertyAdapter GetWorkspacePropertyAdapter ()
		{
			// Lazily created and reused, so repeated calls return one adapter bound to this
			// browsable.
			return m_WorkspacePropertyAdapter ?? (m_WorkspacePropertyAdapter = new WorkspacePropertyAdapter(this, m_VciViewModel));
		}
		
		/// <summary>
		/// Gets value indicating whether this object is marked as deleted
		/// </summary>
		bool IBrowsable.IsDeleted
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is a link
		/// </summary>
		/// <returns>true if this object is a link</returns>
		bool IBrowsable.IsLink
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the browser supports multi-relation-queries
		/// </summary>
		bool IBrowsable.SupportsMultiRelationQuery
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the type name
		/// </summary>
		string IBrowsableTypeInfo.TypeName
		{
			get
			{
				// Each concrete subclass reports its own full type name, so parent and subfolder
				// entries have distinct type names.
				return this.GetType().FullName;
			}
		}

		/// <summary>
		/// Gets the base types for this type
		/// </summary>
		/// <returns>array of base types</returns>
		IBrowsableTypeInfo[] IBrowsableTypeInfo.GetBaseTypes()
		{
			// No base types are reported for these browsables.
			return null;
		}

		/// <summary>
		/// Gets the browsable type definition
		/// </summary>
		/// <returns>the browsable type definition</returns>
		IBrowsableTypeInfo IBrowsable.GetBrowsableType()
		{
			return this;
		}

		/// <summary>
		/// Gets the associated icon respresenting this type
		/// </summary>
		/// <returns>image resource path</returns>
		ImageResource IBrowsableTypeInfo.GetIcon()
		{
			return null;
		}

		/// <summary>
		/// Returns the localized name for an attribute
		/// </summary>
		/// <param name="attributeName">name of attribute</param>
		/// <returns>localized attribute name</returns>
		MultiLanguageString IBrowsableTypeInfo.GetLocalizedAttributeName(string attributeName)
		{
			// Just return the parameter, since
			// no localization infos are available
			return new MultiLanguageString(attributeName);
		}

		/// <summary>
		/// Gets the localized type name
		/// </summary>
		/// <returns>localized type name</returns>
		MultiLanguageString IBrowsableTypeInfo.GetLocalizedTypeName(bool plural)
		{
			// No localization infos are available
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns the name of the name-attribute
		/// </summary>
		/// <returns>name of the name attribute</returns>
		string IBrowsableTypeInfo.GetNameOfNameAttribute()
		{
			return "Name";
		}

		/// <summary>
		/// Gets related objects
		/// </summary>
		/// <param name="relationNames">names of relation roles</param>
		/// <param name="filter">browsing filter</param>
		/// <param name="sorter">browsing sorter</param>
		/// <param name="preloadAttributes">array of attribute names to be preloaded</param>
		/// <param name="collectionBehavior">collection behavior</param>
		/// <returns>browsable collection</returns>
		IBrowsableCollection IBrowsable.GetRelatedObjects(string[] relationNames, IBrowsingFilter filter, IBrowsingSorter sorter, string[] preloadAttributes, BrowsableCollectionBehavior collectionBehavior)
		{
			return GetRelatedObjects(relationNames, filter, sorter, preloadAttributes, collectionBehavior);
		}

		/// <summary>
		/// Gets related objects
		/// </summary>
		/// <param name="relationNames">names of relation roles</param>
		/// <param name="filter">browsing filter</param>
		/// <param name="sorter">browsing sorter</param>
		/// <param name="preloadAttributes">array of attribute names to be preloaded</param>
		/// <param name="collectionBehavior">collection behavior</param>
		/// <returns>browsable collection</returns>
		protected virtual IBrowsableCollection GetRelatedObjects(string[] relationNames, IBrowsingFilter filter, IBrowsingSorter sorter, string[] preloadAttributes, BrowsableCollectionBehavior collectionBehavior)
		{
			// no relation objects
			return null;
		}

		/// <summary>
		/// Returns <c>true</c> if this <see cref="IObjectScopeProvider"/> acts as
		/// a scope root.
		/// </summary>
		bool IObjectScopeProvider.IsScopeRoot
        {
			get { return false; }
        }

		/// <summary>
		/// Returns the <see cref="ObjectScope"/> of this
		/// <see cref="IObjectScopeProvider"/>, or <c>null</c> if this
		/// <see cref="IObjectScopeProvider"/> doesn't provide this information.
		/// </summary>
		ObjectScope IObjectScopeProvider.Scope
		{
			get
			{
				// The scope is keyed by the workspace core object's Guid, so all browsables of one
				// workspace share the same scope.
				Guid guid = ServiceProviderHelper.AccessService<ICoreObject>(((IVciViewModelInternal)m_VciViewModel).Workspace).Guid;
				return new ObjectScope("Workspace", guid.ToString());
			}
		}

		/// <summary>
		/// Returns the <see cref="ObjectScopePath"/> for this
		/// <see cref="IObjectScopeProvider"/>.
		/// </summary>
		ObjectScopePath IObjectScopeProvider.ScopePath
		{
			get
			{
				// The path is copied from the workspace's own scope path before appending, so the
				// workspace provider's path is not modified.
				ObjectScopePath path = new ObjectScopePath(ServiceProviderHelper.AccessService<IObjectScopeProvider>(ServiceProviderHelper.AccessService<ICoreObject>(((IVciViewModelInternal)m_VciViewModel).Workspace)).ScopePath);
				// The workspace scope is appended as the last path element.
				path.Add(((IObjectScopeProvider)this).Scope);
				return path;
			}
		}


		/// <summary>
		/// The ID of the CommonObjectIdResolver DLC.
		/// </summary>
		string IStrongCommonObjectIdSupport.ResolverDlcId
		{
			get
			{
                // Returns hard coded DLC ID.
				return "Siemens.Automation.CommonServices.Library.Services.GlobalLibraryInfoCommonObjectIdResolver";
			}
		}


		/// <summary>
		/// Writes the CommonObjectId representing the specified object. 
		/// </summary>
		/// <param name="commonObject">The object to be identified. Can be <c>null</c>.</param>
		/// <param name="writer">The CommonObjectIdWriter. Cannot be <c>null</c>.</param>
		/// <returns>
		/// Can return an ID that will be used as an alias. Otherwise <c>null</c>.
		/// </returns>
		object IStrongCommonObjectIdSupport.WriteId(object commonObject, ICommonObjectIdWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			// Every browsable writes the same constant string, so the written ID does not
			// distinguish individual objects.
			writer.WriteString("Browsable base class ID");
			return null;
		}


		/// <summary>
		/// Writes a relative CommonObjectId based on the base one for the specified object. 
		/// </summary>
		/// <param name="commonObject">The object to be identified. Can be <c>null</c>.</param>
		/// <param name="writer">The CommonObjectIdWriter. Cannot be <c>null</c>.</param>
		/// <param name="baseObject">The baseObject to write relative for. Can be <c>null</c>.</param>
		/// <returns>
		/// Can return an ID that will be used as an alias. Otherwise <c>null</c>.
		/// </returns>
		object IStrongCommonObjectIdSupport.WriteRelativeId(object commonObject, ICommonObjectIdWriter writer, object baseObject)
		{
			// Callers of WriteRelativeId must be prepared for this exception.
			throw new NotSupportedException("BLMO does not support relative CommonObjectIds.");
		}


		/// <summary>
		/// Returns the UI base/GUI model level interface which is associated with the specified service ID.
		/// </summary>
		/// <param name="serviceType"> service type</param>
		/// <returns> Returns the UI base/GUI model level interface which is associated with the specified service ID.</returns>
		object IServiceProvider.GetService(Type serviceType)
		{
			if (serviceType == typeof(IBrowsable))
			{
				return this;
			}

			if (serviceType == typeof(IBrowsableTypeInfo))
			{
				return this;
			}

			if (serviceType == typeof(IPropertyContainer))
			{
				// Shares the cached container, so all requests see the same adapters.
				return GetOrBuildPropertyContainer();
			}
			
			if(serviceType == typeof(IClipboardTarget))
			{
				// A new target is created on every request and holds no reference to this
				// browsable.
				return new WorkspaceClipboardTarget(); // no own target type currently required, use transaction-less implementation
			}

			if (serviceType == typeof(IClipboardSource))
			{
				// Source and formattable get a new instance per request that wraps this browsable.
				return new WorkspaceClipboardSource(this);
			}

			if (serviceType == typeof(IClipboardFormattable))
			{
				return new WorkspaceClipboardFormattable(this);
			}

			if (serviceType == typeof(IObjectScopeProvider))
			{
				return this;
			}

			if (serviceType == typeof(IStrongCommonObjectIdSupport))
			{
				return this;
			}

			if (serviceType == typeof(IVciViewModel))
			{
				return m_VciViewModel;
			}

			if (serviceType == typeof(IWorkspace))
			{
				// The view model is cast to its internal interface, which must be implemented or
				// this throws InvalidCastException.
				return ((IVciViewModelInternal)m_VciViewModel).Workspace;
			}

			if (serviceType == typeof(IWorkingContextProvider))
			{
				return ((IVciViewModelInternal)m_VciViewModel).Workspace.GetService<IWorkingContextProvider>();
			}

			// Unknown service types yield null instead of throwing.
			return null;
		}

    }
}
