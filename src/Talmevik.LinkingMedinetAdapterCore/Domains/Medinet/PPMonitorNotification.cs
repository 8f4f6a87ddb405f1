/*
 * Entity for PPMonitorNotifications keyed by GUID; DatabaseGeneratedOption.None means the
 * application must set the key before insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("PPMonitorNotifications")]
    public class PPMonitorNotification
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public long? NotificationID { get; set; }
    }
}
