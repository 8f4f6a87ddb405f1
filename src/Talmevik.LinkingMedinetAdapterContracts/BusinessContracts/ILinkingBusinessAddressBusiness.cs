/*
 * Declares linking a pair of business addresses under a replaceByPracnet flag, and pushing
 * changes. Pushes come as two bool overloads: one for a single address and one for a list.
 */
using System.Collections.Generic;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingBusinessAddressBusiness
    {
        bool LinkBusinessAddressInfo(ILinkingBusinessAddress pracnetObj, ILinkingBusinessAddress medinetObj, bool replaceByPracnet);

        bool UpdateBusinessAddressInfo(ILinkingBusinessAddress businessAddress);

        bool UpdateBusinessAddressInfo(IList<ILinkingBusinessAddress> businessAddresses);
    }
}
