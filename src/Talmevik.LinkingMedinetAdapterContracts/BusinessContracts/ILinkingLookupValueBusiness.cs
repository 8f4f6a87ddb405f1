/*
 * Declares only a push of one lookup value returning a bool. It has no linking call.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingLookupValueBusiness
    {
        bool UpdateLookupValueInfo(ILinkingLookupValue lookupValue);
    }
}
