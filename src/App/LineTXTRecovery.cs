/*
 * Turns one chat model with a message list into plain-text lines for export. The CreateDataContent
 * and GetFileName overrides cast the generic model and pass it to the chat-specific methods.
 * CreateWDataContent writes a title line, a separator, a column header and then one tab-separated
 * row per message. Each row's timestamp goes through FormatDate, which picks a conversion by how
 * many integer digits the raw value has. CreateTxtFileHeadData and GetRecoveryItemName give the
 * separator/header pair and the item label; no other member in this class calls them.
 */
namespace RecoveryBLL.RecoveryData.App
{
    using RecoveryBLL.Interface;
    using RecoveryBLL.Utility;
    using SqliteDAO.Model;
    using SqliteDAO.Model.AppDataModel;
    using ToolsBag.Tool;
    using SysLog = ToolsBag.SysLog;
    using System;
    using System.Collections.Generic;

    internal class LineTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        /// <summary>
        /// Each listed culture and the fallback return the same label, so the result is "Message"
        /// whatever base.Culture holds.
        /// </summary>
        public string GetRecoveryItemName()
        {
            switch (base.Culture)
            {
                case "en-US":
                    return "Message";

                case "de-DE":
                    return "Message";

                case "ja-JP":
                    return "Message";

                case "fr-FR":
                    return "Message";

                case "sp-SP":
                    return "Message";
            }
            return "Message";
        }

        /// <summary>
        /// Returns exactly two lines, the dashed separator and a tab-separated header. Every
        /// culture branch and the fallback add the same header text.
        /// </summary>
        public List<string> CreateTxtFileHeadData()
        {
            List<string> list = new List<string> {
                "-------------------------------------------------------------------------------------------------------------------"
            };
            switch (base.Culture)
            {
                case "en-US":
                    list.Add("Title\tDate\tContent");
                    return list;

                case "de-DE":
                    list.Add("Title\tDate\tContent");
                    return list;

                case "ja-JP":
                    list.Add("Title\tDate\tContent");
                    return list;

                case "fr-FR":
                    list.Add("Title\tDate\tContent");
                    return list;

                case "sp-SP":
                    list.Add("Title\tDate\tContent");
                    return list;
            }
            list.Add("Title\tDate\tContent");
            return list;
        }

        /// <summary>
        /// Passes ZNAME through Tools.CorrectFileName, so the export file name follows the chat's
        /// name.
        /// </summary>
        public string GetLineFileName(LineChatModel model)
        {
            return Tools.CorrectFileName(model.ZNAME);
        }

        /// <summary>
        /// Logs and returns null when the model or its message list is null. Otherwise the output
        /// is a name line, a separator and a column header, then one row per message in list order.
        /// An empty list therefore gives just those three lines.
        /// </summary>
        public List<string> CreateWDataContent(LineChatModel model)
        {
            List<LineMessageModel> msgModelList = (model == null) ? null : model.MsgModelList;
            if ((model == null) || (msgModelList == null))
            {
                SysLog.LogMessager.WriteInfo("Create Line Content is Null!");
                return null;
            }
            List<string> txtList = new List<string>();
            // The chat name appears twice in this line, once bare and once in square brackets.
            txtList.Add(model.ZNAME + ":[" + model.ZNAME + "]");
            txtList.Add("-------------------------------------------------------------------------------------------------------------------");
            string headStr = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
            txtList.Add(headStr);
            foreach (LineMessageModel msg in msgModelList)
            {
                // FormatDate returns "" for a zero or unconvertible timestamp, and that empty
                // string is what ConvertContent receives.
                string strDate = this.ConvertContent(this.FormatDate(msg.ZTimeStamp));
                bool isRead = false;
                // A positive ZSender, or a ZSendStatus of 0, labels the row "Read". Only ZSender
                // <= 0 together with a nonzero ZSendStatus gives "Sent".
                if ((msg.ZSender > 0) || (msg.ZSendStatus == 0))
                {
                    isRead = true;
                }
                string read = isRead ? "Read" : "Sent";
                string msgText = msg.MsgText;
                txtList.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", strDate, read, msgText));
            }
            return txtList;
        }

        /// <summary>
        /// Selects a converter by the digit count of the integer part of the absolute value. More
        /// than 13 digits are scaled down to 13 digits, 11 to 13 digits go straight to the temp
        /// 1970 converter, and 10 or fewer digits use the 1970 converter when they start with "1"
        /// and the 2001 converter otherwise.
        /// </summary>
        private string FormatDate(double date)
        {
            string strDate = "";
            try
            {
                DateTime time;
                // A zero timestamp skips conversion and yields "".
                if (date != 0.0)
                {
                    string digits = Math.Floor(Math.Abs(date)).ToString("F0");
                    if (digits.Length > 13)
                    {
                        // Example: 1234567890123456 has 16 digits, so extraDigits is 3, the
                        // divisor is "1000", and 1234567890123.456 is converted.
                        int extraDigits = digits.Length - 13;
                        string divisor = "1";
                        for (int i = 0; i < extraDigits; i++)
                        {
                            divisor = divisor + "0";
                        }
                        double data = date / Convert.ToInt32(divisor);
                        time = SqliteDAO.Utility.CommonTool.TempGetDateTimeFromTimeStamp1970(data);
                    }
                    else if ((digits.Length <= 13) && (digits.Length > 10))
                    {
                        time = SqliteDAO.Utility.CommonTool.TempGetDateTimeFromTimeStamp1970(date);
                    }
                    else if (digits.StartsWith("1"))
                    {
                        time = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp1970(date);
                    }
                    else
                    {
                        time = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001(date);
                    }
                    strDate = time.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            catch (Exception)
            {
            }
            // Any exception from a converter is swallowed, so the caller gets "" instead of a
            // date.
            return strDate;
        }

        public override string GetFileName(DataBaseModel model)
        {
            return GetLineFileName(model as LineChatModel);
        }

        /// <summary>
        /// The as-cast turns a model of another type into null, which CreateWDataContent logs and
        /// answers with null.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            return CreateWDataContent(model as LineChatModel);
        }
    }
}
