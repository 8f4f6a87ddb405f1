/*
 * Entity for the SMSTemplates table with an application-assigned GUID key, an SMS flag, a subject,
 * separate Template and TemplateEmail texts, notes and an optional PracnetEmailSmsTemplateGuid
 * reference.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("SMSTemplates")]
    public class SMSTemplate
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public bool SMS { get; set; }

        public string Subject { get; set; }

        public string Template { get; set; }

        public string TemplateEmail { get; set; }

        public string Notes { get; set; }

        public Guid? PracnetEmailSmsTemplateGuid { get; set; }
    }
}
