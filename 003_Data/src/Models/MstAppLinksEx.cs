namespace Data.Models
{
    /// <summary>
    /// An app the account may open; system apps have the negative Constant.Apps id.
    /// </summary>
    public class MstAppLinksEx
    {
        public long RecordId { get; set; }
    }
}
