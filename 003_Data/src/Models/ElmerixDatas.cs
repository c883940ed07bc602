using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Data.Models
{
    /// <summary>
    /// An item of the document library: folder, document, link or web content (Constant.ItemType).
    /// </summary>
    public class ElmerixDatas
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long RecordId { get; set; }
        /// <summary>-1 for a top-level item.</summary>
        public long ParentRecordId { get; set; }
        public int ItemType { get; set; }
        public string FileName { get; set; }
        public string FileDesc { get; set; }
        /// <summary>The document's path, or a link's URL.</summary>
        public string FilePath { get; set; }
        public byte[] FileData { get; set; }
        public string FileTextSearch { get; set; }
        public float? SortIdx { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? LastEdit { get; set; }
    }
}
