/*
 * Entity for TBankAccounts keyed by an application-assigned BankAccountGUID, holding a BSB and an
 * optional PracnetBankAccountGuid reference.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TBankAccounts")]
    public class TBankAccount
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid BankAccountGUID { get; set; }

        public string BSB { get; set; }

        public Guid? PracnetBankAccountGuid { get; set; }
    }
}
