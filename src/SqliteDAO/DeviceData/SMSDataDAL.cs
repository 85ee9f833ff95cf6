/*
 * Copies messages of sms.db from a source backup into the current backup, or rebuilds deleted ones
 * from models, keeping each message tied to a handle and a chat. Both paths end in JoinChat, which
 * links the message to its chat and adds the handle to that chat once. When copying, DateScale
 * rescales message dates between seconds and nanoseconds by comparing the current device's iOS
 * version with _sourceVersion.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.Model;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// sms.db: a message points at its handle (the other party: id and service) and is joined to
    /// its chat (chat_message_join), which is joined to its handles (chat_handle_join).
    /// </summary>
    public class SMSDataDAL : AbstractData
    {
        public List<SMSChatModel> SMSItemList { get; set; }

        public SMSDataDAL()
        {
        }

        public SMSDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/SMS/sms.db")
        {
        }

        /// <summary>
        /// Copies the messages with their handles and chats, reusing those the current backup has,
        /// with their dates in the current backup's scale.
        /// </summary>
        public void InsertRecoverData(List<int> rowIdList)
        {
            // The callback gets the message's ROWID in src and its new ROWID in main, and then
            // rewires its handle, its dates and its chat.
            InsertRecoverRows("message", "ROWID", "guid", rowIdList, (connection, oldMessage, newMessage) =>
            {
                // A NULL handle_id becomes 0, which marks a message with no handle; 0 is written
                // back as is, with no lookup.
                long handle = Convert.ToInt64(Execute(connection, "SELECT handle_id FROM src.message WHERE ROWID = @p0", oldMessage) ?? 0L);
                // A positive handle is matched in main by id and service, or copied, and its ROWID
                // in main replaces the old one.
                long newHandle = handle > 0 ? FindOrCopyRow(connection, "handle", "ROWID", handle, "id", "service") : 0;
                Execute(connection, "UPDATE main.message SET handle_id = @p0 WHERE ROWID = @p1", newHandle, newMessage);
                // Example: a source backup from iOS 10 (scale 1) copied into an iOS 12 device
                // (scale 1000000000) multiplies each date by 1000000000 and divides by 1, so
                // 500000000 seconds becomes 500000000000000000 nanoseconds. The reverse divides
                // and drops any fraction of a second. Multiplying before dividing keeps integer
                // division from zeroing the value.
                long scale = DateScale(InfoHelpSingle.CreateInstence().IOSVersion), sourceScale = DateScale(_sourceVersion);
                if (scale != sourceScale)
                {
                    Execute(connection, "UPDATE main.message SET date = date * @p0 / @p1, date_read = date_read * @p0 / @p1, date_delivered = date_delivered * @p0 / @p1 WHERE ROWID = @p2",
                        scale, sourceScale, newMessage);
                }
                object oldChat = Execute(connection, "SELECT chat_id FROM src.chat_message_join WHERE message_id = @p0", oldMessage);
                if (oldChat != null)
                {
                    // The chat is matched by guid or copied, and JoinChat also joins the message's
                    // handle to that chat when the handle is positive.
                    JoinChat(connection, FindOrCopyRow(connection, "chat", "ROWID", Convert.ToInt64(oldChat), "guid"), newMessage, newHandle);
                }
            });
        }

        /// <summary>
        /// Inserts the selected deleted messages of each chat, in the chat and with the handle
        /// that the current backup has for its identifier and service, or new ones.
        /// </summary>
        public void InsertRecovertDeletedData(List<SMSChatModel> deletedList)
        {
            // Works directly on the database at dbPath inside one transaction, so a failure before
            // Commit leaves none of the messages inserted.
            using (SQLiteConnection connection = OpenDatabase(dbPath))
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                foreach (SMSChatModel chatModel in deletedList)
                {
                    // Only messages that are both selected and flagged as deleted are inserted; a
                    // chat with none of them gets no handle or chat rows.
                    List<MessageModel> deletedMessages = chatModel.MsgModelList.FindAll(m => m.IsSelected && m.IsDeleteData);
                    if (deletedMessages.Count == 0)
                    {
                        continue;
                    }
                    // The handle is looked up by identifier and service and inserted when absent;
                    // either way the result is a number, converted with Convert.ToInt64 below.
                    object handle = Execute(connection, "SELECT ROWID FROM handle WHERE id = @p0 AND service = @p1", chatModel.ChatIdentifier, chatModel.HandleService)
                        ?? InsertRow(connection, "handle", new Dictionary<string, object> { { "id", chatModel.ChatIdentifier }, { "service", chatModel.HandleService } });
                    // A new chat's guid joins service and identifier with ";-;", so service SMS
                    // with identifier 12345 gives "SMS;-;12345".
                    object chat = Execute(connection, "SELECT ROWID FROM chat WHERE chat_identifier = @p0 AND service_name = @p1", chatModel.ChatIdentifier, chatModel.HandleService)
                        ?? InsertRow(connection, "chat", new Dictionary<string, object>
                        {
                            { "guid", chatModel.HandleService + ";-;" + chatModel.ChatIdentifier },
                            { "chat_identifier", chatModel.ChatIdentifier },
                            { "service_name", chatModel.HandleService },
                        });
                    foreach (MessageModel message in deletedMessages)
                    {
                        // The date is the model's seconds times the current scale, so 600000000
                        // becomes 600000000000000000 on iOS 11 and later and stays 600000000
                        // below. Any nonzero IsSent becomes is_from_me 1.
                        long row = InsertRow(connection, "message", new Dictionary<string, object>
                        {
                            { "guid", Guid.NewGuid().ToString().ToUpper() },
                            { "text", message.MsgText },
                            { "date", message.MsgDate * DateScale(InfoHelpSingle.CreateInstence().IOSVersion) },
                            { "is_from_me", message.IsSent != 0 ? 1 : 0 },
                            { "is_read", message.IsRead },
                            { "service", chatModel.HandleService },
                            { "handle_id", handle },
                        });
                        JoinChat(connection, Convert.ToInt64(chat), row, Convert.ToInt64(handle));
                        // Counts each inserted message, not each chat.
                        DelSuccessCount++;
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// A message's dates are in nanoseconds since 2001-01-01 from iOS 11, in seconds below.
        /// </summary>
        private static long DateScale(Version version)
        {
            // A null version counts as below 11, so dates stay in seconds.
            return version != null && version.Major >= 11 ? 1000000000L : 1L;
        }

        /// <summary>
        /// Every call adds a chat_message_join row. A chat_handle_join row is added only for a
        /// positive handle not yet joined to that chat, so many messages from one handle leave a
        /// single row.
        /// </summary>
        private static void JoinChat(SQLiteConnection connection, long chat, long message, long handle)
        {
            Execute(connection, "INSERT INTO main.chat_message_join (chat_id, message_id) VALUES (@p0, @p1)", chat, message);
            Execute(connection, "INSERT INTO main.chat_handle_join (chat_id, handle_id) SELECT @p0, @p1 WHERE @p1 > 0 AND NOT EXISTS (SELECT 1 FROM main.chat_handle_join WHERE chat_id = @p0 AND handle_id = @p1)", chat, handle);
        }
    }
}
