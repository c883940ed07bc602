/*
 * A row keyed by RecordId that ties a user id to an app id.
 */
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    public class MstNotifications
    {
        [Key]
        public long RecordId { get; set; }
        public long UserId { get; set; }
        public long AppId { get; set; }
    }
}
