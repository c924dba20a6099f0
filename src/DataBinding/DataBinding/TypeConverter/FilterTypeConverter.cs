using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Siemens.Automation.Basics;
using Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.DataBinding.TypeConverter
{
	///<summary>
	/// G: we dont use the Vvcdatabinding version because its binding the enum to one of their special enum menus
	/// with a bunch of functions and options which we dont need for this simple enum.
	/// U: wir verwenden die mit Funktionalitaet geladene VVC-Enum-Liste nicht, um unnoetige Funktionalitaet zu vermeiden
	///</summary>

	class FilterTypeConverter: System.ComponentModel.TypeConverter
	{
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
			// All FilterMode values are offered, and exclusive standard values allow no free text.
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(Enum.GetValues(typeof(FilterMode)));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(MultiLanguageString);
		}

		public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
		{
			// check if value is null
			if (value == null)
			{
				// Null is rejected with an exception, unlike SyncActionTypeConverter which returns
				// null.
				throw new ArgumentNullException("value");
			}
			// make sure it is the right target type
			if (destinationType == typeof (MultiLanguageString) && value.GetType() == typeof (FilterMode))
			{
				// Parsing the value's string form converts the boxed value back to FilterMode.
				return GetFilterValue(
					(FilterMode) Enum.Parse(typeof (FilterMode), value.ToString()));
			}
			// Other target or value types give null instead of throwing.
			return null;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(FilterMode);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// check if value is null
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			// make sure it is the right source type
			if (value.GetType() == typeof(FilterMode))
			{
				return value;
			}
			return null;
		}

		private static MultiLanguageString GetFilterValue(FilterMode filterModeOption)
		{
			MultilingualText filterOptionItem = null;
			switch (filterModeOption)
			{
				case FilterMode.ShowAllObjects:
					filterOptionItem = MultilingualTextFactory.CreateResourceBased("FilterMode.ShowAllObjects",
						typeof(FilterTypeConverter));
					break;

				case FilterMode.ShowLinkableObjects:
					filterOptionItem = MultilingualTextFactory.CreateResourceBased("FilterMode.ShowLinkableObjects",
						typeof(FilterTypeConverter));
					break;

				case FilterMode.ShowLinkedObjects:
					filterOptionItem = MultilingualTextFactory.CreateResourceBased("FilterMode.ShowLinkedObjects",
						typeof(FilterTypeConverter));
					break;

				case FilterMode.ShowUnlinkedObjects:
					filterOptionItem = MultilingualTextFactory.CreateResourceBased("FilterMode.ShowUnlinkedObjects",
						typeof(FilterTypeConverter));
					break;
			}

			// FilterMode values not matched above give null.
			return (MultiLanguageString)filterOptionItem;
		}
	}

	/// <summary>
	/// Same conversions as the base, but the drop-down leaves out ShowLinkableObjects.
	/// </summary>
	class FilterWorkspaceViewTypeConverter : FilterTypeConverter
	{
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			var filterOptions = Enum.GetValues(typeof(FilterMode));
			var modifiedList = new ArrayList();
			foreach (FilterMode filterMode in filterOptions)
			{
				if (filterMode != FilterMode.ShowLinkableObjects)
				{
					modifiedList.Add(filterMode);
				}
			}
			// Keeps the remaining values in their enum order.
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(modifiedList);
		}
	}
}
