/*
 * Runs contact and SMS recovery end to end against backups built on disk. With CTDevice, selected
 * rows are copied from a source backup's database into the current backup's database, rows already
 * present are counted as repeats, and selected deleted records are inserted. With DDTDevice, only
 * the deleted records are inserted into the current backup. Each test builds SQLite files with
 * BackupBuilder, calls StartRecoveryData, then queries the current backup's database file and
 * checks the DAL's counters. SetVersions comes first because the recovery reads the versions from
 * the shared singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class ContactMessageMergeTests
    {
        private const string AddressBook = "Library/AddressBook/AddressBook.sqlitedb";
        /// <summary>
        /// Holds only the columns the recovery touches. The label table and the entry-key table are
        /// linked through their implicit ROWID, which ABMultiValue.label and ABMultiValueEntry.key
        /// refer to.
        /// </summary>
        private static readonly string[] AddressBookTables =
        {
            "CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, Last TEXT, Middle TEXT, Nickname TEXT, Organization TEXT, Department TEXT, JobTitle TEXT, Note TEXT, Birthday TEXT, guid TEXT)",
            "CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT)",
            "CREATE TABLE ABMultiValueLabel (value TEXT)",
            "CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT, UNIQUE(parent_id, key))",
            "CREATE TABLE ABMultiValueEntryKey (value TEXT, UNIQUE(value))",
        };
        private const string Sms = "Library/SMS/sms.db";
        /// <summary>
        /// Gives a minimal message store: messages point at a handle, and they reach a chat through
        /// chat_message_join.
        /// </summary>
        private static readonly string[] SmsTables =
        {
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, text TEXT, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_from_me INTEGER, is_read INTEGER, service TEXT, handle_id INTEGER)",
            "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, id TEXT, service TEXT)",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, chat_identifier TEXT, service_name TEXT)",
            "CREATE TABLE chat_message_join (chat_id INTEGER, message_id INTEGER)",
            "CREATE TABLE chat_handle_join (chat_id INTEGER, handle_id INTEGER)",
        };

        /// <summary>
        /// Puts the row inserts after the CREATE statements, because BackupBuilder.Database runs
        /// statements in order.
        /// </summary>
        private static string[] With(string[] tables, params string[] rows)
        {
            return tables.Concat(rows).ToArray();
        }

        [Fact]
        public void Contact_CTDeviceCopiesThePersonWithItsValuesCountsRepeatsAndInsertsTheDeletedOnes()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(12, 12);
            // The source holds persons g1 and g2. The g1 person has a phone (property 3), an email
            // (4) and an address (5) whose value is NULL and whose street and city are stored in
            // ABMultiValueEntry. Label ids differ from those in the current database: here
            // 'mobile' is 2 and 'work' is 1.
            string source = new BackupBuilder(folder, "source", true).Database("HomeDomain", AddressBook, With(AddressBookTables,
                "INSERT INTO ABMultiValueLabel (ROWID, value) VALUES (1, 'work'), (2, 'mobile')",
                "INSERT INTO ABPerson (ROWID, First, Last, guid) VALUES (1, 'Ann', 'Lee', 'g1'), (2, 'Bob', 'Ray', 'g2')",
                "INSERT INTO ABMultiValue VALUES (10, 1, 3, 0, 2, '555-1'), (11, 1, 4, 1, 1, 'ann@example.com'), (12, 1, 5, 2, 1, NULL)",
                "INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (1, 'Street'), (2, 'City')",
                "INSERT INTO ABMultiValueEntry VALUES (12, 1, '1 Main St'), (12, 2, 'Springfield')")).Build();
            var current = new BackupBuilder(folder, "current", true);
            // The current database already holds the g2 person at ROWID 5 and knows only the
            // 'mobile' label (id 1) and the 'City' key (id 1), so copied values must be remapped
            // by text.
            current.Database("HomeDomain", AddressBook, With(AddressBookTables,
                "INSERT INTO ABMultiValueLabel (ROWID, value) VALUES (1, 'mobile')",
                "INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (1, 'City')",
                "INSERT INTO ABPerson (ROWID, First, Last, guid) VALUES (5, 'Bob', 'Ray', 'g2')")).Build();
            // RowId 1 and 2 select source rows. The deleted model has no RowId and is inserted
            // from its own fields.
            var dal = new ContactDataDAL(current.Path)
            {
                ContactItemList = new List<ContactModel> { new ContactModel { RowId = 1, IsSelected = true }, new ContactModel { RowId = 2, IsSelected = true } },
                ContactDelItemList = new List<ContactModel> { new ContactModel { IsSelected = true, FirstName = "Cy" } },
            };
            var recovery = new ContactRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current.Path };

            Assert.True(recovery.StartRecoveryData());

            string db = current.FilePath("HomeDomain", AddressBook);
            // The existing row 5 stays first. The copied g1 person and then the deleted contact
            // take the next AUTOINCREMENT ids, and g2 is not copied a second time.
            Assert.Equal(new object[] { "Bob", "Ann", "Cy" }, BackupBuilder.Rows(db, "SELECT First FROM ABPerson ORDER BY ROWID").Select(r => r[0]));
            var values = BackupBuilder.Rows(db, "SELECT v.property, l.value, v.value FROM ABMultiValue v JOIN ABPerson p ON p.ROWID = v.record_id LEFT JOIN ABMultiValueLabel l ON l.ROWID = v.label WHERE p.guid = 'g1' ORDER BY v.property");
            // Labels resolve by text: 'mobile' maps to current id 1 and 'work' is added. The NULL
            // address value joins to an empty string.
            Assert.Equal(new[] { "3 mobile 555-1", "4 work ann@example.com", "5 work " }, values.Select(r => string.Join(" ", r)));
            var parts = BackupBuilder.Rows(db, "SELECT k.value, e.value FROM ABMultiValueEntry e JOIN ABMultiValueEntryKey k ON k.ROWID = e.key JOIN ABMultiValue v ON v.UID = e.parent_id WHERE v.property = 5 ORDER BY k.value");
            // 'City' reuses the existing key and 'Street' is added, and both entries hang off the
            // copied address's new UID.
            Assert.Equal(new[] { "City Springfield", "Street 1 Main St" }, parts.Select(r => string.Join(" ", r)));
            // One copy, one repeat and one deleted insert; here the recovery's own SuccessCount of
            // 3 equals their sum.
            Assert.Equal((1, 1, 1, 3), (dal.SuccessCount, dal.RepeatCount, dal.DelSuccessCount, recovery.SuccessCount));
            // After the merge, the manifest record for the database must carry the file's new
            // length, read back through the DAL's manifest reader.
            Assert.Equal(new FileInfo(db).Length, dal.CreateManifestMBDBObject(current.Path, "HomeDomain").Single(r => r.Path == AddressBook).FileLength);
        }

        [Fact]
        public void Contact_DDTDeviceInsertsTheDeletedContactWithItsPhonesAddressesAndAccounts()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(9, 9);
            // An iOS 9 backup, so its manifest is Manifest.mbdb. Only the 'City' entry key exists
            // beforehand.
            var current = new BackupBuilder(folder, "current", false);
            current.Database("HomeDomain", AddressBook, With(AddressBookTables, "INSERT INTO ABMultiValueEntryKey (ROWID, value) VALUES (1, 'City')")).Build();
            // The address detail sets State to an empty string, which must produce no entry row
            // and no key.
            var dal = new ContactDataDAL(current.Path)
            {
                ContactDelItemList = new List<ContactModel>
                {
                    new ContactModel { IsSelected = true, FirstName = "Cy", Company = "Acme", ContactDetailList = new List<ContactDetailModel>
                    {
                        new ContactDetailModel { ContentType = ContactContentType.Phone, Label = "home", Value = "555-9" },
                        new ContactDetailModel { ContentType = ContactContentType.ValueAndLabel, Label = "home", Street = "2 Elm St", City = "Shelbyville", PotalCode = "12345", State = "" },
                        new ContactDetailModel { ContentType = ContactContentType.InstantMessage, Label = "work", Service = "Skype", Value = "cy.acme" },
                    } },
                },
            };

            // DDTDevice needs only the current backup path.
            Assert.True(new ContactRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current.Path }.StartRecoveryData());

            string db = current.FilePath("HomeDomain", AddressBook);
            Assert.Equal(new object[] { "Cy", "Acme" }, BackupBuilder.Rows(db, "SELECT First, Organization FROM ABPerson").Single());
            var values = BackupBuilder.Rows(db, "SELECT v.property, l.value, v.value FROM ABMultiValue v JOIN ABMultiValueLabel l ON l.ROWID = v.label ORDER BY v.property");
            // Phone, address and instant message become properties 3, 5 and 13. The address and
            // message rows carry empty values because their parts go into ABMultiValueEntry.
            Assert.Equal(new[] { "3 home 555-9", "5 home ", "13 work " }, values.Select(r => string.Join(" ", r)));
            var parts = BackupBuilder.Rows(db, "SELECT v.property, k.value, e.value FROM ABMultiValueEntry e JOIN ABMultiValueEntryKey k ON k.ROWID = e.key JOIN ABMultiValue v ON v.UID = e.parent_id ORDER BY v.property, k.ROWID");
            // Parts are ordered by key ROWID. 'City' already existed as 1, then 'Street' and 'ZIP'
            // are added for the address and 'service' and 'username' for the message.
            Assert.Equal(new[] { "5 City Shelbyville", "5 Street 2 Elm St", "5 ZIP 12345", "13 service Skype", "13 username cy.acme" }, parts.Select(r => string.Join(" ", r)));
            // Five keys in all, which shows that the empty State added no key.
            Assert.Equal(5, BackupBuilder.Rows(db, "SELECT * FROM ABMultiValueEntryKey").Count);
            Assert.Equal(1, dal.DelSuccessCount);
        }

        /// <summary>
        /// For a source below iOS 10 the stored dates are seconds and must become nanoseconds when
        /// copied (600000000 × 1000000000 = 600000000000000000). For iOS 12 they are already
        /// nanoseconds and are copied unchanged. A source version below 10 also gives the source an
        /// mbdb manifest.
        /// </summary>
        [Theory]
        [InlineData(9, 600000000L, 600000000000000000L)]
        [InlineData(12, 600000000123456789L, 600000000123456789L)]
        public void Sms_CTDeviceCopiesTheMessageReusingTheCurrentHandleAndInsertsTheDeletedOne(int sourceVersion, long sourceDate, long copiedDate)
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(sourceVersion, 12);
            string source = new BackupBuilder(folder, "source", sourceVersion >= 10).Database("HomeDomain", Sms, With(SmsTables,
                "INSERT INTO handle VALUES (4, '+1555', 'SMS')",
                "INSERT INTO chat VALUES (2, 'SMS;-;+1555', '+1555', 'SMS')",
                $"INSERT INTO message VALUES (9, 'm9', 'hello', {sourceDate}, {sourceDate}, NULL, 0, 1, 'SMS', 4), (10, 'm10', 'again', 600000100, 0, 0, 1, 1, 'SMS', 4)",
                "INSERT INTO chat_message_join VALUES (2, 9), (2, 10)")).Build();
            var current = new BackupBuilder(folder, "current", true);
            // The current database already holds a message with guid m10 and handle '+1555' at
            // ROWID 1, but no chat.
            current.Database("HomeDomain", Sms, With(SmsTables,
                "INSERT INTO handle VALUES (1, '+1555', 'SMS')",
                "INSERT INTO message VALUES (3, 'm10', 'again', 600000100000000000, 0, 0, 1, 1, 'SMS', 1)")).Build();
            // Messages 9 and 10 are selected from the source by RowId. The third is a deleted
            // message whose MsgDate is in seconds.
            var chat = new SMSChatModel { IsSelected = true, ChatIdentifier = "+1555", HandleService = "SMS", MsgModelList = new List<MessageModel>
            {
                new MessageModel { RowId = 9, IsSelected = true }, new MessageModel { RowId = 10, IsSelected = true },
                new MessageModel { IsSelected = true, IsDeleteData = true, MsgText = "deleted", MsgDate = 600000200 },
            } };
            // This chat is selected but its only message is not, so nothing from it may be
            // written.
            var groupChat = new SMSChatModel { IsSelected = true, ChatIdentifier = "chat900", HandleService = "iMessage", MsgModelList = new List<MessageModel>
            {
                new MessageModel { IsDeleteData = true, MsgText = "not selected" },
            } };
            var dal = new SMSDataDAL(current.Path) { SMSItemList = new List<SMSChatModel> { chat, groupChat } };

            Assert.True(new SMSRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current.Path }.StartRecoveryData());

            string db = current.FilePath("HomeDomain", Sms);
            var messages = BackupBuilder.Rows(db, "SELECT m.text, m.handle_id, c.guid, m.date, m.date_read FROM message m JOIN chat_message_join j ON j.message_id = m.ROWID JOIN chat c ON c.ROWID = j.chat_id ORDER BY m.ROWID");
            // The copied message points at current handle 1, not source handle 4, and joins the
            // single chat. The deleted message's seconds are converted and its date_read stays
            // NULL. The current m10 row has no chat join, so it does not appear in this query.
            Assert.Equal(new[] { $"hello 1 SMS;-;+1555 {copiedDate} {copiedDate}", "deleted 1 SMS;-;+1555 600000200000000000 " }, messages.Select(r => string.Join(" ", r)));
            Assert.Single(BackupBuilder.Rows(db, "SELECT * FROM handle"));
            Assert.Single(BackupBuilder.Rows(db, "SELECT * FROM chat"));
            // Three messages: the existing m10, the copied one and the deleted one.
            Assert.Equal(3, BackupBuilder.Rows(db, "SELECT * FROM message").Count);
            // m9 is copied, m10 is a repeat by guid, and one deleted message is inserted.
            Assert.Equal((1, 1, 1), (dal.SuccessCount, dal.RepeatCount, dal.DelSuccessCount));
        }

        [Fact]
        public void Sms_DDTDeviceInsertsTheDeletedMessageInItsChat()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(12, 12);
            var current = new BackupBuilder(folder, "current", true);
            // Tables with no rows, so the recovery must create the handle and the chat itself.
            current.Database("HomeDomain", Sms, SmsTables).Build();
            // The second message is selected but not deleted, so DDTDevice does not insert it.
            var chat = new SMSChatModel { IsSelected = true, ChatIdentifier = "+1777", HandleService = "iMessage", MsgModelList = new List<MessageModel>
            {
                new MessageModel { IsSelected = true, IsDeleteData = true, MsgText = "gone but back", MsgDate = 600000000, IsSent = 1 },
                new MessageModel { IsSelected = true, MsgText = "not deleted" },
            } };
            var dal = new SMSDataDAL(current.Path) { SMSItemList = new List<SMSChatModel> { chat } };

            Assert.True(new SMSRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current.Path }.StartRecoveryData());

            // The handle is created from the chat identifier, the chat guid is built as service +
            // ";-;" + identifier, and IsSent 1 is stored as is_from_me 1.
            Assert.Equal(new object[] { "gone but back", 1L, "+1777", "iMessage;-;+1777" }, BackupBuilder.Rows(current.FilePath("HomeDomain", Sms),
                "SELECT m.text, m.is_from_me, h.id, c.guid FROM message m JOIN handle h ON h.ROWID = m.handle_id JOIN chat_message_join j ON j.message_id = m.ROWID JOIN chat c ON c.ROWID = j.chat_id").Single());
            Assert.Equal(1, dal.DelSuccessCount);
        }

        [Fact]
        public void MissingBackupPaths_ReturnFalse()
        {
            // CTDevice needs both paths and DDTDevice needs the current one. When one is missing,
            // the call returns false.
            Assert.False(new ContactRecovery(new ContactDataDAL(), RecoveryFormat.CTDevice) { CurrentBackupPath = "/tmp" }.StartRecoveryData());
            Assert.False(new ContactRecovery(new ContactDataDAL(), RecoveryFormat.DDTDevice) { SourceBackupPath = "/tmp" }.StartRecoveryData());
            Assert.False(new SMSRecovery(new SMSDataDAL(), RecoveryFormat.CTDevice) { SourceBackupPath = "/tmp" }.StartRecoveryData());
            Assert.False(new SMSRecovery(new SMSDataDAL(), RecoveryFormat.DDTDevice).StartRecoveryData());
        }
    }
}
