/*
 * Declares reading certificate strings from a file with a password, plus parameterless merge and
 * update calls that return a bool.
 */
using System.Collections.Generic;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingReferralNetConfigBusiness
    {
        List<string> GetCerts(string fileName, string password);

        bool MergeReferralNetConfig();

        bool UpdateReferralNetConfigInfo();
    }
}
