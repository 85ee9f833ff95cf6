/*
 * Carries a Safari bookmark, with its RowId and its selection and deletion flags for recovery, and
 * a history entry that has only a selection flag, a title and a redirect URL.
 */
namespace SqliteDAO.Model
{
    public class BookmarkModel : DataBaseModel
    {
        public bool IsSelected { get; set; }
        public bool IsDeleteData { get; set; }
        public int RowId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
    }

    public class SafariHistoryModel : DataBaseModel
    {
        public bool IsSelected { get; set; }
        public string Title { get; set; }
        public string RedirectDistinationUrl { get; set; }
    }
}
