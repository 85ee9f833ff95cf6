/*
 * Runs device merges end to end on backups built by BackupBuilder. CTDevice copies rows picked by
 * ROWID from a source backup into the current one. DDTDevice inserts the DAL's deleted items
 * without any source. Afterwards the current database and its manifest are inspected. SetVersions
 * and the overTen flag choose between a Manifest.mbdb backup and a Manifest.db one. The tests
 * check new primary keys, repeats, linked rows and files that follow a copied row, and manifest
 * entries matching the changed files. They also require that failures, including a full disk,
 * leave the current database and manifest untouched.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.Bookmark;
using RecoveryBLL.RecoveryData.CallHistory;
using RecoveryBLL.RecoveryData.Calendar;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.BackupTools;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class MergeTests
    {
        private const string Calls = "Library/CallHistoryDB/CallHistory.storedata";
        /// <summary>
        /// ZUNIQUE_ID values let the assertions identify rows after the merge has given them new
        /// Z_PK values.
        /// </summary>
        private const string CallTable = "CREATE TABLE ZCALLRECORD (Z_PK INTEGER PRIMARY KEY, ZADDRESS TEXT, ZNAME TEXT, ZDATE REAL, ZDURATION REAL, ZUNIQUE_ID TEXT)";
        private const string Calendar = "Library/Calendar/Calendar.sqlitedb";
        /// <summary>
        /// An event points to its Location through location_id, and the Location points back
        /// through item_owner_id; the calendar tests join on both.
        /// </summary>
        private const string CalendarTable = "CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, summary TEXT, description TEXT, location_id INTEGER, url TEXT, all_day INTEGER, start_date REAL, end_date REAL, entity_type INTEGER, unique_identifier TEXT)";
        private const string LocationTable = "CREATE TABLE Location (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, item_owner_id INTEGER)";

        /// <summary>
        /// The manifest's entry of the file holds the file's size and digest.
        /// </summary>
        private static void AssertEntryOf(List<MBFileRecord> manifest, string relativePath, string file)
        {
            // Compares the length and BackupBuilder.Digest of the file on disk with the entry's
            // FileLength and DataHash.
            byte[] content = File.ReadAllBytes(file);
            MBFileRecord entry = manifest.Single(r => r.Path == relativePath);
            Assert.Equal((content.LongLength, BackupBuilder.Digest(content)), (entry.FileLength, entry.DataHash));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CallHistory_CTDevice_CopiesNewRowsCountsRepeatsAndUpdatesTheManifests(bool overTen)
        {
            using var folder = new TestFolder();
            // overTen builds both backups with Manifest.db instead of Manifest.mbdb, as the
            // manifest reader below also shows.
            BackupBuilder.SetVersions(overTen ? 12 : 9, overTen ? 12 : 9);
            var sourceBuilder = new BackupBuilder(folder, "source", overTen);
            // The source holds u1 and u2, and the current backup already has u2 under Z_PK 7.
            // Selecting both source rows should insert only u1, under Z_PK 8 after the current
            // maximum, and count u2 as a repeat.
            string source = sourceBuilder.Database("HomeDomain", Calls, CallTable,
                "INSERT INTO ZCALLRECORD VALUES (1, '555-1', 'Ann', 600000000, 65, 'u1')",
                "INSERT INTO ZCALLRECORD VALUES (2, '555-2', 'Bob', 600000100, 10, 'u2')").Build();
            var current = new BackupBuilder(folder, "current", overTen);
            current.Database("HomeDomain", Calls, CallTable, "INSERT INTO ZCALLRECORD VALUES (7, '555-2', 'Bob', 600000100, 10, 'u2')").Build();
            var dal = new CallHistoryDataDAL(current.Path)
            {
                AddCallHistoryItems = new List<CallHistoryModel> { new CallHistoryModel { RowId = 1, IsSelected = true }, new CallHistoryModel { RowId = 2, IsSelected = true } },
            };
            var recovery = new CallHistoryRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current.Path };

            Assert.True(recovery.StartRecoveryData());

            string db = current.FilePath("HomeDomain", Calls);
            Assert.Equal(new object[] { "u2", "u1" }, BackupBuilder.Rows(db, "SELECT ZUNIQUE_ID FROM ZCALLRECORD ORDER BY Z_PK").Select(r => r[0]));
            Assert.Equal(8L, BackupBuilder.Rows(db, "SELECT Z_PK FROM ZCALLRECORD WHERE ZUNIQUE_ID = 'u1'").Single()[0]);
            // The DAL counts one insert and one repeat, while the recovery's SuccessCount of 2
            // covers both selected items.
            Assert.Equal((1, 1, 2), (dal.SuccessCount, dal.RepeatCount, recovery.SuccessCount));
            System.Func<string, List<MBFileRecord>> manifest = backup => overTen ? dal.CreateManifestMBDBObject(backup, "HomeDomain") : mbdb.ReadMBDB(backup);
            // The current manifest must record the merged database's new size.
            Assert.Equal(new FileInfo(db).Length, manifest(current.Path).Single(r => r.Path == Calls).FileLength);
            // The source manifest must still agree with its database file in both size and digest.
            AssertEntryOf(manifest(source), Calls, sourceBuilder.FilePath("HomeDomain", Calls));
            // Only the mbdb form leaves a Manifest-Copy; the Manifest.db case must not create one.
            Assert.Equal(!overTen, File.Exists(Path.Combine(current.Path, "Manifest-Copy.mbdb")));
        }

        [Fact]
        public void CallHistory_SourceWithoutTheDatabase_FailsAndLeavesTheCurrentRows()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(9, 9);
            // The source is built without a call database, so the merge must fail and the current
            // table keeps its single row.
            string source = new BackupBuilder(folder, "source", false).Build();
            var current = new BackupBuilder(folder, "current", false);
            current.Database("HomeDomain", Calls, CallTable, "INSERT INTO ZCALLRECORD VALUES (7, '555-2', 'Bob', 0, 0, 'u2')").Build();
            var dal = new CallHistoryDataDAL(current.Path) { AddCallHistoryItems = new List<CallHistoryModel> { new CallHistoryModel { RowId = 1, IsSelected = true } } };

            Assert.False(new CallHistoryRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current.Path }.StartRecoveryData());

            Assert.Single(BackupBuilder.Rows(current.FilePath("HomeDomain", Calls), "SELECT * FROM ZCALLRECORD"));
            Assert.Equal(0, dal.SuccessCount);
        }

        [Theory]
        [InlineData("calls", false)]
        [InlineData("calls", true)]
        [InlineData("calendar", false)]
        [InlineData("calendar", true)]
        [InlineData("bookmarks", false)]
        [InlineData("bookmarks", true)]
        [InlineData("voicemail", false)]
        [InlineData("notes", false)]
        [InlineData("notes", true)]
        [InlineData("contacts", false)]
        [InlineData("contacts", true)]
        [InlineData("messages", false)]
        [InlineData("messages", true)]
        public void AFailedInsert_ReturnsFalseAndLeavesTheCurrentBackup(string kind, bool deletedOnly)
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(9, 9);
            // Notes live in their own app group domain; every other kind uses HomeDomain.
            string domain = kind == "notes" ? "AppDomainGroup-group.com.apple.notes" : "HomeDomain";
            string relativePath = new Dictionary<string, string>
            {
                { "calls", Calls }, { "calendar", Calendar }, { "bookmarks", "Library/Safari/Bookmarks.db" }, { "voicemail", "Library/Voicemail/voicemail.db" },
                { "notes", "NoteStore.sqlite" }, { "contacts", "Library/AddressBook/AddressBook.sqlitedb" }, { "messages", "Library/SMS/sms.db" },
            }[kind];
            var current = new BackupBuilder(folder, "current", false);
            // The current database holds only an unrelated table, so any insert the merge tries
            // must fail.
            current.Database(domain, relativePath, "CREATE TABLE unrelated (x INTEGER)").Build();
            string db = current.FilePath(domain, relativePath), manifest = Path.Combine(current.Path, "Manifest.mbdb");
            // Byte snapshots taken before the run; after the failed merge both files must be
            // exactly as they were.
            byte[] dbBefore = File.ReadAllBytes(db), manifestBefore = File.ReadAllBytes(manifest);
            // deletedOnly picks DDTDevice, which needs no source; otherwise CTDevice reads from a
            // source backup that has no database.
            RecoveryFormat format = deletedOnly ? RecoveryFormat.DDTDevice : RecoveryFormat.CTDevice;
            // Each kind gets one selected added item and, where its DAL has a deleted list, one
            // selected deleted item, so either format has something to insert. Voice mail is run
            // only with CTDevice.
            RecoveryBase recovery = kind switch
            {
                "calls" => new CallHistoryRecovery(new CallHistoryDataDAL(current.Path) { AddCallHistoryItems = new List<CallHistoryModel> { new CallHistoryModel { RowId = 1, IsSelected = true } },
                    CallHistoryDelItemList = new List<CallHistoryModel> { new CallHistoryModel { IsSelected = true } } }, format),
                "calendar" => new CalendarRecovery(new CalendarDataDAL(current.Path) { AddCalendarItemList = new List<CalendarModel> { new CalendarModel { RowID = 1, IsSelected = true } },
                    CalendarDelItemList = new List<CalendarModel> { new CalendarModel { Summary = "Lost", IsSelected = true } } }, format),
                "bookmarks" => new BookmarkRecovery(new BookmarkDataDAL(current.Path) { AddBookmarkItemList = new List<BookmarkModel> { new BookmarkModel { RowId = 1, IsSelected = true } },
                    BookmarkDelItemList = new List<BookmarkModel> { new BookmarkModel { Title = "Lost", IsSelected = true } } }, format),
                "voicemail" => new VoiceMailRecovery(new VoiceMailDataDAL(current.Path) { AddVoiceMailItems = new List<VoiceMailModel> { new VoiceMailModel { RowId = 1, IsSelected = true } } }, format),
                "notes" => new NoteRecovery(new NoteDataDAL(current.Path) { AddNoteItemList = new List<NoteModel> { new NoteModel { RowId = 1, IsSelected = true, IsReadContent = true } },
                    NoteDelItemList = new List<NoteModel> { new NoteModel { Title = "Lost", Content = "lost", IsSelected = true } } }, format),
                "contacts" => new ContactRecovery(new ContactDataDAL(current.Path) { ContactItemList = new List<ContactModel> { new ContactModel { RowId = 1, IsSelected = true } },
                    ContactDelItemList = new List<ContactModel> { new ContactModel { FirstName = "Lost", IsSelected = true } } }, format),
                _ => new SMSRecovery(new SMSDataDAL(current.Path) { SMSItemList = new List<SMSChatModel> { new SMSChatModel { IsSelected = true, ChatIdentifier = "+1777", MsgModelList = new List<MessageModel>
                    { new MessageModel { RowId = 1, IsSelected = true, IsDeleteData = deletedOnly, MsgText = "lost" } } } } }, format),
            };
            recovery.CurrentBackupPath = current.Path;
            if (!deletedOnly)
            {
                recovery.SourceBackupPath = new BackupBuilder(folder, "source", false).Build();
            }

            Assert.False(recovery.StartRecoveryData());

            Assert.Equal(dbBefore, File.ReadAllBytes(db));
            Assert.Equal(manifestBefore, File.ReadAllBytes(manifest));
        }

        [Fact]
        public void CallHistory_AManifestThatCannotBeWritten_IsKeptAndTheMergeFails()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(9, 9);
            string source = new BackupBuilder(folder, "source", false).Database("HomeDomain", Calls, CallTable, "INSERT INTO ZCALLRECORD VALUES (1, '555-1', 'Ann', 600000000, 65, 'u1')").Build();
            // The 64 KB tmpfs is mounted where the current backup will be built, so its database
            // and manifest sit on the small disk.
            string small = Path.Combine(folder.Root, "current");
            Directory.CreateDirectory(small);
            Assert.Equal(0, FileRecoveryTests.Mount("-t tmpfs -o size=64k tmpfs " + small));
            try
            {
                var current = new BackupBuilder(folder, "current", false);
                current.Database("HomeDomain", Calls, CallTable).Build();
                var dal = new CallHistoryDataDAL(current.Path) { AddCallHistoryItems = new List<CallHistoryModel> { new CallHistoryModel { RowId = 1, IsSelected = true } } };
                string manifest = Path.Combine(small, "Manifest.mbdb");
                byte[] manifestBefore = File.ReadAllBytes(manifest);
                // With a one-byte buffer every write reaches the disk, so the loop ends in
                // IOException once the mount is full.
                using (var filler = new FileStream(Path.Combine(small, "filler"), FileMode.Create, FileAccess.Write, FileShare.None, 1))
                {
                    Assert.Throws<IOException>((System.Action)(() => { while (true) { filler.Write(new byte[4096]); } }));
                }

                // The merge now has no room to write the manifest; it must return false and leave
                // the old manifest byte for byte.
                Assert.False(new CallHistoryRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current.Path }.StartRecoveryData());

                Assert.Equal(manifestBefore, File.ReadAllBytes(manifest));
            }
            finally
            {
                FileRecoveryTests.Mount(small, "umount");
            }
        }

        [Fact]
        public void Calendar_CTDeviceOnManifestDbBackups_CopiesTheEventWithItsLocationAndUpdatesTheManifests()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(12, 12);
            // Source event 4 uses location 3, which names item 4 as its owner, and the current
            // backup has event 1 with location 1. After the copy the Dentist event has a new
            // ROWID, and its copied location must point back to it or the join below drops the
            // row.
            string source = new BackupBuilder(folder, "source", true).Database("HomeDomain", Calendar, CalendarTable, LocationTable, "INSERT INTO Location VALUES (3, 'Main St', 4)",
                "INSERT INTO CalendarItem VALUES (4, 'Dentist', 'check-up', 3, NULL, 0, 600000000, 600003600, 2, 'c4')").Build();
            var current = new BackupBuilder(folder, "current", true);
            current.Database("HomeDomain", Calendar, CalendarTable, LocationTable, "INSERT INTO Location VALUES (1, 'Office', 1)",
                "INSERT INTO CalendarItem VALUES (1, 'Standup', NULL, 1, NULL, 0, 0, 0, 2, 'c1')").Build();
            var dal = new CalendarDataDAL(current.Path) { AddCalendarItemList = new List<CalendarModel> { new CalendarModel { RowID = 4, IsSelected = true } } };

            Assert.True(new CalendarRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current.Path }.StartRecoveryData());

            string db = current.FilePath("HomeDomain", Calendar);
            Assert.Equal(new[] { "Standup Office", "Dentist Main St" }, BackupBuilder.Rows(db, "SELECT c.summary, l.title FROM CalendarItem c JOIN Location l ON l.ROWID = c.location_id AND l.item_owner_id = c.ROWID ORDER BY c.ROWID").Select(r => string.Join(" ", r)));
            AssertEntryOf(dal.CreateManifestMBDBObject(current.Path, "HomeDomain"), Calendar, db);
            // The source entry is checked against the source's own database file, found through
            // the DAL's key name.
            AssertEntryOf(dal.CreateManifestMBDBObject(source, "HomeDomain"), Calendar, AbstractData.BackupFilePath(source, dal.dbKeyName, true));
        }

        [Fact]
        public void Reminder_DDTDevice_InsertsTheSelectedDeletedReminders()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(12, 12);
            var current = new BackupBuilder(folder, "current", true);
            current.Database("HomeDomain", Calendar, CalendarTable, LocationTable).Build();
            // Only the first deleted reminder is selected. It should become one CalendarItem row
            // with entity_type 3 and its start date, plus a Location row titled Bank tied back to
            // it.
            var dal = new ReminderDataDAL(current.Path)
            {
                ReminderDelItemList = new List<CalendarModel>
                {
                    new CalendarModel { Summary = "Pay rent", Location = "Bank", IsReminder = true, IsSelected = true, StartDate = 600000000 },
                    new CalendarModel { Summary = "Skip", IsReminder = true },
                },
            };
            var recovery = new ReminderRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current.Path };

            Assert.True(recovery.StartRecoveryData());

            object[] row = BackupBuilder.Rows(current.FilePath("HomeDomain", Calendar), "SELECT summary, entity_type, start_date, l.title FROM CalendarItem c JOIN Location l ON l.ROWID = c.location_id AND l.item_owner_id = c.ROWID").Single();
            Assert.Equal(new object[] { "Pay rent", 3L, 600000000.0, "Bank" }, row);
            Assert.Equal(1, recovery.SuccessCount);
        }

        [Fact]
        public void Bookmark_CTDeviceMergesAndDDTDeviceInsertsDeletedBookmarks()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(9, 9);
            const string bookmarks = "Library/Safari/Bookmarks.db";
            const string table = "CREATE TABLE bookmarks (id INTEGER PRIMARY KEY, title TEXT, url TEXT, external_uuid TEXT)";
            // CTDevice first copies News from the source, then a second recovery with DDTDevice
            // adds the deleted Old, so ordering by id gives News then Old.
            string source = new BackupBuilder(folder, "source", false).Database("HomeDomain", bookmarks, table,
                "INSERT INTO bookmarks VALUES (3, 'News', 'https://news.example/', 'b3')").Build();
            var current = new BackupBuilder(folder, "current", false);
            current.Database("HomeDomain", bookmarks, table).Build();
            var dal = new BookmarkDataDAL(current.Path) { AddBookmarkItemList = new List<BookmarkModel> { new BookmarkModel { RowId = 3, IsSelected = true } } };

            Assert.True(new BookmarkRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current.Path }.StartRecoveryData());
            var deleted = new BookmarkDataDAL(current.Path) { BookmarkDelItemList = new List<BookmarkModel> { new BookmarkModel { Title = "Old", Url = "https://old.example/", IsSelected = true } } };
            Assert.True(new BookmarkRecovery(deleted, RecoveryFormat.DDTDevice) { CurrentBackupPath = current.Path }.StartRecoveryData());

            Assert.Equal(new[] { "News", "Old" }, BackupBuilder.Rows(current.FilePath("HomeDomain", bookmarks), "SELECT title FROM bookmarks ORDER BY id").Select(r => (string)r[0]));
            // Inserts of deleted items are counted in DelSuccessCount on the DAL used for them.
            Assert.Equal(1, deleted.DelSuccessCount);
        }

        [Fact]
        public void VoiceMail_CTDevice_CopiesTheAudioUnderItsNewRowId()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(9, 9);
            const string voicemail = "Library/Voicemail/voicemail.db";
            const string table = "CREATE TABLE voicemail (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, remote_uid INTEGER, sender TEXT)";
            // Source row 3 has an audio file named after its ROWID, and the current backup's
            // highest ROWID is 7.
            string source = new BackupBuilder(folder, "source", false)
                .Database("HomeDomain", voicemail, table, "INSERT INTO voicemail VALUES (3, 103, '555-3')")
                .File("HomeDomain", "Library/Voicemail/3.amr", new byte[] { 35, 33, 65, 77, 82 }).Build();
            var current = new BackupBuilder(folder, "current", false);
            current.Database("HomeDomain", voicemail, table, "INSERT INTO voicemail VALUES (7, 107, '555-7')").Build();
            var dal = new VoiceMailDataDAL(current.Path) { AddVoiceMailItems = new List<VoiceMailModel> { new VoiceMailModel { RowId = 3, IsSelected = true } } };

            Assert.True(new VoiceMailRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current.Path }.StartRecoveryData());

            // The copied row, found by its remote_uid, must get ROWID 8.
            Assert.Equal(8L, BackupBuilder.Rows(current.FilePath("HomeDomain", voicemail), "SELECT ROWID FROM voicemail WHERE remote_uid = 103").Single()[0]);
            // The audio must follow the row to 8.amr, and the mbdb must gain an entry for it with
            // length 5.
            Assert.Equal(new byte[] { 35, 33, 65, 77, 82 }, File.ReadAllBytes(current.FilePath("HomeDomain", "Library/Voicemail/8.amr")));
            Assert.Contains(mbdb.ReadMBDB(current.Path), r => r.Path == "Library/Voicemail/8.amr" && r.FileLength == 5);
        }
    }
}
