/*
 * Builds one standalone HTML page for a single note, returned as a list of text lines.
 * CreateDataContent casts the model to NoteModel and stores its title, cleaned file name and
 * creation time in fields. It then appends the head, the heading block, an optional date
 * paragraph, the note text interleaved with attachment images, and the closing tags. The fields
 * and noteList are shared state: the Generate methods read the fields, and CreateAttachemntHtml
 * appends directly into noteList, so both rely on CreateDataContent having set them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RecoveryBLL.Model;
using ToolsBag.Tool;
using SqliteDAO.Model;
using RecoveryBLL.Utility;

namespace RecoveryBLL.RecoveryData.Notes
{
    class NoteHTMLRecovery : DetailBaseRecovery, Interface.IRecoveryHTML
    {
        /// <summary>
        /// Output lines of the page being built. It is recreated on each CreateDataContent call and
        /// also written to by CreateAttachemntHtml.
        /// </summary>
        List<string> noteList;

        /// <summary>
        /// Set per note by CreateDataContent. GenerateHeadHtml may replace an empty pageTitle with
        /// a placeholder, and GenerateBodyHtml runs afterwards, so the top banner shows that same
        /// placeholder.
        /// </summary>
        string pageTitle = "";
        string noteName = "";
        string noteTime = "";

        public NoteHTMLRecovery()
        {
            
        }

        #region IRecoveryHTML 成员

        /// <summary>
        /// 生成头部HTML
        /// </summary>
        public List<string> GenerateHeadHtml()
        {
            List<string> headList = new List<string>() 
            { 
                "<!DOCTYPE html><html><head>", 
                "<meta charset=\"utf-8\" />" 
            };

            // The placeholder is stored back into the field, not only used here, so the body
            // banner built next gets it too.
            if (string.IsNullOrEmpty(this.pageTitle))
            {
                this.pageTitle = "Unkown";
            }

            // The title is HTML-encoded so characters such as < or & in a note title show as text.
            headList.Add(string.Format("<title>{0}</title>", WebUtility.HtmlEncode(this.pageTitle)));


            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(".cont{ background: #fff; padding: 18px;min-height:500px;}");
            headList.Add(".cont h1{ height: 32px; font-size:20px; color: #000;}");
            headList.Add(".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            headList.Add(".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            headList.Add("</style></head>");

            return headList;
        }

        /// <summary>
        /// 生成HTML正文
        /// </summary>
        /// <returns></returns>
        public List<string> GenerateBodyHtml()
        {
            List<string> bodyList = new List<string>() 
            { 
                "<body>", 
                "<div class=\"wrap\">", 
                string.Format("<div class=\"top\">{0}</div>",WebUtility.HtmlEncode(pageTitle)), 
                "<div class=\"cont\">" 
            };

            string fileName = "";

            // The name is cleaned again here. The heading is capped at 26 characters plus an
            // ellipsis; for example, a 30-character name shows its first 26 characters followed by
            // "...".
            noteName = ToolsBag.Tool.Tools.CorrectFileName(noteName);

            if (!string.IsNullOrEmpty(noteName))
            {
                if (noteName.Length > 26)
                {
                    fileName = noteName.Substring(0, 26) + "...";
                }
                else
                {
                    fileName = noteName;
                }
            }
            else
            {
                fileName = "Note Title";
            }

            bodyList.Add("<div style=\"height: 32px; border-bottom: 1px solid #e5e5e5;\">");
            bodyList.Add(string.Format("<h1 style=\"float: left;\">{0}</h1>", WebUtility.HtmlEncode(fileName)));
            // noteTime is NoteCreateTime as stored; a null value formats as an empty span.
            bodyList.Add(string.Format("<span style=\"float: right; margin: 10px 0 0 0;\">{0}</span></div>", WebUtility.HtmlEncode(noteTime)));


            return bodyList;
        }
        
        /// <summary>
        /// 生成HTML尾部
        /// </summary>
        /// <returns></returns>
        public List<string> GenerateEndHtml()
        {
            // Closes the cont and wrap divs opened in GenerateBodyHtml, then body and html, so
            // these lines must be appended last.
            List<string> endList = new List<string>() 
            { 
                "</div></div></body></html>"
            };

            return endList;
        }

        public override List<string> CreateDataContent(SqliteDAO.Model.DataBaseModel model)
        {
            // The cast throws InvalidCastException if the model is not a NoteModel.
            NoteModel note = (NoteModel)model;

            this.pageTitle = note.Title;
            this.noteName = this.GetFileName(model);
            this.noteTime = note.NoteCreateTime;

            // A new list on each call keeps lines from an earlier note out of this page.
            noteList = new List<string>();

            noteList.AddRange(GenerateHeadHtml());
            noteList.AddRange(GenerateBodyHtml());

            noteList.Add("<br/>");

            // A zero stamp means no creation date and skips the paragraph. If the conversion
            // throws, date stays null, and string.Format writes an empty date paragraph instead of
            // failing the whole page.
            if (note.CreatDate != 0)
            {
                DateTime? date = null;
                try
                {
                    date = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001(note.CreatDate);
                }
                catch (Exception)
                {

                    date = null;
                }

                noteList.Add(string.Format("<p class=\"date\">{0}</p>", date));
            }

            string content = note.Content;

            // U+FFFC, the Unicode object replacement character, marks where an attachment sits in
            // the text. Splitting on it gives the text segments between attachments; with no
            // marker the array holds only the whole content.
            bool? contentHasMutilseg = content?.StartsWith("\uFFFC");

            string[] segArr = content?.Split(new string[] { "\uFFFC" }, StringSplitOptions.None);

            if (note.AttachmentList != null && note.AttachmentList.Count > 0)
            {
                List<NoteAttachment> attachmentList = note.AttachmentList;
                if (content?.Contains("\uFFFC") == true)
                {
                    for (int i = 0; i < attachmentList.Count; i++)
                    {
                        if(segArr != null)
                        {
                            if (contentHasMutilseg == true)
                            {
                                if(i < segArr.Length)
                                {
                                    noteList.Add(string.Format("<div>{0}</div>", segArr[i]));
                                }
                                CreateAttachemntHtml(attachmentList[i]);
                            }
                            else
                            {
                                if(i < segArr.Length)
                                {
                                    noteList.Add(string.Format("<div>{0}</div>", segArr[i]));
                                }
                                CreateAttachemntHtml(attachmentList[i]);
                            }
                            // After the last attachment, segments from index i + 1 onward hold the
                            // text that follows the final marker, and they are appended here.
                            if(i == attachmentList.Count - 1)
                            {
                                if(i < noteList.Count() - 1)
                                {
                                    for(int j = i + 1; j < segArr.Count(); j++)
                                    {
                                        noteList.Add(string.Format("<div>{0}</div>", segArr[j]));
                                    }
                                }
                            }
                        }
                        else
                        {
                            CreateAttachemntHtml(attachmentList[i]);
                        }
                    }
                }
                else
                {
                    // When the content has no marker, the whole text comes first and every
                    // attachment follows in list order.
                    noteList.Add(string.Format("<div>{0}</div>", note.Content));
                    foreach (NoteAttachment attItem in attachmentList)
                    {
                        CreateAttachemntHtml(attItem);
                    }
                }
               
            }
            else
            {
                // Note text and segments are inserted as stored, without encoding, so HTML markup
                // in the content renders as markup.
                noteList.Add(string.Format("<div>{0}</div>", note.Content));
            }

            noteList.AddRange(GenerateEndHtml());

            return noteList;
        }

        /// <summary>
        /// Appends the image block for one attachment to noteList. An attachment with no backup
        /// file path produces no output.
        /// </summary>
        private void CreateAttachemntHtml(NoteAttachment attItem)
        {
            if(string.IsNullOrEmpty(attItem.BackUpFilePath))
            {
                return;
            }

            // The export path falls back to the backup path. This writes onto the attachment
            // object itself, so the caller's attachment is changed as well.
            if(string.IsNullOrEmpty(attItem.AttachExportFilePath))
            {
                attItem.AttachExportFilePath = attItem.BackUpFilePath;
            }

            noteList.Add("<div class=\"block_table\">");
            noteList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            noteList.Add(string.Format("<table width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">"));
            // The same path is both the link target and the image source. It is encoded so quotes
            // or ampersands in it cannot break the attribute.
            noteList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" /></a></td></tr></table>", WebUtility.HtmlEncode(attItem.AttachExportFilePath),WebUtility.HtmlEncode(attItem.AttachExportFilePath)));
            noteList.Add("</div></div></div>");
        }

        /// <summary>
        /// Get the filename to be recovery.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string GetFileName(SqliteDAO.Model.DataBaseModel model)
        {
            // The title is used if present; otherwise the first 20 characters of the content, or
            // the whole content when it is 20 characters or shorter. For example, no title and a
            // 50-character body gives the body's first 20 characters.
            string fileName = "";
            NoteModel noteModel = (NoteModel)model;

            string nTitle = noteModel.Title;
            string nContent = noteModel.Content;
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

            fileName = RecoveryHelp.CorrectFileName(fileName);

            // If cleaning leaves nothing, the current local time in yyyyMMddHHmmss form (14
            // digits) is used. Any result longer than 26 characters is then cut to 26.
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

        public string GetRecoveryItemName()
        {
            return "Notes";
        }

        #endregion
    }
}
