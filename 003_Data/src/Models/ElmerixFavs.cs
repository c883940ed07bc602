namespace Data.Models
{
    /// <summary>
    /// A library item marked as favourite by an account.
    /// </summary>
    public class ElmerixFavs
    {
        public long UserId { get; set; }
        public long RecordId { get; set; }
    }
}
