/*
 * Writes chats as tab-separated plain text lines. CreateTxtFileHeadData gives a separator and a
 * column title line. For one chat, CreateDataContent gives a contact line, a separator, a column
 * header and one row per message in MsgDate order. GetRecoveryItemName and GetFileName supply the
 * item label and a file name taken from the contact name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.Model;
using RecoveryBLL.Interface;
using ToolsBag;
using ToolsBag.EnumHelper;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData.Message
{
    /// <summary>
    /// When recovery messages, this class is for exporting txt files
    /// </summary>
    class MessageTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        #region  Implement interface Methods

        /// <summary>
        /// Get the message item name and return
        /// </summary>
        /// <returns></returns>
        public String GetRecoveryItemName()
        {
            string item = "";
            // Every case, default included, gives "Message", so the result does not depend on
            // Culture.
            switch(Culture)
            {
                case "en-US":
                    item = "Message";
                    break;
                case "de-DE":
                    item = "Message";
                    break;
                case "ja-JP":
                    item = "Message";
                    break;
                case "fr-FR":
                    item = "Message";
                    break;
                case "sp-SP":
                    item = "Message";
                    break;
                default :
                    item = "Message";
                    break;
            }
            return item;
        }

        /// <summary>
        /// Create the head of the messsage txt file
        /// </summary>
        /// <returns></returns>
        public List<String> CreateTxtFileHeadData()
        {
            List<string> list = new List<string>();
            list.Add("-------------------------------------------------------------------------------------------------------------------");
            // Each culture, and any other value, gets the same column line after the separator.
            switch (Culture)
            {
                case "en-US":
                    list.Add("Title\tDate\tContent");
                    break;
                case "de-DE":
                    list.Add("Title\tDate\tContent");
                    break;
                case "ja-JP":
                    list.Add("Title\tDate\tContent");
                    break;
                case "fr-FR":
                    list.Add("Title\tDate\tContent");
                    break;
                case "sp-SP":
                    list.Add("Title\tDate\tContent");
                    break;
                default:
                    list.Add("Title\tDate\tContent");
                    break;
            }
            return list;
        }
        /// <summary>
        /// Get file name that will export to Hard Disk
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override String GetFileName(DataBaseModel model)
        {
            // The model must be an SMSChatModel; its contact name is passed through
            // Tools.CorrectFileName for the file name.
            string contactName = (model as SMSChatModel).ContactName;
            return ToolsBag.Tool.Tools.CorrectFileName(contactName);
        }

        /// <summary>
        /// Create every message file contents
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override List<String> CreateDataContent(DataBaseModel model)
        {
            SMSChatModel smsChat = model as SMSChatModel;
            List<MessageModel> lstMsg = smsChat == null ? null : smsChat.MsgModelList;
            // A model that is not an SMSChatModel, or a chat with no message list, is logged and
            // gives null instead of lines.
            if (smsChat == null || lstMsg==null)
            {
                LogMessager.WriteInfo("Create SMS Content is Null!");
                return null;
            }
            // Rows follow ascending raw MsgDate order.
            lstMsg = lstMsg.OrderBy(p => p.MsgDate).ToList();
            List<string> list = new List<string>();
            // The first line holds the contact name and the chat identifier in square brackets; a
            // contact "Office" with identifier "42" gives "Office:[42]".
            list.Add(smsChat.ContactName + ":[" + smsChat.ChatIdentifier + "]");
            list.Add("-------------------------------------------------------------------------------------------------------------------");
            string head = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
            list.Add(head);
            foreach (MessageModel item in lstMsg)
            { 
                string msgdate =ConvertContent(item.MsgDateText);
                // A message with IsSent set gives "Sent", and a received one "Read".
                string type = item.IsSent != 0 ? "Sent" : "Read";
                string content = item.MsgText;
                // The message text is written unchanged, with no escaping, and a null text becomes
                // an empty column.
                list.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", msgdate, type, content));
            }
            return list;
        }
        #endregion

        #region Own Their Methods

        #endregion
    }
}
