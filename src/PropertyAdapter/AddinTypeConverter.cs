/*
 * Drives a drop-down of add-ins. It offers a fixed array of add-ins as the only allowed standard
 * values and turns an add-in into its name as a MultiLanguageString for display. Conversion from
 * any source type is refused.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Siemens.Automation.Basics;
using Siemens.Automation.Vci.Util;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
    internal class AddinTypeConverter : TypeConverter
    {
        private readonly VciAddIn[] m_VciAddIns;

        internal AddinTypeConverter(VciAddIn[] vciAddIns)
        {
            m_VciAddIns = vciAddIns;
        }

        #region StandardValue

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive standard values restrict the user to the supplied add-ins; free text is not
        /// allowed.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The array is used as given, so its order is the display order.
            return new StandardValuesCollection(m_VciAddIns);
        }

        #endregion

        #region Convert to

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(MultiLanguageString);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A null value throws whatever the destination type.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // A pairing other than VciAddIn to MultiLanguageString returns null rather than
            // falling back to the base converter.
            if ((destinationType == typeof (MultiLanguageString)) && (value is VciAddIn))
            {
                return GetAddInText((VciAddIn) value);
            }

	        return null;
        }
        #endregion

        #region Convert from

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return false;
        }

        /// <summary>
        /// Only null gets an exception; any other value returns null, matching CanConvertFrom
        /// returning false.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            return null;
        }
        #endregion 

        private static MultiLanguageString GetAddInText(VciAddIn vciAddIn)
        {
            // Relies on an explicit conversion of AddInName to MultiLanguageString.
            return (MultiLanguageString)vciAddIn.AddInName;
        }
    }
}
