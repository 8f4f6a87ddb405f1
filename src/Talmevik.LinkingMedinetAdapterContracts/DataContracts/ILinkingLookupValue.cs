/*
 * A get-only lookup entry with a code, value, description, optional provider and creator. It has
 * no link code and no settable member.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingLookupValue
    {
        string Code { get; }
        string Value { get; }
        Guid? ProviderGUID { get; }
        string Description { get; }
        Guid? LinkedCreatedGUID { get; }
    }
}
