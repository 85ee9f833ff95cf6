/*
 * Renders calendar or reminder records as tab-separated text, one block per record.
 * CreateDataContent prepends the full header from CreateTxtFileHeadData to every record, then
 * writes the eight fields in header order. GetFileName supplies the per-record file name, and
 * GetRecoveryItemName supplies the category name chosen by the constructor flag.
 */
using System.Text;
using System.Collections.Generic;
using SqliteDAO.Model;
using RecoveryBLL.Interface;

namespace RecoveryBLL.RecoveryData.Calendar
{
    class CalendarTXTRecovery:DetailBaseRecovery,IRecoveryTXT
    {
        /// <summary>
        /// Set at construction. It changes only the item name ("Calendar" or "Reminder"), not the
        /// fields written, which come from CalendarModel in both cases.
        /// </summary>
        private bool IsCalendar;
        public CalendarTXTRecovery(bool isCalendar)
        {
            IsCalendar = isCalendar;
        }

        #region // interface

        /// <summary>
        /// Every Culture branch, the default included, returns the same name for a given flag.
        /// </summary>
        public string GetRecoveryItemName()
        {
            string name = "";
            switch (Culture)
            {
                case "en-US":
                    name = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "de-DE":
                    name = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "ja-JP":
                    name = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "fr-FR":
                    name = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "sp-SP":
                    name = IsCalendar ? "Calendar" : "Reminder";
                    break;
                default:
                    name = IsCalendar ? "Calendar" : "Reminder";
                    break;
            }
            return name;
        } 

        /// <summary>
        /// Returns four pieces: a dashed separator, a carriage return, the tab-separated column
        /// titles and another carriage return. CreateDataContent joins them with nothing in
        /// between, so only the \r entries separate the lines.
        /// </summary>
        public List<string> CreateTxtFileHeadData()
        {
            List<string> head = new List<string>();
            head.Add("-------------------------------------------------------------------------------------------------------------------");
            head.Add("\r");
            switch (Culture)
            {
                case "en-US":
                    head.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                case "de-DE":
                    head.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                case "ja-JP":
                    head.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                case "fr-FR":
                    head.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                case "sp-SP":
                    head.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                default:
                    head.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
            }
            head.Add("\r");
            return head;
        }
        #endregion
        #region // Override
        /// <summary>
        /// A null or empty Summary gives "Unknown"; otherwise the summary is passed through
        /// Tools.CorrectFileName before use as a name. The cast throws for a model that is not a
        /// CalendarModel.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            CalendarModel calendar = (CalendarModel)model;
            if (string.IsNullOrEmpty(calendar.Summary))
            {
                return "Unknown";
            }
            return ToolsBag.Tool.Tools.CorrectFileName(calendar.Summary);
        }
        /// <summary>
        /// The header is repeated on each call, so every block stands alone: separator, titles,
        /// then one data line of eight tab-separated fields. The block ends in two CRLF pairs,
        /// which leaves a blank line before the next block.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            CalendarModel calendar = (CalendarModel)model;
            List<string> result = new List<string>();
            StringBuilder content = new StringBuilder();
            foreach (string head in CreateTxtFileHeadData())
            {
                content.Append(head);
            }
            content.Append(ConvertContent(calendar.Summary));
            content.Append("\t");
            content.Append(ConvertContent(calendar.Description));
            content.Append("\t");
            content.Append(ConvertContent(calendar.Location));
            content.Append("\t");
            content.Append(ConvertContent(calendar.Url));
            content.Append("\t");
            // AllDay is appended directly rather than through ConvertContent, so it appears in
            // StringBuilder's default text form for its type.
            content.Append(calendar.AllDay);
            content.Append("\t");
            content.Append(ConvertContent(calendar.CreationDateText));
            content.Append("\t");
            content.Append(ConvertContent(calendar.StartTimeText));
            content.Append("\t");
            content.Append(ConvertContent(calendar.EndTimeText));
            content.Append("\r\n");
            content.Append("\r\n");

            result.Add(content.ToString());
            return result;
        } 
        #endregion

    }
}
