/*
 * A get-only view of a person for linking, with names, birth date, addresses, phones, email,
 * flags, link code, audit GUIDs and dates. ILinkingDoctorStaff and ILinkingPatient both extend it,
 * so every member here is part of both. Its identity is ContactGUID rather than GUID, and its link
 * slot is LinkedContactGUID.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingContact
    {
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedContactGUID { get; set; }
        Guid ContactGUID { get; }
        string ABN { get; }
        string ACN { get; }
        string Address1 { get; }
        string Address2 { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
        /// <summary>
        /// The date is nullable, and its accuracy sits in the separate code string below, so the
        /// two should travel together.
        /// </summary>
        DateTime? ContactDOB { get; }
        string ContactDOBAccuracyCode { get; }
        string Email { get; }
        string EmergencyContact { get; }
        string FaxNumber { get; }
        string FirstName { get; }
        string Gender { get; }
        string HomePhone { get; }
        /// <summary>
        /// Aboriginal and IsTSI are nullable and have a third, unset state. The other flags are
        /// plain bools that are always true or false.
        /// </summary>
        bool? Aboriginal { get; }
        bool IsECEqualsNOK { get; }
        bool IsEmailAcceptable { get; }
        bool IsSMSAcceptable { get; }
        bool MASameAddress { get; }
        bool? IsTSI { get; }
        string KnownAs { get; }
        string MiddleName { get; }
        string Mobile { get; }
        string Note { get; }
        string Occupation { get; }
        /// <summary>
        /// The M-prefixed fields form a second address set alongside Address1, Address2, Postcode,
        /// State and Suburb. MASameAddress is a separate flag next to them.
        /// </summary>
        string MAddress1 { get; }
        string MAddress2 { get; }
        string MPostcode { get; }
        string MState { get; }
        string MSuburb { get; }
        string Postcode { get; }
        string PreferredName { get; }
        string ResidentialAddressType { get; }
        string State { get; }
        string Suburb { get; }
        string ContactSurname { get; }
        string Title { get; }
        string WorkPhone { get; }
    }
}
