using System;
using System.ComponentModel;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.DataBinding.TypeConverter
{
	/// <summary>
	/// A type converter for the vci workspace property "CurrentDirectory"
	///  - makes the property editor read only to avoid existing files to be overwritten -
	/// </summary>
	[Private]
	class CurrentDirectoryConverter : System.ComponentModel.TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			//be not editable
			return false;
		}
	}
}
