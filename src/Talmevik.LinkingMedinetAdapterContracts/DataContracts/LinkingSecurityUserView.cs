/*
 * Mutable implementation of ILinkingSecurityUserView whose setters let code fill the three fields
 * the interface exposes only for reading.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public class LinkingSecurityUserView : ILinkingSecurityUserView
    {
        public Guid GUID { get; set; }
        public string UserName { get; set; }
        public Guid? LinkedWithUserGuid { get; set; }
    }
}
