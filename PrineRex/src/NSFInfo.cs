namespace PrineRex
{
    /// <summary>
    /// The Tag of a tree node: the database file and the folder's name.
    /// </summary>
    public class NSFInfo
    {
        public string File { get; set; }
        public string Title { get; set; }
    }
}
