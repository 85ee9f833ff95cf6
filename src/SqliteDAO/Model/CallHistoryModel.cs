/*
 * One call of the call history: Date and Duration hold the raw numbers, DateText and DurationText
 * their display strings, and the two flags mark the call as selected and deleted.
 */
namespace SqliteDAO.Model
{
    public class CallHistoryModel : DataBaseModel
    {
        public bool IsSelected { get; set; }
        public bool IsDeleteData { get; set; }
        public int RowId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string CallingType { get; set; }
        public string DateText { get; set; }
        public string DurationText { get; set; }
        /// <summary>
        /// Seconds since 2001-01-01, and seconds.
        /// </summary>
        public double Date { get; set; }
        public double Duration { get; set; }
    }
}
