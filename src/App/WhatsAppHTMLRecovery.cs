/*
 * Builds a self-contained HTML chat page as a list of lines for one chat session. The header
 * includes embedded CSS, and each message becomes a bubble table. Every helper appends to the
 * shared _smsbuilderList field, which CreateWDataContent resets on each call. The page is built in
 * a fixed order: head, body opening, one block per message, then the closing tags, so helpers only
 * work after the list is created. Side effects happen while the page is built. Media files are
 * copied, and contact cards are written as .vcf files, into an "Attachment" folder under
 * RecoveryCaches' SaveRecoveryPath. The page then refers to those copies.
 */
namespace RecoveryBLL.RecoveryData.App
{
    using RecoveryBLL.RecoveryData.App;
    using RecoveryBLL.Utility;
    using SqliteDAO.Model;
    using SqliteDAO.Model.AppDataModel;
    using SqliteDAO.Utility;
    using ToolsBag.Tool;
    using SysLog = ToolsBag.SysLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;

    internal class WhatsAppHTMLRecovery : DetailBaseRecovery
    {
        /// <summary>
        /// pageTitle is written unencoded into the title and the top banner, and CreateWDataContent
        /// sets it to "Messages".
        /// </summary>
        private string pageTitle = "";
        private string smsName = "";
        private string smsTime = "";
        /// <summary>
        /// Holds the page under construction, one HTML fragment per entry. It is replaced at the
        /// start of every non-null CreateWDataContent call and returned as the result.
        /// </summary>
        private List<string> _smsbuilderList;

        /// <summary>
        /// Passes ChatName through Tools.CorrectFileName. The result also serves as the heading
        /// text inside the page.
        /// </summary>
        public string GetWFileName(ChatSessionModel model)
        {
            return Tools.CorrectFileName(model.ChatName);
        }

