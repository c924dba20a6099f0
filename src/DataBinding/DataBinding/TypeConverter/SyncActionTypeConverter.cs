/*
 * Supplies the editor choices and display texts for a SyncAction property. The offered actions
 * depend on the current value of the status property adapter passed to the constructor: a linked
 * compare status restricts the list to no action and export, otherwise every SyncAction value is
 * offered. ConvertTo turns a SyncAction into a resource-based MultiLanguageString through
 * GetSyncActionText, and ConvertFrom passes a SyncAction value through unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.DataBinding.TypeConverter
{
	[Private]
	class SyncActionTypeConverter : System.ComponentModel.TypeConverter
	{
		public SyncActionTypeConverter(IPropertyAdapter statusPropertyAdapter)
		{
			m_StatusPropertyAdapter = statusPropertyAdapter;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The status is read on every call, so the list follows the status at the moment the
			// editor asks; a null status falls through to the full list, and a non-null value that
			// is not a CompareStatus makes the cast throw.
			if (m_StatusPropertyAdapter.PropertyValue != null && ((CompareStatus)m_StatusPropertyAdapter.PropertyValue).SyncState == SyncState.Linked)
			{
				return new System.ComponentModel.TypeConverter.StandardValuesCollection(new SyncAction[] {SyncAction.NoAction, SyncAction.Export});
			}

			return new System.ComponentModel.TypeConverter.StandardValuesCollection(Enum.GetValues(typeof(SyncAction)));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(MultiLanguageString);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
			 Type destinationType)
		{
			// check if value is null
			if (value == null)
			{
				// Unlike ConvertFrom, a null value here yields null instead of an exception.
				return null; // an null can occur as an incoming argument
			}
			// make sure it is the right target type
			if (destinationType == typeof(MultiLanguageString) && value.GetType() == typeof(SyncAction))
			{
				// Parsing value.ToString() back into SyncAction gives the same enum member as
				// value.
				return GetSyncActionText(
					(SyncAction)Enum.Parse(typeof(SyncAction), value.ToString()));
			}
			return null;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(SyncAction);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// check if value is null
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			// make sure it is the right source type
			if (value.GetType() == typeof(SyncAction))
			{
				return value;
			}
			// Any other source type yields null rather than an exception.
			return null;
		}

		private static MultiLanguageString GetSyncActionText(SyncAction syncAction)
		{
			MultiLanguageString syncActionText = null;
			switch (syncAction)
			{
				case SyncAction.NoAction:
					syncActionText = new MultiLanguageString("SyncAction.NoAction",
						typeof(SyncActionTypeConverter));
					break;
				case SyncAction.Import:
					syncActionText = new MultiLanguageString("SyncAction.Import",
						typeof(SyncActionTypeConverter));
					break;
				case SyncAction.Export:
					syncActionText = new MultiLanguageString("SyncAction.Export",
						typeof(SyncActionTypeConverter));
					break;
			}

			// A SyncAction outside the three handled cases leaves the text null.
			return syncActionText;
		}

		private readonly IPropertyAdapter m_StatusPropertyAdapter;
	}
}
