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
        private string pageTitle = "";
        private string smsName = "";
        private string smsTime = "";
        private List<string> _smsbuilderList;

        public string GetWFileName(ChatSessionModel model)
        {
            return Tools.CorrectFileName(model.ChatName);
        }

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
                this._smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", contentValue));
                try
                {
                    foreach (WAMessageModel model2 in msgModelList)
                    {
                        bool isread = model2.IsFromMe == 1 ? false : true;
                        DateTime dateTimeFromTimeStamp2001 = CommonTool.GetDateTimeFromTimeStamp2001((double)model2.MsgDate);
                        string titleVal = "";
                        string str4 = dateTimeFromTimeStamp2001.ToString("HH:mm:ss");
                        if (model.SessionType != ChatSessionModel.ChatSessionType.Single)
                        {
                            titleVal = WebUtility.HtmlEncode(model2.PushName) + " " + str4;
                        }
                        else
                        {
                            titleVal = str4;
                        }
                        if (model2.MessageType == MessageTypeEnum.Text)
                        {
                            if (model2.MsgDate != 0M)
                            {
                                DateTime? nullable2;
                                nullable2 = null;
                                try
                                {
                                    nullable2 = CommonTool.GetDateTimeFromTimeStamp2001((double)model2.MsgDate);
                                }
                                catch (Exception)
                                {
                                    nullable2 = null;
                                }
                                this._smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", nullable2));
                            }
                            this.CreateMsgTextHtml(model2.MsgText, ismessage, isread, titleVal);
                        }
                        else
                        {
                            WAmessageAttachModel attachmentItem = model2.GetMsgAttachmentItem();
                            if (attachmentItem != null)
                            {
                                if (model2.MsgDate != 0M)
                                {
                                    DateTime? nullable3;
                                    nullable3 = null;
                                    try
                                    {
                                        nullable3 = CommonTool.GetDateTimeFromTimeStamp2001((double)model2.MsgDate);
                                    }
                                    catch (Exception)
                                    {
                                        nullable3 = null;
                                    }
                                    this._smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", nullable3));
                                }
                                switch (model2.MessageType)
                                {
                                    case MessageTypeEnum.Contact:
                                        this.CreateWhatAppsContactHtml(isread, attachmentItem, titleVal);
                                        break;

                                    case MessageTypeEnum.Audio:
                                        {
                                            string fileName = str4 + ".acc";
                                            this.CreateWhatAppsRecordingHtml(isread, fileName, attachmentItem, titleVal);
                                            break;
                                        }
                                    case MessageTypeEnum.Image:
                                    case MessageTypeEnum.Vedio:
                                    case MessageTypeEnum.Location:
                                    case MessageTypeEnum.REMOVE:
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

        private void CreateWhatAppsAttHtml(string filePath, string realPath, bool isread, string titleVal, string msgText)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            string str = "";
            if (isread)
            {
                str = "left";
            }
            else
            {
                str = "right";
            }
            string str2 = this.CopyAttachmentToExportFolder(realPath);
            if (string.IsNullOrEmpty(str2))
            {
                str2 = filePath;
            }
            str2 = WebUtility.HtmlEncode(str2);
            string str3 = "block_table";
            string str4 = "";
            if (isread)
            {
                str = "left";
                str4 = "2";
            }
            else
            {
                str4 = "3";
                str3 = "cont_block";
                str = "right";
            }
            this._smsbuilderList.Add(string.Format("<div class=\"{0}\">", str3));
            this._smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            this._smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", str, titleVal));
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", str));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", str4));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", str4));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", str4));
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", str4));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", str4, str2, str2));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", str4));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", str4));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", str4, str2, str2));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", str4));
            }
            if (!string.IsNullOrEmpty(msgText))
            {
                this._smsbuilderList.Add("<br/>");
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", str4));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", str4, WebUtility.HtmlEncode(msgText)));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", str4));
            }
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", str4));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", str4));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", str4));
            this._smsbuilderList.Add("</div></div></div>");
        }

        private void CreateWhatAppsContactHtml(bool isread, WAmessageAttachModel attachmentItem, string titleVal)
        {
            string str = "";
            string str2 = "block_table";
            string str3 = "";
            if (isread)
            {
                str = "left";
                str3 = "2";
            }
            else
            {
                str3 = "3";
                str2 = "cont_block";
                str = "right";
            }
            string str4 = WebUtility.HtmlEncode(System.IO.Path.GetFileName(this.CreateContactVcf(attachmentItem.AttachVcardName, attachmentItem.AttachVcardString)));
            this._smsbuilderList.Add(string.Format("<div class=\"{0}\">", str2));
            this._smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            this._smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", str, titleVal));
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", str));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", str3));
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", str3));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", str3, str4));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", str3));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", str3));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", str3, str4));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", str3));
            }
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", str3));
            this._smsbuilderList.Add("</div></div></div>");
        }

        private string CreateContactVcf(string fileName, string ContactData)
        {
            string str = "";
            string path = System.IO.Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            try
            {
                str = System.IO.Path.Combine(path, Tools.CorrectFileName(fileName) + ".vcf");
                if (File.Exists(str))
                {
                    File.Delete(str);
                }
                FileStream stream = new FileStream(str, FileMode.Create, FileAccess.ReadWrite);
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(ContactData);
                writer.Close();
                stream.Close();
                return str;
            }
            catch (Exception exception)
            {
                SysLog.LogMessager.WriteError("create whatsapp vcard failed : " + exception);
                str = "";
            }
            return str;
        }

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
                File.Copy(sourcePath, path);
            }
            catch
            {
                path = "";
                SysLog.LogMessager.WriteInfo("Copy WhatsApp or Skype Attachment is error.");
            }
            return path;
        }

        private void CreateWhatAppsRecordingHtml(bool isread, string fileName, WAmessageAttachModel attachmentItem, string titleVal)
        {
            string str = "";
            string realAttachLocalPath = attachmentItem.RealAttachLocalPath;
            this.CopyAttachmentToExportFolder(realAttachLocalPath);
            string str2 = "block_table";
            string str3 = "";
            if (isread)
            {
                str = "left";
                str3 = "2";
            }
            else
            {
                str3 = "3";
                str2 = "cont_block";
                str = "right";
            }
            this._smsbuilderList.Add(string.Format("<div class=\"{0}\">", str2));
            this._smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            this._smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", str, titleVal));
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", str));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", str3));
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", str3));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/voice.png\" /><span>{1}</span></td>", str3, fileName));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", str3));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", str3));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/voice.png\" /><span>{1}</span></td>", str3, fileName));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", str3));
            }
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", str3));
            this._smsbuilderList.Add("</div></div></div>");
        }

        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread, string titleVal)
        {
            msgText = WebUtility.HtmlEncode(msgText);
            string str = "";
            string str2 = "block_table";
            string str3 = "";
            if (isread)
            {
                str = "left";
                str3 = "2";
            }
            else
            {
                if (isimessage)
                {
                    str3 = "";
                }
                else
                {
                    str3 = "3";
                    str2 = "cont_block";
                }
                str = "right";
            }
            this._smsbuilderList.Add(string.Format("<div class=\"{0}\">", str2));
            this._smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            this._smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", str, titleVal));
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add("<br/>");
            this._smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", str));
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", str3));
            if (isread)
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", str3));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", str3, msgText));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", str3));
            }
            else
            {
                this._smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", str3));
                this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", str3, msgText));
                this._smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", str3));
            }
            this._smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", str3));
            this._smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", str3));
            this._smsbuilderList.Add("</div></div></div>");
        }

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

        private void GenerateMessageBodyHtml()
        {
            this._smsbuilderList.Add("<body>");
            this._smsbuilderList.Add("<div class=\"wrap\">");
            this._smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", this.pageTitle));
            this._smsbuilderList.Add("<div class=\"cont\">");
            this._smsbuilderList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(this.smsName)));
        }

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

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            return CreateWDataContent(model as ChatSessionModel);
        }
    }

}
