/*
 * Declares user linking and pushing, plus bulk work on user views: loading one side's list and
 * applying both sides' lists in one call.
 */
using System.Collections.Generic;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingSecurityUserBusiness
    {
        bool LinkSecurityUserInfo(ILinkingSecurityUser pracnetObj, ILinkingSecurityUser medinetObj, bool replaceByPracnet);

        /// <summary>
        /// isPracnet selects which side's users are loaded as views.
        /// </summary>
        IList<ILinkingSecurityUserView> LoadLinkingSecurityUsers(bool isPracnet);

        /// <summary>
        /// Takes both sides' lists together and returns nothing, so no success value reaches the
        /// caller.
        /// </summary>
        void UpdateLinkingSecurityUsers(IList<ILinkingSecurityUserView> pracnetUsers, IList<ILinkingSecurityUserView> medinetUsers);

        bool UpdateSecurityUserInfo(ILinkingSecurityUser user);
    }
}
