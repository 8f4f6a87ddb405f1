/*
 * A get-only view of a letter head for linking: a name, a note and eight text slots, four on the
 * Left and four on the Right. Each slot has a matching byte-array style, and the view also carries
 * a link code, audit GUIDs and dates.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingLetterHead
    {
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedLetterHeadGuid { get; set; }
        Guid GUID { get; }
        string Name { get; }
        string Left1 { get; }
        string Left2 { get; }
        string Left3 { get; }
        string Left4 { get; }
        string Right1 { get; }
        string Right2 { get; }
        string Right3 { get; }
        string Right4 { get; }
        string Note { get; }
        /// <summary>
        /// Each style array pairs with the text property of the same slot name. Nothing here
        /// defines the layout of its bytes.
        /// </summary>
        byte[] Left1Style { get; }
        byte[] Left2Style { get; }
        byte[] Left3Style { get; }
        byte[] Left4Style { get; }
        byte[] Right1Style { get; }
        byte[] Right2Style { get; }
        byte[] Right3Style { get; }
        byte[] Right4Style { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}
