/*
 * Declares linking a Pracnet bank account with a Medinet one under a replaceByPracnet flag, and
 * pushing one account's changes. Both return a bool.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingBankAccountBusiness
    {
        bool LinkBankAccountInfo(ILinkingBankAccount pracnetObj, ILinkingBankAccount medinetObj, bool replaceByPracnet);

        bool UpdateBankAccountInfo(ILinkingBankAccount bankAccount);
    }
}
