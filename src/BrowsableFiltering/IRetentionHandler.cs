/*
 * Contract for marking browsables as retained and for mapping old object GUIDs to imported
 * browsables. RetentionHandler implements every member explicitly, so these calls must go through
 * this interface.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering
{
    internal interface IRetentionHandler
    {
        bool IsRetained(IBrowsable browsable);
        void Retain(IEnumerable<IBrowsable> browsables);
        void Retain(IBrowsable browsable);
        void AddImportItem(Guid oldObjectGuid, IBrowsable newObject);
        void AddImportItems(IDictionary<Guid, IBrowsable> importItems);
        void ResetAllFlags();
        Dictionary<Guid, IBrowsable> ImportItems { get; }

        int Count { get; }
    }
}
