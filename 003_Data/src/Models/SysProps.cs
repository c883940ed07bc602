using System;

namespace Data.Models
{
    /// <summary>
    /// A setting, keyed by Type and Name.
    /// </summary>
    public class SysProps
    {
        public long RecordId { get; set; }
        public DateTime Version { get; set; }
        public DateTime? LastEdit { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public long? Nvalue { get; set; }
        public string Svalue { get; set; }
    }
}
