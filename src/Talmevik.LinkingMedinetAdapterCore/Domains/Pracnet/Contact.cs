/*
 * Maps one row of the Contacts table as an Entity Framework Core entity. Employee, Patient and
 * ReferringRequestingProvider derive from it and declare no table of their own, so EF Core's
 * default table-per-hierarchy mapping stores them all in this table, told apart by a discriminator
 * column that EF adds. FamilyRelationship, ProviderBusinessAddress, SecurityUser and
 * ReferringRequestingProvider reach rows here through Contact navigations.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("Contacts")]
    public class Contact
    {
        /// <summary>
        /// The database never generates the key. EF sends whatever Guid the caller set, so a new
        /// contact needs one assigned before saving. Two contacts both left at Guid.Empty clash on
        /// the key.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public Guid? MedinetContactGuid { get; set; }

        public DateTime? DOB { get; set; }

        public bool? IsAboriginal { get; set; }

        public bool? IsTSI { get; set; }

        public bool IsPAEqualsRA { get; set; }

        public byte? Type { get; set; }

        public string ABN { get; set; }

        public string ACN { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string DOBAccuracyCode { get; set; }

        public string Email { get; set; }

        public string Fax { get; set; }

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

        public string Surname { get; set; }

        public string Title { get; set; }

        public string WorkPhone { get; set; }

        public string PostalAddress1 { get; set; }

        public string PostalAddress2 { get; set; }

        public string PostalPostcode { get; set; }

        public string PostalState { get; set; }

        public string PostalSuburb { get; set; }
    }
}
