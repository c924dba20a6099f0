/*
 * Supplies the progress texts for exporting browsables. The main text is the item's name, the
 * detail is its position among all items, and the caption is fixed. The base class holds the item
 * list.
 */
using System.Collections.Generic;
using System.Globalization;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices.GenericBrowser.Extensions;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.Vci.Util.BusinessLogic;

namespace Siemens.Automation.Vci.ViewModel.UI.BusinessLogic
{
    /// <summary>
    /// Represents the export progress of the Vci export.
    /// </summary>
    internal class ExportProgress : SimpleVciProgress<IBrowsable>
    {
        public ExportProgress(IEnumerable<IBrowsable> allItems, IProgressService progressService)
            : base(allItems, progressService)
        {
        }

        protected override MultilingualText GetMainTextForItem(IBrowsable currentItem)
        {
            // The resource is looked up by the name "MainText" and filled with the item's name
            // value.
            return GetResourceText(nameof(MainText), currentItem.NameValue().ToString()!);
        }

        protected override MultilingualText GetDetailedTextForItem(IBrowsable currentItem)
        {
            // The position is the zero-based IndexOf result plus one, so the third of five items
            // gives the arguments "3" and "5".
            return GetResourceText(nameof(DetailedText),
                (AllItems.IndexOf(currentItem) + 1).ToString(CultureInfo.CurrentCulture),
                AllItems.Count.ToString(CultureInfo.CurrentCulture));
        }

        protected override MultilingualText GetDialogCaption()
        {
            return GetResourceText(nameof(DialogCaption));
        }
    }
}
