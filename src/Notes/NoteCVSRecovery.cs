/*
 * Turns a note into a CSV row of title, date and cleaned text, and picks a file name for it, as a
 * DetailBaseRecovery that also implements IRecoveryCSV. CreateDataContent builds the row,
 * GetFileName derives a name of at most 26 characters from the title or the text, and the header
 * and item name come from two switches on Culture. Every Culture value, listed or not, currently
 * yields the same English header and item name.
 */
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RecoveryBLL.Interface;
using RecoveryBLL.Utility;

namespace RecoveryBLL.RecoveryData.Notes
{
    class NoteCVSRecovery : DetailBaseRecovery, IRecoveryCSV
    {
        public NoteCVSRecovery()
        {

        }

        /// <summary>
        /// Returns a list holding exactly one row. The two commas are always appended, so the row
        /// always has three columns even when fields are empty, e.g. a note with no title and no
        /// date gives ",," followed by the text.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // The cast throws if the model is not a NoteModel, so callers must pass notes only.
            NoteModel note = (NoteModel)model;

            List<string> list = new List<string>();

            StringBuilder sbData = new StringBuilder();

            if (!string.IsNullOrEmpty(note.Title))//标题
            {
                sbData.Append(CovertSpecialChar(note.Title));
            }
            sbData.Append(",");

            if (!string.IsNullOrEmpty(note.ModifyDateText))
            {
                sbData.Append(CovertSpecialChar(note.ModifyDateText));
            }
            sbData.Append(",");

            // The content goes through FilterHTMLText first, and only the filtered result is
            // tested for emptiness, so content that filters to nothing leaves the third column
            // blank.
            string content =SqliteDAO.Utility.FilterHTML.FilterHTMLText(note.Content);
            
            if (!string.IsNullOrEmpty(content))
            {
                sbData.Append(CovertSpecialChar(content));
            }
            list.Add(sbData.ToString());
            return list;
        }

        /// <summary>
        /// Prefers the title. With no title it takes at most the first 20 characters of the raw
        /// content, e.g. "Shopping list for the weekend" becomes "Shopping list for th".
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            string str = "";
            NoteModel note = (NoteModel)model;
            string title = note.Title;
            string content = note.Content;
            if (string.IsNullOrEmpty(title))
            {
                if (!string.IsNullOrEmpty(content))
                {
                    if (content.Length > 20)
                    {
                        str = content.Substring(0, 20);
                    }
                    else
                    {
                        str = content;
                    }
                }
            }
            else
            {
                str =title;
            }
            
            // The 20-character cut happens before CorrectFileName, while the 26-character limit
            // below applies after it.
            str = RecoveryHelp.CorrectFileName(str);
            if (string.IsNullOrEmpty(str))
            {
                // If both title and content are empty, or correction leaves nothing, the name
                // becomes a 14-digit timestamp of the current local time, so two notes handled in
                // the same second get the same name.
                str = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            // A 40-character title is cut to its first 26 characters here.
            if (str.Length > 26)
            {
                str = str.Substring(0, 26);
            }
            return str;
        }

        /// <summary>
        /// Every branch, including default, returns the same three column names, matching the three
        /// fields written by CreateDataContent.
        /// </summary>
        public string CreateCSVFileHeadData()
        {
            string headData = "";
            switch (Culture)
            {
                case "en-US":
                    headData = "Title,Date,Content";
                    break;
                case "de-DE":
                    headData = "Title,Date,Content";
                    break;
                case "ja-JP":
                    headData = "Title,Date,Content";
                    break;
                case "fr-FR":
                    headData = "Title,Date,Content";
                    break;
                case "sp-SP":
                    headData = "Title,Date,Content";
                    break;
                default:
                    headData = "Title,Date,Content";
                    break;
            }
            return headData;

        }

        public string GetRecoveryItemName()
        {
            string name = "";
            switch (Culture)
            {
                case "en-US":
                    name = "Note";
                    break;
                case "de-DE":
                    name = "Note";
                    break;
                case "ja-JP":
                    name = "Note";
                    break;
                case "fr-FR":
                    name = "Note";
                    break;
                case "sp-SP":
                    name = "Note";
                    break;
                default:
                    name = "Note";
                    break;
            }
            return name;
        }

    }
}
