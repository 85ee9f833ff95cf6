/*
 * Holds the chats and messages of WhatsApp, Kik and Line, each chat a DataBaseModel with its list
 * of messages and each message with optional attachment data. The classes only carry values; apart
 * from GetMsgAttachmentItem, which hands back the attachment, they do no work and convert nothing.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// A WhatsApp chat with its messages.
    /// </summary>
    public class ChatSessionModel : DataBaseModel
    {
        /// <summary>
        /// Single is the only session type defined, and its value 0 is also the default of
        /// SessionType.
        /// </summary>
        public enum ChatSessionType
        {
            Single = 0,
        }

        public string ChatName { get; set; }
        public string ContactNames { get; set; }
        public DateTime LastMessageDate { get; set; }
        public ChatSessionType SessionType { get; set; }
        public List<WAMessageModel> MsgModelList { get; set; }
    }

    /// <summary>
    /// A WhatsApp message; MsgDate and MsgSentDate are in seconds since 2001-01-01.
    /// </summary>
    public class WAMessageModel
    {
        public int IsFromMe { get; set; }
        /// <summary>
        /// MsgDate is decimal and MsgSentDate long, so only MsgDate can keep fractional seconds.
        /// </summary>
        public decimal MsgDate { get; set; }
        public long MsgSentDate { get; set; }
        public string PushName { get; set; }
        public string MsgText { get; set; }
        public MessageTypeEnum MessageType { get; set; }
        public WAmessageAttachModel MsgAttachment { get; set; }

        /// <summary>
        /// Returns the same MsgAttachment object, null when none was set, not a copy.
        /// </summary>
        public WAmessageAttachModel GetMsgAttachmentItem()
        {
            return MsgAttachment;
        }
    }

    public class WAmessageAttachModel
    {
        public string AttachTitle { get; set; }
        public string RealPath { get; set; }
        public string RealAttachLocalPath { get; set; }
        public string AttachRemark { get; set; }
        public string AttachVcardName { get; set; }
        public string AttachVcardString { get; set; }
    }

    /// <summary>
    /// Text = 0 is also the default of MessageType on a new WAMessageModel.
    /// </summary>
    public enum MessageTypeEnum
    {
        Text = 0,
        Image = 1,
        Vedio = 2,
        Audio = 3,
        Contact = 4,
        Location = 5,
        REMOVE = 6,
    }

    /// <summary>
    /// A Kik chat with its messages.
    /// </summary>
    public class KikChatModel : DataBaseModel
    {
        public string ZNAME { get; set; }
        public double ZLastMessage { get; set; }
        public List<KikMessageModel> MsgModelList { get; set; }
    }

    /// <summary>
    /// A Kik message; ZContentType 0 is text, 4 an attachment.
    /// </summary>
    public class KikMessageModel
    {
        public string ZID { get; set; }
        public double ZTimeStamp { get; set; }
        public int ZSender { get; set; }
        public int ZContentType { get; set; }
        public string MsgText { get; set; }
        public KikAttachModel MsgAttachment { get; set; }
    }

    /// <summary>
    /// AttachType 6 is a photo, 7 a video.
    /// </summary>
    public class KikAttachModel
    {
        public int AttachType { get; set; }
        public string AttachTitle { get; set; }
        public string AttachLocalPath { get; set; }
        public byte[] AttachByte { get; set; }
    }

    /// <summary>
    /// A Line chat: ZNAME names it and MsgModelList holds its messages.
    /// </summary>
    public class LineChatModel : DataBaseModel
    {
        public string ZNAME { get; set; }
        public List<LineMessageModel> MsgModelList { get; set; }
    }

    public class LineMessageModel
    {
        /// <summary>
        /// A long, unlike Kik's double, so a Line timestamp has no fractional part.
        /// </summary>
        public long ZTimeStamp { get; set; }
        public int ZSender { get; set; }
        public int ZSendStatus { get; set; }
        public string MsgText { get; set; }
    }
}
