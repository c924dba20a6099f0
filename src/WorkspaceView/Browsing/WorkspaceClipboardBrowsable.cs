using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Util.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
	/// <summary>
	/// A browsable wrapper which is used on callbacks from the workspace view for pasted or
	/// duplicated objects. A callback handler will require a specific type, which is given
	/// by <see cref="GetBrowsableType"/>
	/// </summary>
	[Private]
	class WorkspaceClipboardBrowsable : VciBrowsableWrapperBase
	{
		/// <summary>
		/// Initializes a new instance of the WorkspaceClipboardBrowsable class
		/// </summary>
		/// <param name="innerBrowsable">The innerBrowsable to set</param>
		public WorkspaceClipboardBrowsable(IBrowsable innerBrowsable)
			: base(innerBrowsable)
		{
		}

		/// <summary>
		/// Gets the browsable type (must be implemented!)
		/// </summary>
		internal override IBrowsableTypeInfo OnGetBrowsableType()
		{
			// A new type info is created on each call, reporting this wrapper's runtime type
			// instead of the inner browsable's type.
			return new VciClipboardBrowsableTypeInfo(GetType());
		}

		/// <summary>
		/// Minimal type info that lets callback handlers recognise clipboard-wrapped objects by
		/// type name.
		/// </summary>
		private class VciClipboardBrowsableTypeInfo : IBrowsableTypeInfo
		{
			/// <summary>
			/// All browsables of this wrapper are in fact the received browsable type, but don't implement the
			/// requested type. Therefore, the click handler may cast into the browsable by the native type.
			/// </summary>
			private readonly Type m_Type;

			/// <summary>
			/// Creates a new <see cref="VciClipboardBrowsableTypeInfo"/> for the specified type.
			/// </summary>
			/// <param name="type"></param>
			internal VciClipboardBrowsableTypeInfo(Type type)
			{
				m_Type = type;
			}

			/// <summary>
			/// Gets the type name
			/// </summary>
			public string TypeName
			{
				get
				{
					return m_Type.FullName;
				}
			}

			/// <summary>
			/// Gets the base types for this type
			/// </summary>
			public IBrowsableTypeInfo[] GetBaseTypes()
			{
				// An empty array, not null, so callers can iterate the base types without a null
				// check.
				return new IBrowsableTypeInfo[]
					   {
						   // empty parent list, we did not inherit anything
					   };
			}

			/// <summary>
			/// Gets the associated icon respresenting this type
			/// </summary>
			/// <returns>image resource path</returns>
			public ImageResource GetIcon()
			{
				return null;
			}

			/// <summary>
			/// Returns the localized name for an attribute
			/// </summary>
			/// <param name="attributeName">name of attribute</param>
			/// <returns>localized attribute name</returns>
			public MultiLanguageString GetLocalizedAttributeName(string attributeName)
			{
				// Uses an implicit conversion from string, so the name is returned unlocalised.
				return attributeName;
			}

			/// <summary>
			/// Gets the localized type name
			/// </summary>
			/// <returns>localized type name</returns>
			public MultiLanguageString GetLocalizedTypeName(bool plural)
			{
				// this type is will not be display in the workspace view
				return new MultiLanguageString(TypeName);
			}

			/// <summary>
			/// Returns the name of the name-attribute
			/// </summary>
			/// <returns>name of the name attribute</returns>
			public string GetNameOfNameAttribute()
			{
				return "Name";
			}
		}
	}
}
