/*
 * Entity for BankAccounts keyed by an application-assigned GUID, holding a BSB and an optional
 * MedinetBankAccountGuid, the counterpart of TBankAccount's PracnetBankAccountGuid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("BankAccounts")]
    public class BankAccount
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string BSB { get; set; }

        public Guid? MedinetBankAccountGuid { get; set; }
    }
}
