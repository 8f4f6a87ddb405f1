/*
 * Maps one email or SMS template row, with IsSMS telling which, and keeps Subject and EmailSubject
 * in separate columns under a key set by the caller.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("MessageTemplates")]
    public class MessageTemplate
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public bool IsSMS { get; set; }

        public string Subject { get; set; }

        public string EmailSubject { get; set; }

        public string Body { get; set; }

        public string Note { get; set; }

        public Guid? MedinetEmailSmsTemplateGuid { get; set; }
    }
}
