/*
 * Minimal get-only user shape: a GUID, a user name and an optional linked user GUID.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingSecurityUserView
    {
        Guid GUID { get; }
        string UserName { get; }
        Guid? LinkedWithUserGuid { get; }
    }
}
