using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices.SettingsService;
using Siemens.Automation.FrameApplication.SettingsEditor;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.Vci.Util;
using Siemens.Automation.Vci.Util.BusinessLogic;

namespace Siemens.Automation.Vci.ViewModel.UI.Providers
{
	/// <summary>
	/// A user interface subcomponent intended to be inserted into the CompareTool settings in the
	/// extended settings editor.
	/// </summary>
	class CompareToolBrowser : BusinessLogicDlcBase, IPropertyContainer, IPropertyViewControlInfoProvider
	{

		/// <summary>
		/// A string which represents an internal path used to store and retrieve the location of
		/// the CompareTool.
		/// </summary>
		private const string s_CompareToolLocation = @"Vci/Compare/Command";

		/// <summary>
		/// String with the name of the browsing button on the CompareTool settings view 
		/// which is responsible for browsing for the new location of the CompareTool-related executable.
		/// </summary>
		private const string s_CompareToolButton = "CompareToolBrowseButton";


		#region StateProvider

		/// <summary>
		/// The settings service
		/// </summary>
		private ISettingsService SettingsService
		{
			get
			{
				// Resolved on each access instead of being cached.
				return WorkingContext.DlcResolver.Get<ISettingsService>("Siemens.Automation.CommonServices.SettingsService");
			}
		}


		IDictionary<string, object> IPropertyViewControlInfoProvider.GetTargetObjects()
		{
			return new Dictionary<string, object>
			{
				{"Siemens.Automation.Vci.PVCInfoProvider", this},
			};
		}

		#endregion


		#region Required behavior

		/// <summary>
		/// Adds click handlers to the disposed-Event and the Click-Event of the 
		/// controls relevant for the compare tool. In particular this is the Browse-Button
		/// provided by a compare tool subcomponent.
		/// </summary>
		/// <param name="ctrl"></param>
		public void CheckInstanceAfterCreation(Control ctrl)
		{
			// Only the browse button is wired; other controls pass through untouched. A control
			// with a null Name would throw here.
			if (!ctrl.Name.Equals(s_CompareToolButton))
			{
				return;
			}
			ctrl.Click += OnBrowseForCompareToolLocationButtonClick;
			// Hooking Disposed lets the handlers be removed when the button goes away, so this
			// instance is not kept alive by the control.
			ctrl.Disposed += this.OnSubscribedControlDisposed;
		}

		/// <summary>
		/// Unsubscribes the event handlers of the control being disposed.
		/// </summary>
		/// <param name="sender">The Control to be disposed</param>
		/// <param name="e">EventArgs</param>
		private void OnSubscribedControlDisposed(Object sender, EventArgs e)
		{
			Control c = sender as Control;
			// A sender that is not a Control becomes null and is ignored by UnsubscribeEvents.
			UnsubscribeEvents(c);
		}


		/// <summary>
		/// Removes the event handlers of subscribed events
		/// to avoid eventhooks on disposed controls which may result in memory leaks.
		/// </summary>
		private void UnsubscribeEvents(Control subscribedControl)
		{
			if (subscribedControl == null)
			{
				return;
			}
			// Repeats the name check so only handlers that were actually added get removed.
			if (!subscribedControl.Name.Equals(s_CompareToolButton))
			{
				return;
			}
			subscribedControl.Click -= this.OnBrowseForCompareToolLocationButtonClick;
			subscribedControl.Disposed -= this.OnSubscribedControlDisposed;
		}

		/// <summary>
		/// A click handler for the browse button. Evaluates the file chosen by the user and
		/// writes it to a local property.
		/// </summary>
		/// <param name="sender">not used</param>
		/// <param name="e">not used</param>
		private void OnBrowseForCompareToolLocationButtonClick(Object sender, EventArgs e)
		{
			using (var comparerFileDialog = new PlatformOpenFileDialog())
			{
				comparerFileDialog.Filter = "All Executables (*.exe; *.com; *.pif; *.bat; *.cmd) |*.exe; *.com; *.pif; *.bat; *.cmd";
				// On cancel the stored setting is left unchanged.
				if (comparerFileDialog.ShowDialog() == DialogResult.OK)
				{
					// The full path of the chosen file is written directly to the settings service
					// under the compare command key.
					SettingsService.SetValue(s_CompareToolLocation, comparerFileDialog.FileName);
				}
			}
		}

		#endregion


		#region IPropertyContainer members

		/// <summary>
		/// This container exposes no properties, so lookups always return null and Properties is
		/// null, not empty.
		/// </summary>
		public IPropertyAdapter this[string name]
		{
			get { return null; }
		}

		public IList<string> Properties
		{
			get { return null; }
		}

		public event EventHandler ObjectChanged
		{
			add
			{
				m_ObjectChanged += value;
			}
			remove
			{
				// Removing from a null delegate is harmless, so this check only skips a no-op.
				if (m_ObjectChanged != null)
				{
					m_ObjectChanged -= value;
				}
			}
		}

		private EventHandler m_ObjectChanged;

		#endregion
	}
}
