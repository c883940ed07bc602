namespace Data
{
    /// <summary>
    /// A file on the server: a document's content (Data) or a picture.
    /// </summary>
    public class FileData
    {
        public long RecordID { get; set; }
        public Constant.SysAppId Source { get; set; }
        public bool Data { get; set; }
    }
}
