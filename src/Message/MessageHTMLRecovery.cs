/*
 * Builds the HTML page for one chat as a list of lines, one list per call to CreateDataContent.
 * That method resets the shared _smsbuilderList and sets pageTitle and smsName. The head and body
 * writers read those fields, so they must be set before GenerateMessageHeadHtml and
 * GenerateMessageBodyHtml run. It then walks the chat's messages in date order, writing a date
 * line and either a text bubble through CreateMsgTextHtml or image blocks through
 * CreateAttachemntHtml, all appending to the same list. GenerateMessageEndHtml then closes the
 * divs the body writer opened and ends the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsBag;
using ToolsBag.Tool;
using ToolsBag.SysLog;
using ToolsBag.EnumHelper;

namespace RecoveryBLL.RecoveryData.Message
{
    /// <summary>
    /// When recovry messages, this class is for creating every message's HTML file contents
    /// </summary>
    class MessageHTMLRecovery : DetailBaseRecovery
    {
        #region Define Variables

        /// <summary>
        /// Lines of the page being built. A new list replaces it on each CreateDataContent call and
        /// every private writer appends to it, so the writers only make sense after that reset.
        /// </summary>
        List<string> _smsbuilderList;
        /// <summary>
        /// Used for both the &lt;title&gt; and the top banner, and written into the page without
        /// HTML encoding.
        /// </summary>
        private string pageTitle = "";
        /// <summary>
        /// Contact name as returned by GetFileName; the body writer encodes it for the &lt;h1&gt;
        /// heading.
        /// </summary>
        private string smsName = "";
        private string smsTime = "";

        #endregion

        #region  Implement Abstract Methods
        /// <summary>
        /// Get file name that will export to Hard Disk
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override String GetFileName(DataBaseModel model)
        {
            // The model must be an SMSChatModel; its contact name passed through
            // Tools.CorrectFileName gives the exported file's name.
            return Tools.CorrectFileName((model as SMSChatModel).ContactName);
        }
        /// <summary>
        /// Create every message file contents
        /// </summary>
        /// <param name="model">Message Model</param>
        /// <returns>Message content</returns>
        public override List<String> CreateDataContent(DataBaseModel model)
        {
            // With a null model nothing is built and the field's current value is returned: the
            // list from the previous call, or null before any call.
            if (model != null)
            {
                SMSChatModel varSMSChatModel = model as SMSChatModel;
                pageTitle = "Messages";
                // pageTitle and smsName are set before the head and body writers run, because
                // those writers read them.
                smsName = GetFileName(model);
                smsTime = varSMSChatModel.LastMsgDate.ToString();
                // A fresh list per call keeps one chat's lines out of the next chat's page.
                _smsbuilderList = new List<string>();
                GenerateMessageHeadHtml();
                GenerateMessageBodyHtml();
                string str = "";
                bool isimessage = false;
                // A null or empty HandleService counts as "" and so as a text message. Otherwise
                // the lowercased value is tested, so "iMessage" becomes "imessage" and counts as
                // iMessage, while "SMS" does not.
                if ((string.IsNullOrEmpty(varSMSChatModel.HandleService) ? "" : varSMSChatModel.HandleService.ToLower()).StartsWith("i"))
                {
                    isimessage = true;
                    str = "iMessage";
                }
                else
                {
                    isimessage = false;
                    str = "Text Message";
                }
                List<MessageModel> list = varSMSChatModel.MsgModelList;
                // A null message list returns null, dropping the head and body lines already
                // written for this call.
                if (list == null)
                {
                    return null;
                }
                // Messages are drawn in ascending raw MsgDate order.
                list = list.OrderBy(p => p.MsgDate).ToList();
                // The service label is written once, above all messages.
                _smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", str));
            
                foreach (MessageModel msgItem in list)
                {
                    try
                    {
                        // A zero MsgDate writes no date line. Any other value writes one above
                        // that message, so every dated message gets its own full date line.
                        if (msgItem.MsgDate != 0)
                        {
                            DateTime? msgdate = null;
                            try
                            {
                                // If the conversion throws, msgdate stays null and string.Format
                                // turns the null into an empty string, giving an empty date
                                // paragraph instead of failing the message.
                                msgdate = CommonTool.GetDateTimeFromTimeStamp2001((double)msgItem.MsgDate);
                            }
                            catch (Exception ex)
                            {
                                msgdate = null;
                            }
                            _smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", msgdate));
                        }
                        // A received message is drawn on the left, read or not. Sent messages are
                        // drawn on the right side of the page.
                        var isread = true;
                        if (msgItem.IsSent != 0)
                            isread = false;
                        // A text made only of the object-replacement character stands for a
                        // message that is a single attachment, so only the first attachment entry
                        // is rendered, when there is one.
                        if(msgItem.MsgText.Equals("￼"))
                        {
                            // The null-conditional operator covers a null AttachmentList. Only the
                            // first entry's details are drawn, each as its own image block.
                            var itemAttach = msgItem.AttachmentList?.FirstOrDefault();
                            if (itemAttach != null)
                            {
                                foreach (var attItem in itemAttach.AttachDetailList)
                                {
                                    // Every attachment and text call below formats MsgDateText as
                                    // HH:mm:ss through Convert.ToDateTime. Text that does not
                                    // parse throws and sends the message to the catch below.
                                    if (string.IsNullOrEmpty(msgItem.PhoneNumber))
                                    {
                                        CreateAttachemntHtml(attItem, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), "");
                                    }
                                    else
                                    {
                                        CreateAttachemntHtml(attItem, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), msgItem.PhoneNumber);
                                    }
                                }
                            }
                        }else if (string.IsNullOrEmpty(msgItem.MsgText.Replace("￼","")))
                        {
                            List<AttachmentModel> listatt = null;
                            if (msgItem.IsAttachments)
                            {
                                if (msgItem.AttachmentList != null && msgItem.AttachmentList.Count > 0)
                                {
                                    listatt = msgItem.AttachmentList;
                                }
                            }
                            if (listatt != null)
                            {
                                foreach (var itemAttach in listatt)
                                {
                                    if (itemAttach != null)
                                    {
                                        foreach (var attItem in itemAttach.AttachDetailList)
                                        {
                                            if (string.IsNullOrEmpty(msgItem.PhoneNumber))
                                            {
                                                CreateAttachemntHtml(attItem, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), "");
                                            }
                                            else
                                            {
                                                CreateAttachemntHtml(attItem, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), msgItem.PhoneNumber);
                                            }
                                        }
                                    }
                                }
                            }
                        }else if (msgItem.MsgText.Contains("￼"))
                        {
                            List<AttachmentModel> listatt = null;
                            if (msgItem.IsAttachments)
                            {
                                if (msgItem.AttachmentList != null && msgItem.AttachmentList.Count > 0)
                                {
                                    listatt = msgItem.AttachmentList;
                                }
                            }
                            var msgTextList= msgItem.MsgText.Split('￼');
                            if (msgTextList != null && msgTextList.Count() > 0)
                            {
                                for (int i = 0; i < msgTextList.Length; i++)
                                {
                                    // An empty piece stands for a bare placeholder, so it renders
                                    // the attachment entry at its own position, when there is one.
                                    if (string.IsNullOrEmpty(msgTextList[i]) && listatt!=null)
                                    {
                                        // An index beyond the attachment list gives null, so a
                                        // piece with no matching entry draws nothing.
                                        var itemAttach = i < listatt.Count ? listatt[i] : null;
                                        if (itemAttach != null)
                                        {
                                            foreach (var attItem in itemAttach.AttachDetailList)
                                            {
                                                if (string.IsNullOrEmpty(msgItem.PhoneNumber))
                                                {
                                                    CreateAttachemntHtml(attItem, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), "");
                                                }
                                                else
                                                {
                                                    CreateAttachemntHtml(attItem, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), msgItem.PhoneNumber);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Text pieces in this branch always get an empty sender,
                                        // so no phone number appears above them.
                                        CreateMsgTextHtml(msgTextList[i], isimessage, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), "");
                                        // Each non-empty piece is followed by the entry with the
                                        // same index, when there is one.
                                        if (listatt != null && i < listatt.Count)
                                        {
                                            var itemAttach = listatt[i];
                                            if (itemAttach != null)
                                            {
                                                foreach (var attItem in itemAttach.AttachDetailList)
                                                {
                                                    if (string.IsNullOrEmpty(msgItem.PhoneNumber))
                                                    {
                                                        CreateAttachemntHtml(attItem, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), "");
                                                    }
                                                    else
                                                    {
                                                        CreateAttachemntHtml(attItem, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), msgItem.PhoneNumber);
                                                    }
                                                }
                                            }                                        
                                        }
                                    }
                                }
                            }
                        }else if (string.IsNullOrEmpty(msgItem.PhoneNumber))
                        {
                            CreateMsgTextHtml(msgItem.MsgText, isimessage, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"),"");
                        }else
                        {
                            CreateMsgTextHtml(msgItem.MsgText, isimessage, isread, Convert.ToDateTime(msgItem.MsgDateText).ToString("HH:mm:ss"), msgItem.PhoneNumber);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure within one message, such as a null MsgText, a null
                        // AttachDetailList or an unparseable MsgDateText, is logged and the loop
                        // moves on. Lines that message had already added stay in the page.
                        LogMessager.WriteError("create sms html failed : " + ex);
                    }
                }

                // Closes the wrap and cont divs and the document only after all messages are
                // written.
                GenerateMessageEndHtml();
            }
            return _smsbuilderList;
        }
        #endregion

        #region Their Own Methods

        /// <summary>
        /// Renders one attachment as a linked image. Details with no backup path are skipped.
        /// Received messages float left and sent ones float right.
        /// </summary>
        private void CreateAttachemntHtml(AttachDetailModel attItem, bool isread, string _dateTime, String sender = "")
        {
            if (string.IsNullOrEmpty(attItem.BackUpFilePath))
            {
                return;
            }
            // An empty export path is filled from the backup path, which changes the detail object
            // passed in. That path then serves as both link and image source.
            if (string.IsNullOrEmpty(attItem.AttachExportFilePath))
            {
                attItem.AttachExportFilePath = attItem.BackUpFilePath;
            }
            // The sender is encoded because it is written inside a paragraph next to the time.
            sender = WebUtility.HtmlEncode(sender);
            string left_r = "";
            if (isread)
            {
                left_r = "left";
            }
            else
            {
                left_r = "right";
            }
            // Opens three nested divs that the last line of this method closes.
            _smsbuilderList.Add("<div class=\"block_table\">");
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            // Sent items show only the time, right-aligned. Received items show the sender and two
            // spaces before the time, or the time alone when there is no sender. An empty
            // _dateTime writes no line.
            if (!string.IsNullOrEmpty(_dateTime))
            {
                if (isread == false)
                    _smsbuilderList.Add(string.Format("<p class=\"textright\">{0}</p>", _dateTime));
                else
                {
                    if (string.IsNullOrEmpty(sender))
                        _smsbuilderList.Add(string.Format("<p>{0}</p>", _dateTime));
                    else
                        _smsbuilderList.Add(string.Format("<p>{0}</p>", sender + "  " + _dateTime));
                }
            }
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", left_r));
            // Encoded once and used for both href and src, so characters such as & or a quote do
            // not break the attribute.
            string exportPath = WebUtility.HtmlEncode(attItem.AttachExportFilePath);
            _smsbuilderList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" /></a></td></tr></table>",
                exportPath,
                exportPath));
            _smsbuilderList.Add("</div></div></div>");
        }
        /// <summary>
        /// Draws one text bubble as a 3x3 table. The corner and edge cells take background images
        /// from the style sheet, and the text sits in the middle cell.
        /// </summary>
        private void CreateMsgTextHtml(string msgText,bool isimessage, bool isread, string _dateTime, String sender = "")
        {
            string left_r = "";
            string bblock = "block_table";
            string bcontent = "";
            // Encoding the text makes any markup inside a message show as plain text.
            msgText = WebUtility.HtmlEncode(msgText);
            sender = WebUtility.HtmlEncode(sender);

            // bcontent is the suffix that picks the CSS classes. Received gives "2" (gray
            // .bg_color2), a sent iMessage gives "" (blue .bg_color), and a sent text message
            // gives "3" (green .bg_color3) with cont_block as the outer class. A received bubble
            // therefore uses left_top2, bg_color2 and right_top2.
            if (isread)
            {
                left_r = "left";
                bcontent = "2";
            }
            else
            {
                if (isimessage)
                {
                    bcontent = "";
                }
                else
                {
                    bcontent = "3";
                    bblock = "cont_block";
                }
                left_r = "right";
            }
            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", bblock));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            // The time line follows the same rule as in CreateAttachemntHtml.
            if (!string.IsNullOrEmpty(_dateTime))
            {
                if (isread == false)
                    _smsbuilderList.Add(string.Format("<p class=\"textright\">{0}</p>", _dateTime));
                else
                {
                    if (string.IsNullOrEmpty(sender))
                        _smsbuilderList.Add(string.Format("<p>{0}</p>", _dateTime));
                    else
                        _smsbuilderList.Add(string.Format("<p>{0}</p>", sender + "  " + _dateTime));
                }
            }
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", left_r));
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bcontent));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bcontent));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bcontent));    
            // The middle row puts the right_mid edge cell on the left for received bubbles and on
            // the right for sent ones, with a plain colored cell on the other side.
            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>",bcontent));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>",bcontent, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>",bcontent));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>",bcontent));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", bcontent, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>",bcontent));
            }
            // The bottom row carries the lower corners and closes the table, then the three divs
            // opened above are closed.
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>",bcontent));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>",bcontent));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>",bcontent));     
            _smsbuilderList.Add("</div></div></div>");
        }
        /// <summary>
        /// Writes the doctype, the head with pageTitle as title, and an embedded style sheet.
        /// Bubble corners and edges load from img/ through relative URLs, so the page needs an img
        /// folder beside it that holds those images.
        /// </summary>
        private void GenerateMessageHeadHtml()
        {         
            _smsbuilderList.Add("<!DOCTYPE html><html>");
            _smsbuilderList.Add("<head><meta charset=\"utf-8\" />");
      
            _smsbuilderList.Add(string.Format("<title>{0}</title>", pageTitle));
            _smsbuilderList.Add("<style type=\"text/css\">");
            _smsbuilderList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            _smsbuilderList.Add("body{ background: #eee}");
            _smsbuilderList.Add("img{border: none;max-width:640px;}");
            _smsbuilderList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            _smsbuilderList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            _smsbuilderList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            _smsbuilderList.Add(".cont h1{ width: 600px; font-size:20px; color: #000; padding-bottom:2px; border-bottom: 1px solid #e5e5e5;}");
            _smsbuilderList.Add(".date{ font-size: 14px; color: #919191; text-align:center;  clear:both; padding-top:20px;}");
            _smsbuilderList.Add(".imessage{font-size: 14px;color: #919191; text-align: center;margin: 20px 0 -10px 0;}");
            _smsbuilderList.Add(".right{ float: right;}");
            _smsbuilderList.Add(".left{ float: left;}");
            _smsbuilderList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            // block_table rows are 604px wide, and their cells are capped at 302px with word
            // breaking, so a bubble stays within half a row.
            _smsbuilderList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            _smsbuilderList.Add(".block_table tr td{ max-width: 302px;word-wrap: break-word;}");
            _smsbuilderList.Add(".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            _smsbuilderList.Add(".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            _smsbuilderList.Add(".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");	
            _smsbuilderList.Add(".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            _smsbuilderList.Add(".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            _smsbuilderList.Add(".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");
            _smsbuilderList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            _smsbuilderList.Add(".bg_color2{ background: #e9e9ed;}");
            _smsbuilderList.Add(".bg_color3{ background: #79eb60; color: #fff;}");
            _smsbuilderList.Add(".right tr td a img { max-width:302px; float:right; }");
            _smsbuilderList.Add(".left tr td a img { max-width:302px; float:left; }");
            _smsbuilderList.Add(".textright { text-align: right; }");
            _smsbuilderList.Add(".block_table > p { margin-bottom: 2px; }");
            _smsbuilderList.Add("</style></head>");
        }

        /// <summary>
        /// Opens the body, the wrap and cont divs, the banner showing pageTitle and the encoded
        /// contact-name heading. GenerateMessageEndHtml closes the two open divs.
        /// </summary>
        private void GenerateMessageBodyHtml()
        {
            _smsbuilderList.Add("<body>");
            _smsbuilderList.Add("<div class=\"wrap\">");
            _smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", pageTitle));
            _smsbuilderList.Add("<div class=\"cont\">");	
            _smsbuilderList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(smsName)));		
        }
        /// <summary>
        /// Closes cont, then wrap, then the body and html elements, matching the order
        /// GenerateMessageBodyHtml opened them.
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</body></html>");
        }
        #endregion
    }
}
