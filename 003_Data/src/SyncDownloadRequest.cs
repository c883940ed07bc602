using System;

namespace Data
{
    /// <summary>
    /// Asks the server for the rows of a table changed since a time, or for one record.
    /// </summary>
    public class SyncDownloadRequest
    {
        public string table { get; set; }
        public DateTime? since { get; set; }
        public long? id { get; set; }
    }

    /// <summary>
    /// One row sent by the server, as JSON.
    /// </summary>
    public class SyncResponse
    {
        public string table { get; set; }
        public long id { get; set; }
        public string data { get; set; }
    }
}
