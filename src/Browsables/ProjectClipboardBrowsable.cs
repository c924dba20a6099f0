using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Util.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.Browsables
{
    /// <summary>
    /// A browsable used for contextual help in the clipboard, which are written as files that need to be transferred between
    /// processes at application exit.
    /// We cannot simply use the original browsable, because it's a PluginObjectsBrowsable pointing to tons of memory and would
    /// bloat the memory on the StreamingContext.
    /// </summary>
    [Private]
    internal class ProjectClipboardBrowsable : VciBrowsableWrapperBase
    {
        public ProjectClipboardBrowsable(IBrowsable innerBrowsable)
            : base(innerBrowsable)
        {
        }

        /// <summary>
        /// A lightweight type info that depends only on the wrapper's type, so clipboard data does
        /// not hold onto the inner object's type description.
        /// </summary>
        internal override IBrowsableTypeInfo OnGetBrowsableType()
        {
            return new VciClipboardBrowsableTypeInfo(GetType());
        }

        private class VciClipboardBrowsableTypeInfo : IBrowsableTypeInfo
        {
            private readonly Type m_Type;

            internal VciClipboardBrowsableTypeInfo(Type type)
            {
                m_Type = type;
            }

            public string TypeName
            {
                get { return m_Type.FullName; }
            }

            public IBrowsableTypeInfo[] GetBaseTypes()
            {
                return Array.Empty<IBrowsableTypeInfo>();
            }

            public ImageResource GetIcon()
            {
                return null;
            }

            public MultiLanguageString GetLocalizedAttributeName(string attributeName)
            {
                // Attribute names are returned as given, without localization.
                return attributeName;
            }

            public MultiLanguageString GetLocalizedTypeName(bool plural)
            {
                return new MultiLanguageString(TypeName);
            }

            public string GetNameOfNameAttribute()
            {
                return "Name";
            }
        }
    }
}
