/*
 * Turns one WhatsApp chat session into the lines of a plain-text export for WhatsAppRecovery.
 * GetWFileName derives the file name from the chat name, and CreateWDataContent writes a title
 * line with the chat name and contact names, a separator, a column heading and one tab-separated
 * line per message. The DataBaseModel overrides cast their argument to ChatSessionModel with as
 * and reuse these two methods, so a model of another type reaches them as null.
 */
using RecoveryBLL.Interface;
using RecoveryBLL.Utility;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Model.DeviceModel;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using ToolsBag.RecoveryResult;


namespace RecoveryBLL.RecoveryData.App
{
    class WhatsAppTXTRecovery :DetailBaseRecovery, IRecoveryTXT
    {
        /// <summary>
        /// Every listed culture and the default return the same title, so unlisted culture codes
        /// behave like en-US.
        /// </summary>
        public string GetRecoveryItemName()
        {
            string tile = "";
            switch (Culture)
            {
                case "en-US":
                    tile = "Message";
                    break;
                case "de-DE":
                    tile = "Message";
                    break;
                case "ja-JP":
                    tile = "Message";
                    break;
                case "fr-FR":
                    tile = "Message";
                    break;
                case "sp-SP":
                    tile = "Message";
                    break;
                default:
                    tile = "Message";
                    break;
            }
            return tile;
        }

        /// <summary>
        /// Returns a separator line followed by one tab-separated heading line, the same for every
        /// culture.
        /// </summary>
        public List<string> CreateTxtFileHeadData()
        {

            List<string> headList = new List<string>();
            headList.Add("-------------------------------------------------------------------------------------------------------------------");
            switch (Culture)
            {
                case "en-US":
                    headList.Add("Title\tDate\tContent");
                    break;
                case "de-DE":
                    headList.Add("Title\tDate\tContent");
                    break;
                case "ja-JP":
                    headList.Add("Title\tDate\tContent");
                    break;
                case "fr-FR":
                    headList.Add("Title\tDate\tContent");
                    break;
                case "sp-SP":
                    headList.Add("Title\tDate\tContent");
                    break;
                default:
                    headList.Add("Title\tDate\tContent");
                    break;
            }
            return headList;
        }

        public string GetWFileName(ChatSessionModel model)
        {
            return  Tools.CorrectFileName(model.ChatName);
        }

        public List<string> CreateWDataContent(ChatSessionModel model)
        {
            // A null session or a null message list yields null, which the writers treat as a
            // failed session; an empty message list still yields the three header lines.
            List<WAMessageModel> msgModelList = model != null ? model.MsgModelList : null;
            if (model == null || msgModelList == null)
            {
                LogMessager.WriteInfo("Create WhatsApp Content is Null!");
                return null;
            }
            List<string> txtList = new List<string>();
            txtList.Add(model.ChatName + ":[" + model.ContactNames+"]");
            txtList.Add("-------------------------------------------------------------------------------------------------------------------");
            var headStr = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
            txtList.Add(headStr);           
            foreach (var msg in msgModelList)
            {
                // A zero timestamp prints an empty date column.
                var strDate = ConvertContent(FormatDate(msg.MsgSentDate));
                // IsFromMe equal to 1 prints Sent; any other value, such as 0, prints Read.
                var read = msg.IsFromMe == 1 ?  "Sent" : "Read";
                var strMsg = msg.MsgText;
                txtList.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", strDate, read, strMsg));
            }
            return txtList;
        }

         /// <summary>
        /// 时间转日期,但是为0就显示空字符串
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private string FormatDate(long date)
        {
            // Zero and any exception both give an empty string.
            var dateTime = "";
            try
            {
                if (date != 0)
                {
                    // The format uses a 24-hour clock, so 2 PM prints as 14:00:00.
                    dateTime = CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            catch (Exception ex)
            {

            }
            return dateTime;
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