        /// <summary>
        /// Resets state and writes the head and body opening before it checks the message list.
        /// When that list is null it returns null, although the partial page stays in the field.
        /// With a null model nothing is reset, and the field's current value is returned as it
        /// stands.
        /// </summary>
        public List<string> CreateWDataContent(ChatSessionModel model)
        {
            if (model != null)
            {
                this.pageTitle = "Messages";
                this.smsName = this.GetWFileName(model);
                this.smsTime = model.LastMessageDate.ToString();
                this._smsbuilderList = new List<string>();
                this.GenerateMessageHeadHtml();
                this.GenerateMessageBodyHtml();
                string contentValue = "";
                bool ismessage = false;
                List<WAMessageModel> msgModelList = model.MsgModelList;
                if (msgModelList == null)
                {
                    return null;
                }
                // contentValue is still "", so this adds an empty centered paragraph before the
                // first message.
                this._smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", contentValue));
                // The try wraps the whole loop. A failure on one message stops the remaining ones,
                // but after logging, GenerateMessageEndHtml still closes the page.
                try
                {
                    foreach (WAMessageModel msgItem in msgModelList)
                    {
                        // IsFromMe == 1 marks an outgoing message, drawn on the right with style
                        // suffix 3. Any other value counts as incoming, drawn on the left with
                        // suffix 2.
                        bool isread = msgItem.IsFromMe == 1 ? false : true;
                        // MsgDate is a decimal treated as seconds for the 2001-based converter. If
                        // the conversion throws here, the catch outside the loop takes over.
                        DateTime msgDateTime = CommonTool.GetDateTimeFromTimeStamp2001((double)msgItem.MsgDate);
                        string titleVal = "";
                        string msgTime = msgDateTime.ToString("HH:mm:ss");
                        // Only non-single sessions prefix the sender's HTML-encoded PushName. A
                        // group message from "Ann" at 09:05:07 gets the title "Ann 09:05:07",
                        // while a single chat shows just "09:05:07".
                        if (model.SessionType != ChatSessionModel.ChatSessionType.Single)
                        {
                            titleVal = WebUtility.HtmlEncode(msgItem.PushName) + " " + msgTime;
                        }
                        else
                        {
                            titleVal = msgTime;
                        }
                        if (msgItem.MessageType == MessageTypeEnum.Text)
                        {
                            // A zero MsgDate skips the date paragraph but still renders the
                            // message.
                            if (msgItem.MsgDate != 0M)
                            {
                                DateTime? msgdate = null;
                                try
                                {
                                    msgdate = CommonTool.GetDateTimeFromTimeStamp2001((double)msgItem.MsgDate);
                                }
                                catch (Exception)
                                {
                                    msgdate = null;
                                }
                                // A null msgdate formats as empty text. Otherwise DateTime's
                                // default, culture-dependent ToString fills the paragraph.
                                this._smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", msgdate));
                            }
                            // ismessage is always false here, so CreateMsgTextHtml takes its
                            // non-imessage styling.
                            this.CreateMsgTextHtml(msgItem.MsgText, ismessage, isread, titleVal);
                        }
                        else
                        {
                            WAmessageAttachModel attachmentItem = msgItem.GetMsgAttachmentItem();
                            // A non-text message without an attachment item adds nothing to the
                            // page, not even a date.
                            if (attachmentItem != null)
                            {
                                if (msgItem.MsgDate != 0M)
                                {
                                    DateTime? msgdate = null;
                                    try
                                    {
                                        msgdate = CommonTool.GetDateTimeFromTimeStamp2001((double)msgItem.MsgDate);
                                    }
                                    catch (Exception)
                                    {
                                        msgdate = null;
                                    }
                                    this._smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", msgdate));
                                }
                                // Message types outside these cases get a date paragraph, when
                                // MsgDate is nonzero, but no bubble.
                                switch (msgItem.MessageType)
                                {
                                    case MessageTypeEnum.Contact:
                                        this.CreateWhatAppsContactHtml(isread, attachmentItem, titleVal);
                                        break;

                                    case MessageTypeEnum.Audio:
                                        {
                                            // The audio bubble shows this time-based label rather
                                            // than the copied file's name.
                                            string fileName = msgTime + ".acc";
                                            this.CreateWhatAppsRecordingHtml(isread, fileName, attachmentItem, titleVal);
                                            break;
                                        }
                                    case MessageTypeEnum.Image:
                                    case MessageTypeEnum.Vedio:
                                    case MessageTypeEnum.Location:
                                    case MessageTypeEnum.REMOVE:
                                        // RealPath is the fallback image source, and
                                        // RealAttachLocalPath is the file to copy. AttachRemark
                                        // becomes an optional caption row.
                                        this.CreateWhatAppsAttHtml(attachmentItem.RealPath, attachmentItem.RealAttachLocalPath, isread, titleVal, attachmentItem.AttachRemark);
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    SysLog.LogMessager.WriteError("create whatsapp failed : " + exception);
                }
                this.GenerateMessageEndHtml();
            }
            return this._smsbuilderList;
        }

        /// <summary>
        /// Emits one media bubble whose image links to itself. An empty filePath adds nothing. When
        /// copying realPath fails or yields "", the uncopied filePath is used as the src instead.
        /// </summary>
        private void CreateWhatAppsAttHtml(string filePath, string realPath, bool isread, string titleVal, string msgText)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            string read = "";
            if (isread)
            {
                read = "left";
            }
            else
            {
                read = "right";
            }
            string imgPath = this.CopyAttachmentToExportFolder(realPath);
            if (string.IsNullOrEmpty(imgPath))
            {
                imgPath = filePath;
            }
            // The path is HTML-encoded because it is written into both the href and src
            // attributes.
            imgPath = WebUtility.HtmlEncode(imgPath);
            // Incoming messages keep the outer class "block_table" with suffix 2, and outgoing
            // ones use "cont_block" with suffix 3.
            string readcss = "block_table";
            string bgcol = "";
            if (isread)
            {
                read = "left";
                bgcol = "2";
            }
            else
            {
                bgcol = "3";
                readcss = "cont_block";
                read = "right";
            }
            // The outer div plus the two inner block_table divs opened here are closed together by
            // the final "</div></div></div>".
            this._smsbuilderList.Add(string.Format("<div class=\"{0}\">", readcss));
            this._smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            this._smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", read, titleVal));
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add("<br/>");
            // The table has three columns: a left edge cell, the content cell and a right edge
            // cell. The rows give the top corners, the content, an optional caption and the bottom
            // corners.
            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", read));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bgcol));
            // Incoming bubbles put the right_mid edge image in the left cell. Outgoing ones put it
            // in the right cell, mirroring the bubble.
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", bgcol, imgPath, imgPath));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", bgcol, imgPath, imgPath));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", bgcol));
            }
            // The caption row always places right_mid on the left, whatever the message direction.
            if (!string.IsNullOrEmpty(msgText))
            {
                this._smsbuilderList.Add("<br/>");
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", bgcol, WebUtility.HtmlEncode(msgText)));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", bgcol));
            this._smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Writes the contact card to a .vcf file first, then shows a contact icon with just that
        /// file's name. If writing fails the path is "", so the span is empty.
        /// </summary>
        private void CreateWhatAppsContactHtml(bool isread, WAmessageAttachModel attachmentItem, string titleVal)
        {
            string read = "";
            string readcss = "block_table";
            string bgcol = "";
            if (isread)
            {
                read = "left";
                bgcol = "2";
            }
            else
            {
                bgcol = "3";
                readcss = "cont_block";
                read = "right";
            }
            string vcfName = WebUtility.HtmlEncode(System.IO.Path.GetFileName(this.CreateContactVcf(attachmentItem.AttachVcardName, attachmentItem.AttachVcardString)));
            this._smsbuilderList.Add(string.Format("<div class=\"{0}\">", readcss));
            this._smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            this._smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", read, titleVal));
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", read));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bgcol));
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", bgcol, vcfName));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", bgcol, vcfName));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", bgcol));
            }
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", bgcol));
            this._smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Creates the Attachment folder outside the try, so a failure there propagates to the
        /// caller's handler. The card name is passed through CorrectFileName and given a .vcf
        /// extension, and any existing file with that name is deleted first. Two contacts with the
        /// same card name therefore leave only the later card on disk. Returns the full path, or ""
        /// after logging a write failure.
        /// </summary>
        private string CreateContactVcf(string fileName, string ContactData)
        {
            string vcfPath = "";
            string path = System.IO.Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            try
            {
                vcfPath = System.IO.Path.Combine(path, Tools.CorrectFileName(fileName) + ".vcf");
                if (File.Exists(vcfPath))
                {
                    File.Delete(vcfPath);
                }
                FileStream stream = new FileStream(vcfPath, FileMode.Create, FileAccess.ReadWrite);
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(ContactData);
                writer.Close();
                stream.Close();
                return vcfPath;
            }
            catch (Exception exception)
            {
                SysLog.LogMessager.WriteError("create whatsapp vcard failed : " + exception);
                vcfPath = "";
            }
            return vcfPath;
        }

        /// <summary>
        /// Returns "" for an empty source, a missing source file or any copy error. Otherwise it
        /// returns the destination path that RecoveryCaches.CreatFilePath built from the source's
        /// base name and extension.
        /// </summary>
        private string CopyAttachmentToExportFolder(string sourcePath)
        {
            if (string.IsNullOrEmpty(sourcePath))
            {
                return "";
            }
            string path = "";
            string sourceDirName = System.IO.Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(sourceDirName))
            {
                Directory.CreateDirectory(sourceDirName);
            }
            try
            {
                if (!File.Exists(sourcePath))
                {
                    return "";
                }
                string fileName = System.IO.Path.GetFileName(sourcePath);
                path = RecoveryCaches.CreateInstence().CreatFilePath(sourceDirName, System.IO.Path.GetFileNameWithoutExtension(fileName), System.IO.Path.GetExtension(fileName));
                // File.Copy without the overwrite flag throws if the destination already exists,
                // and the catch below turns that into "".
                File.Copy(sourcePath, path);
            }
            catch
            {
                path = "";
                SysLog.LogMessager.WriteInfo("Copy WhatsApp or Skype Attachment is error.");
            }
            return path;
        }

        /// <summary>
        /// The audio file is copied into the Attachment folder, but the returned path is discarded.
        /// The bubble shows only a voice icon and fileName, with no link to the copy.
        /// </summary>
        private void CreateWhatAppsRecordingHtml(bool isread, string fileName, WAmessageAttachModel attachmentItem, string titleVal)
        {
            string read = "";
            string realAttachLocalPath = attachmentItem.RealAttachLocalPath;
            this.CopyAttachmentToExportFolder(realAttachLocalPath);
            string readcss = "block_table";
            string bgcol = "";
            if (isread)
            {
                read = "left";
                bgcol = "2";
            }
            else
            {
                bgcol = "3";
                readcss = "cont_block";
                read = "right";
            }
            this._smsbuilderList.Add(string.Format("<div class=\"{0}\">", readcss));
            this._smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            this._smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", read, titleVal));
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", read));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bgcol));
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/voice.png\" /><span>{1}</span></td>", bgcol, fileName));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/voice.png\" /><span>{1}</span></td>", bgcol, fileName));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", bgcol));
            }
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", bgcol));
            this._smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// The text is HTML-encoded before it is inserted. With isimessage true, an outgoing bubble
        /// gets the unsuffixed blue bg_color style and keeps "block_table".
        /// </summary>
        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread, string titleVal)
        {
            msgText = WebUtility.HtmlEncode(msgText);
            string read = "";
            string readcss = "block_table";
            string bgcol = "";
            if (isread)
            {
                read = "left";
                bgcol = "2";
            }
            else
            {
                if (isimessage)
                {
                    bgcol = "";
                }
                else
                {
                    bgcol = "3";
                    readcss = "cont_block";
                }
                read = "right";
            }
            this._smsbuilderList.Add(string.Format("<div class=\"{0}\">", readcss));
            this._smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            this._smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", read, titleVal));
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add("<br/>");
            // Passing "left" or "right" as the table class floats the bubble to that side through
            // the .left and .right rules.
            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", read));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bgcol));
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", bgcol, msgText));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", bgcol));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", bgcol, msgText));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", bgcol));
            }
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", bgcol));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", bgcol));
            this._smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Writes the doctype, the head and the stylesheet. The numbered classes (suffix 2 for
        /// incoming, 3 for outgoing, none for the imessage style) match the bgcol values the bubble
        /// builders append to class names.
        /// </summary>
        private void GenerateMessageHeadHtml()
        {
            this._smsbuilderList.Add("<!DOCTYPE html><html>");
            this._smsbuilderList.Add("<head><meta charset=\"utf-8\" />");
            this._smsbuilderList.Add(string.Format("<title>{0}</title>", this.pageTitle));
            this._smsbuilderList.Add("<style type=\"text/css\">");
            this._smsbuilderList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            this._smsbuilderList.Add("body{ background: #eee}");
            this._smsbuilderList.Add("img{border: none;max-width:640px;}");
            this._smsbuilderList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            this._smsbuilderList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            this._smsbuilderList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            this._smsbuilderList.Add(".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            this._smsbuilderList.Add(".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");
            this._smsbuilderList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            this._smsbuilderList.Add(".right{ float: right;}");
            this._smsbuilderList.Add(".left{ float: left;}");
            // Bubble corner and edge images are loaded from an img folder relative to the page, as
            // are contact.png and voice.png.
            this._smsbuilderList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            this._smsbuilderList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            this._smsbuilderList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            this._smsbuilderList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            this._smsbuilderList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            this._smsbuilderList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            this._smsbuilderList.Add(".block_table tr td{ max-width: 302px;}");
            this._smsbuilderList.Add(".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            this._smsbuilderList.Add(".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            this._smsbuilderList.Add(".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            this._smsbuilderList.Add(".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            this._smsbuilderList.Add(".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            this._smsbuilderList.Add(".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            this._smsbuilderList.Add(".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            this._smsbuilderList.Add(".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            this._smsbuilderList.Add(".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            this._smsbuilderList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");
            this._smsbuilderList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            this._smsbuilderList.Add(".bg_color2{ background: #e9e9ed;}");
            this._smsbuilderList.Add(".bg_color3{ background: #79eb60; color: #fff;}");
            this._smsbuilderList.Add("</style></head>");
        }

        /// <summary>
        /// Opens the body, the wrap and cont divs, and the heading with the HTML-encoded session
        /// name. GenerateMessageEndHtml closes both divs.
        /// </summary>
        private void GenerateMessageBodyHtml()
        {
            this._smsbuilderList.Add("<body>");
            this._smsbuilderList.Add("<div class=\"wrap\">");
            this._smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", this.pageTitle));
            this._smsbuilderList.Add("<div class=\"cont\">");
            this._smsbuilderList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(this.smsName)));
        }

        /// <summary>
        /// The two closing divs close the cont and wrap divs in that order, followed by the body
        /// and html tags.
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            this._smsbuilderList.Add("</div>");
            this._smsbuilderList.Add("</div>");
            this._smsbuilderList.Add("</body></html>");
        }

        public override string GetFileName(DataBaseModel model)
        {
            return GetWFileName(model as ChatSessionModel);
        }

        /// <summary>
        /// The as-cast turns a model of another type into null. CreateWDataContent then returns
        /// _smsbuilderList unchanged.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            return CreateWDataContent(model as ChatSessionModel);
        }
    }

}
