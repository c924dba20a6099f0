/*
 * Supplies the progress texts for synchronizing workspace entries. The main text is the linked
 * object's name, the detail is the completed count against the total, and the caption is fixed.
 * Both per-item methods reject null entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices.GenericBrowser.Extensions;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.BusinessLogic;

namespace Siemens.Automation.Vci.ViewModel.UI.BusinessLogic
{
    /// <summary>
    /// Represents the synchronization progress of the Vci import/export.
    /// </summary>
    internal class SyncProgress : SimpleVciProgress<IWorkspaceEntry>
    {
        public SyncProgress(IEnumerable<IWorkspaceEntry> allItems, IProgressService progressService)
            : base(allItems, progressService)
        {
        }

        protected override MultilingualText GetMainTextForItem(IWorkspaceEntry currentItem)
        {
            if (currentItem is null)
            {
                throw new ArgumentNullException(nameof(currentItem));
            }

            // The null-conditional avoids calling NameValue when the entry has no linked object.
            return GetResourceText(nameof(MainText), (MultilingualText)currentItem.LinkedObject?.NameValue().ToString());
        }

        protected override MultilingualText GetDetailedTextForItem(IWorkspaceEntry currentItem)
        {
            // Rejects a null entry even though the counts below do not use it.
            if (currentItem is null)
            {
                throw new ArgumentNullException(nameof(currentItem));
            }

            // Both counts are converted explicitly to MultilingualText, so with three of ten
            // entries done the arguments are "3" and "10".
            return GetResourceText(nameof(DetailedText),
                ((MultilingualText)CountOfCompletedItems.ToString(CultureInfo.CurrentCulture)),
                ((MultilingualText)AllItems.Count.ToString(CultureInfo.CurrentCulture)));
        }

        protected override MultilingualText GetDialogCaption()
        {
            return GetResourceText(nameof(DialogCaption));
        }
    }
}
