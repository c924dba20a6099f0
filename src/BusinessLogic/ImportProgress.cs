/*
 * Supplies the progress texts for importing files. The main text is the file name, the detail is
 * the completed count against the total, and the caption is fixed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.Vci.Util.BusinessLogic;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.BusinessLogic
{
    /// <summary>
    /// Represents the import progress of the Vci import.
    /// </summary>
    internal class ImportProgress : SimpleVciProgress<ISafeFileInfo>
    {
        public ImportProgress(IEnumerable<ISafeFileInfo> allItems, IProgressService progressService)
            : base(allItems, progressService)
        {
        }

        protected override MultilingualText GetMainTextForItem(ISafeFileInfo currentItem)
        {
            // A null item throws before the file name is read.
            if (currentItem is null)
            {
                throw new ArgumentNullException(nameof(currentItem));
            }

            // Only the file name goes into the text, without its directory.
            return GetResourceText(nameof(MainText), currentItem.FileInfo.Name);
        }

        protected override MultilingualText GetDetailedTextForItem(ISafeFileInfo currentItem)
        {
            // Uses the completed count rather than the item's position, so with two of five files
            // done the arguments are "2" and "5".
            return GetResourceText(nameof(DetailedText),
                CountOfCompletedItems.ToString(CultureInfo.CurrentCulture),
                AllItems.Count.ToString(CultureInfo.CurrentCulture));
        }

        protected override MultilingualText GetDialogCaption()
        {
            return GetResourceText(nameof(DialogCaption));
        }
    }
}
