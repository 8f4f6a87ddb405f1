/*
 * Shape of a security user record identified by GUID, with login name and password, full name,
 * description, role names, a linked contact, last logon and audit fields.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingSecurityUser
    {
        string LinkCode { get; }
        /// <summary>
        /// LinkedUserGuid is the one settable member, letting a consumer attach the matching user
        /// GUID to an instance after reading it.
        /// </summary>
        Guid? LinkedUserGuid { get; set; }
        Guid GUID { get; }
        string UserName { get; }
        string Password { get; }
        string FullName { get; }
        string Description { get; }
        Guid? LinkedContactGUID { get; }
        DateTime? LastLogonDate { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
        byte AccessPatientsType { get; }
        Guid? UpdatedGUID { get; }
        string RoleNames { get; }
        Guid? DomainUserGuid { get; }
    }
}
