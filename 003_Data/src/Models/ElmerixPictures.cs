/*
 * A picture of a library item. ParentRecordId holds the ElmerixDatas RecordId, and UI shows
 * FileData and skips rows without it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Data.Models
{
    public class ElmerixPictures
    {
        /// <summary>
        /// The server's ids are stored as they are, not generated.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long RecordId { get; set; }
        public long ParentRecordId { get; set; }
        public byte[] FileData { get; set; }
        public byte[] FileDataSmall { get; set; }
        public DateTime? LastEdit { get; set; }
    }
}
