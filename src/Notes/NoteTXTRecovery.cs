/*
 * Writes one note as tab-separated text lines for a TXT export. CreateDataContent emits the item
 * name, a dashed separator with a column header, and a single row of title, modified date and
 * HTML-stripped content. A carriage-return line closes the record. GetFileName picks the output
 * name with the same title-or-content rule used for the HTML page.
 */
using System;
using System.Collections.Generic;
using RecoveryBLL.Model;
using RecoveryBLL.Interface;
using SqliteDAO.Utility;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.Notes
{
    class NoteTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {

        #region IRecoveryTXT 成员

        public override List<string> CreateDataContent(SqliteDAO.Model.DataBaseModel model)
        {
            // The cast throws InvalidCastException if the model is not a NoteModel.
            NoteModel note = (NoteModel)model;
            List<string> contextList = new List<string>();
            List<string> headList = this.CreateTxtFileHeadData();

            contextList.Add(GetRecoveryItemName());
            contextList.AddRange(headList);

            string content = note.Content;

            // The content passes through FilterHTML.FilterHTMLText before it goes into the content
            // column.
            string noteConent = FilterHTML.FilterHTMLText(content);

            // The columns follow the header order Title, Date, Content and are joined by tabs. An
            // empty title or empty content becomes the word Null, so the row always has a value in
            // those columns.
            contextList.Add(ConvertContent(note.Title) + "\t" + note.ModifyDateText + "\t" + ConvertContent(noteConent));

            // A line holding only "\r" ends the record after the data row.
            contextList.Add("\r");

            return contextList;
        }
        

        /// <summary>
        /// Get the filename to be recovery.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string GetFileName(SqliteDAO.Model.DataBaseModel model)
        {

            string fileName = "";
            NoteModel noteModel = (NoteModel)model;

            string nTitle = noteModel.Title;
            string nContent = noteModel.Content;
            // The title is preferred. Without one, the first 20 characters of the content are
            // used; for example, a 25-character body gives its first 20 characters, and a
            // 15-character body is used whole.
            if (string.IsNullOrEmpty(nTitle))
            {
                if (!string.IsNullOrEmpty(nContent) && nContent.Length > 20)
                {
                    fileName = nContent.Substring(0, 20);
                }
                else
                {
                    fileName = nContent;
                }
            }
            else
            {
                fileName = nTitle;
            }

            fileName = RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(fileName);

            // If cleaning leaves nothing, the current local time in yyyyMMddHHmmss form is used.
            // The result is then cut to at most 26 characters.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            if (fileName.Length > 26)
            {
                fileName = fileName.Substring(0, 26);
            }

            return fileName;
        }

        /// <summary>
        /// 创建备忘录txt文件的头部信息
        /// </summary>
        /// <returns></returns>
        public List<string> CreateTxtFileHeadData()
        {
            List<string> datalist = new List<string>();
            datalist.Add("-------------------------------------------------------------------------------------------------------------------");
            // Every culture case and the default add the same English header, so the output does
            // not depend on Culture.
            switch (this.Culture)
            {
                case "en-US":
                    {
                        datalist.Add("Title\tDate\tContent");
                    }
                    break;
                case "de-DE":
                    {
                        datalist.Add("Title\tDate\tContent");
                    }
                    break;
                case "ja-JP":
                    {
                        datalist.Add("Title\tDate\tContent");
                    }
                    break;
                case "fr-FR":
                    {
                        datalist.Add("Title\tDate\tContent");
                    }
                    break;
                case "sp-SP":
                    {
                        datalist.Add("Title\tDate\tContent");
                    }
                    break;
                default:
                    {
                        datalist.Add("Title\tDate\tContent");
                    }
                    break;
            }
            return datalist;
        }

        /// <summary>
        /// Maps null or empty text to the literal "Null", so a column in the row is never blank.
        /// </summary>
        private string ConvertContent(string content)
        {
            if(string.IsNullOrEmpty(content))
            {
                return "Null";
            }
            return content;
        }

        /// <summary>
        /// 获取恢复项名称
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            string name = "";
            // Every case, including the default, returns "Notes", so the first line is the same
            // for all cultures.
            switch (this.Culture)
            {
                case "en-US":
                    {
                        name = "Notes";
                    }
                    break;
                case "de-DE":
                    {
                        name = "Notes";
                    }
                    break;
                case "ja-JP":
                    {
                        name = "Notes";
                    }
                    break;
                case "fr-FR":
                    {

                        name = "Notes";
                    }
                    break;
                case "sp-SP":
                    {
                        name = "Notes";
                    }
                    break;
                default:
                    {
                        name = "Notes";
                    }
                    break;
            }

            return name;
        }

        #endregion
    }

}
