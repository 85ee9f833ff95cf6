/*
 * Models an sms.db conversation as SMSDataDAL's deleted-message recovery reads it. ChatIdentifier
 * and HandleService find or create the handle and chat, and each message's IsSelected and
 * IsDeleteData decide whether it is inserted. A message's attachments are a list of
 * AttachmentModel, each with its detail files.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    /// <summary>
    /// A conversation of sms.db with its messages.
    /// </summary>
    public class SMSChatModel : DataBaseModel
    {
        public bool IsSelected { get; set; }
        public List<MessageModel> MsgModelList { get; set; }
        public string ContactName { get; set; }
        public string ChatIdentifier { get; set; }
        public DateTime LastMsgDate { get; set; }
        public string HandleService { get; set; }
    }

    /// <summary>
    /// A message; MsgDate is in seconds since 2001-01-01.
    /// </summary>
    public class MessageModel
    {
        public bool IsSelected { get; set; }
        public bool IsDeleteData { get; set; }
        public int RowId { get; set; }
        public List<AttachmentModel> AttachmentList { get; set; }
        public long MsgDate { get; set; }
        public string MsgDateText { get; set; }
        public int IsRead { get; set; }
        /// <summary>
        /// Any nonzero IsSent is stored as is_from_me 1, while IsRead goes to is_read unchanged.
        /// </summary>
        public int IsSent { get; set; }
        public string MsgText { get; set; }
        public string PhoneNumber { get; set; }
        public bool IsAttachments { get; set; }
    }

    public class AttachmentModel
    {
        public List<AttachDetailModel> AttachDetailList { get; set; }
    }

    public class AttachDetailModel
    {
        public string FileName { get; set; }
        public string BackUpFilePath { get; set; }
        public string AttachExportFilePath { get; set; }
    }
}
