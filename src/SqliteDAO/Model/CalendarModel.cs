namespace SqliteDAO.Model
{
    /// <summary>
    /// A row of CalendarItem: a calendar event, or a reminder when IsReminder.
    /// </summary>
    public class CalendarModel : DataBaseModel
    {
        public bool IsSelected { get; set; }
        public bool IsDeleteData { get; set; }
        public bool IsReminder { get; set; }
        public int RowID { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Url { get; set; }
        public bool AllDay { get; set; }
        public string CreationDateText { get; set; }
        public string StartTimeText { get; set; }
        public string EndTimeText { get; set; }
        /// <summary>
        /// Seconds since 2001-01-01.
        /// </summary>
        public double StartDate { get; set; }
        public double EndDate { get; set; }
    }
}
