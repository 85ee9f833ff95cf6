/*
 * Turns one calendar or reminder record into a single comma-separated line whose eight fields
 * follow the header from CreateCSVFileHeadData, and supplies the item name and a file name for
 * export. The constructor flag fixes whether the item is named Calendar or Reminder. Culture, read
 * from the base class, selects a switch branch in both text methods, but every branch yields the
 * same text. Each text field passes through CovertSpecialChar and each time field through
 * CovertSpecialTimeChar before it is written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RecoveryBLL.Interface;
using SqliteDAO.Model;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Calendar
{
    class CalendarCSVRecovery : DetailBaseRecovery, IRecoveryCSV
    {
        /// <summary>
        /// Set once by the constructor and only read by GetRecoveryItemName: true gives "Calendar",
        /// false gives "Reminder".
        /// </summary>
        private bool IsCalendar;

        public CalendarCSVRecovery(bool isCalendar)
        {
            this.IsCalendar = isCalendar;
        }

        public string CreateCSVFileHeadData()
        {
            string content = "";
            // All six branches, default included, assign the same eight-column header, so an
            // unlisted culture still gets it.
            switch (Culture)
            {
                case "en-US":
                    content = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                case "de-DE":
                    content = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                case "ja-JP":
                    content = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                case "fr-FR":
                    content = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                case "sp-SP":
                    content = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                default:
                    content = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
            }
            return content;
        }

        public string GetRecoveryItemName()
        {
            string result = "";
            switch (Culture)
            {
                case "en-US":
                    result = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "de-DE":
                    result = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "ja-JP":
                    result = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "fr-FR":
                    result = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "sp-SP":
                    result = IsCalendar ? "Calendar" : "Reminder";
                    break;
                default:
                    result = IsCalendar ? "Calendar" : "Reminder";
                    break;
            }
            return result;
        }

        public override string GetFileName(DataBaseModel model)
        {
            CalendarModel calendar = (CalendarModel)model;
            // A null or empty Summary yields the fixed name "Unknown"; otherwise the summary goes
            // through Tools.CorrectFileName. The cast throws InvalidCastException for a model that
            // is not a CalendarModel.
            if (string.IsNullOrEmpty(calendar.Summary))
            {
                return "Unknown";
            }
            return Tools.CorrectFileName(calendar.Summary);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            CalendarModel calendar = (CalendarModel)model;
            List<string> calendarContent = new List<string>();

            // Seven commas are always appended, so the line has exactly eight fields in header
            // order even when values are empty. A record with only Summary "Lunch" set gives
            // Lunch, three empty fields, the AllDay text, then three more empty fields.
            StringBuilder content = new StringBuilder();
            if (!string.IsNullOrEmpty(calendar.Summary))
            {
                content.Append(this.CovertSpecialChar(calendar.Summary));
            }
            content.Append(",");
            if (!string.IsNullOrEmpty(calendar.Description))
            {
                content.Append(this.CovertSpecialChar(calendar.Description));
            }
            content.Append(",");
            if (!string.IsNullOrEmpty(calendar.Location))
            {
                content.Append(this.CovertSpecialChar(calendar.Location));
            }
            content.Append(",");
            if (!string.IsNullOrEmpty(calendar.Url))
            {
                content.Append(this.CovertSpecialChar(calendar.Url));
            }
            content.Append(",");
            // AllDay is written unconditionally and without the special-character conversion that
            // the text fields get.
            content.Append(calendar.AllDay.ToString());
            content.Append(",");
            if (!string.IsNullOrEmpty(calendar.CreationDateText))
            {
                content.Append(this.CovertSpecialTimeChar(calendar.CreationDateText));
            }
            content.Append(",");
            if (!string.IsNullOrEmpty(calendar.StartTimeText))
            {
                content.Append(this.CovertSpecialTimeChar(calendar.StartTimeText));
            }
            content.Append(",");
            if (!string.IsNullOrEmpty(calendar.EndTimeText))
            {
                content.Append(this.CovertSpecialTimeChar(calendar.EndTimeText));
            }
            // The returned list always holds exactly one line for the record.
            calendarContent.Add(content.ToString());
            return calendarContent;
        }
    }
}
