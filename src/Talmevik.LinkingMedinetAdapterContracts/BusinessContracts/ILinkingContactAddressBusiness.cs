/*
 * Declares only a push of one contact address returning a bool. It has no linking call.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingContactAddressBusiness
    {
        bool UpdateContactAddressInfo(ILinkingContactAddress contactAddress);
    }
}
