namespace BrivaTix.Core.Api.Client.Model
{
    /// <summary>
    /// Paging details of a list answer: Total counts the matches before paging.
    /// </summary>
    public class Metadata
    {
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Skipped { get; set; }
    }
}
