/*
 * Entity for the TContacts table with an application-assigned ContactGUID key, holding personal
 * details, phones and email, a street address and a second M-prefixed address set, deletion fields
 * and a type code. TDocStaff, TPatient and TRefDoc derive from it, and TLocation, TRelative,
 * TRefDoc and TSecurityUser reach it through foreign keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TContacts")]
    public class TContact
    {
        /// <summary>
        /// DatabaseGeneratedOption.None means EF Core will not generate ContactGUID, so callers
        /// must set it before adding the entity.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ContactGUID { get; set; }

        public Guid? PracnetContactGuid { get; set; }

        public DateTime? Dob { get; set; }

        public bool? Aboriginal { get; set; }

        public bool? TSI { get; set; }

        public bool? MASameAddress { get; set; }

        public string ABN { get; set; }

        public string ACN { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string DobAccuracyCode { get; set; }

        public string Email { get; set; }

        public string EmergencyContact { get; set; }

        public string FAX { get; set; }

        public string FirstName { get; set; }

        public string Gender { get; set; }

        public string HomePhone { get; set; }

        public string KnownAs { get; set; }

        public string MiddleName { get; set; }

        public string Mobile { get; set; }

        public string Note { get; set; }

        public string Occupation { get; set; }

        public string Postcode { get; set; }

        public string PreferredName { get; set; }

        public string State { get; set; }

        public string Suburb { get; set; }

        public string SurName { get; set; }

        public string Title { get; set; }

        public string WorkPhone { get; set; }

        public string MAddress1 { get; set; }

        public string MAddress2 { get; set; }

        public string MPostcode { get; set; }

        public string MState { get; set; }

        public string MSuburb { get; set; }

        /// <summary>
        /// DeletedGUID and DeletedDate are both nullable and set independently; this class does not
        /// require one whenever the other is present.
        /// </summary>
        public Guid? DeletedGUID { get; set; }

        public DateTime? DeletedDate { get; set; }

        public byte? Type { get; set; }

        public int? GroupId { get; set; }

        public string Specialist { get; set; }

        public string ProviderTypeCode { get; set; }
    }
}
