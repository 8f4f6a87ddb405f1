/*
 * Declares the two calls Program drives: linking a Pracnet business with a Medinet business, then
 * pushing one business. Both return a bool.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingBusinessBusiness
    {
        bool LinkBusinessInfo(ILinkingBusiness pracnetObj, ILinkingBusiness medinetObj, bool replaceByPracnet);

        bool UpdateBusinessInfo(ILinkingBusiness business);
    }
}
