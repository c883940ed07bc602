using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Data.Models
{
    /// <summary>
    /// An account that can sign in on this device. Crew accounts signed in on the server have the
    /// negative crew ID and no password.
    /// </summary>
    public class AuthUsers
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long RecordId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string MobileNumber { get; set; }
        /// <summary>Role bits, named by the SysProps rows of Type "UserType".</summary>
        public int UserType { get; set; }
        /// <summary>Constant.Apps ids, comma separated; empty for every system app.</summary>
        public string SystemApp { get; set; }
        /// <summary>SHA512 of the ASCII password.</summary>
        public byte[] Password { get; set; }
        public DateTime? LastEdit { get; set; }
    }
}
