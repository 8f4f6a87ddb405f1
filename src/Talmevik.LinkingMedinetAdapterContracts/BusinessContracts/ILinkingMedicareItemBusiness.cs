/*
 * Declares one read that returns Pracnet Medicare items as views carrying only an item number and
 * a description.
 */
using System.Collections.Generic;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingMedicareItemBusiness
    {
        IList<ILinkingMedicareItemView> GetPracnetMedicareItemViews();
    }
}
