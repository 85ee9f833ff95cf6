/*
 * Builds fake device backups with Apple Notes databases and checks how NoteRecovery merges notes
 * into the current backup. A source backup holds a note together with its attachment, media and
 * preview rows and a media file. A current backup already holds one note with primary key 1, so
 * merged rows must be renumbered. Each test first calls the static BackupBuilder.SetVersions,
 * which the builders depend on. It then runs StartRecoveryData in the CTDevice or DDTDevice format
 * and inspects the current backup's database, files and manifest.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.BackupTools;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class NoteMergeTests
    {
        private const string Domain = "AppDomainGroup-group.com.apple.notes";
        private const string Store = "NoteStore.sqlite";
        /// <summary>
        /// Only the columns the merge reads and writes are declared, for the shared object table
        /// and the note body table.
        /// </summary>
        private static readonly string[] Tables =
        {
            "CREATE TABLE ZICCLOUDSYNCINGOBJECT (Z_PK INTEGER PRIMARY KEY, ZIDENTIFIER TEXT, ZTITLE1 TEXT, ZSNIPPET TEXT, ZCREATIONDATE1 REAL, ZNOTE INTEGER, ZMEDIA INTEGER, ZATTACHMENT INTEGER, ZNOTEDATA INTEGER, ZFILENAME TEXT)",
            "CREATE TABLE ZICNOTEDATA (Z_PK INTEGER PRIMARY KEY, ZNOTE INTEGER, ZDATA BLOB)",
        };

        /// <summary>
        /// Source rows link as follows: note 1 (Trip) has body 1, attachment 2 points at note 1 and
        /// media 3, media 3 names photo.jpg, and preview 4 points at attachment 2.
        /// </summary>
        private static string Source(TestFolder folder, bool overTen)
        {
            return new BackupBuilder(folder, "source", overTen)
                .Database(Domain, Store, Tables.Concat(new[]
                {
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, ZIDENTIFIER, ZTITLE1, ZNOTEDATA) VALUES (1, 'n1', 'Trip', 1)",
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, ZIDENTIFIER, ZNOTE, ZMEDIA) VALUES (2, 'a1', 1, 3)",
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, ZIDENTIFIER, ZFILENAME) VALUES (3, 'm1', 'photo.jpg')",
                    "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, ZIDENTIFIER, ZATTACHMENT) VALUES (4, 'p1', 2)",
                    "INSERT INTO ZICNOTEDATA VALUES (1, 1, x'1f8b')",
                }).ToArray())
                .Index(Domain, "Media", 0x41ED).Index(Domain, "Media/m1", 0x41ED)
                .File(Domain, "Media/m1/photo.jpg", new byte[] { 0xFF, 0xD8, 1, 2 }).Build();
        }

        /// <summary>
        /// The current backup's row with key 1 is already taken, which forces the merged rows to
        /// receive new keys.
        /// </summary>
        private static BackupBuilder Current(TestFolder folder, bool overTen)
        {
            var current = new BackupBuilder(folder, "current", overTen);
            current.Database(Domain, Store, Tables.Concat(new[] { "INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, ZIDENTIFIER, ZTITLE1) VALUES (1, 'n0', 'Old')" }).ToArray()).Build();
            return current;
        }

        /// <summary>
        /// The note model's RowId and the attachment model's RowID, MediaId and PreviewId repeat
        /// the source keys 1, 2, 3 and 4, so the merge can find the rows to copy.
        /// </summary>
        private static NoteRecovery Merge(NoteDataDAL dal, string source, string current)
        {
            dal.AddNoteItemList = new List<NoteModel>
            {
                new NoteModel { RowId = 1, IsSelected = true, IsReadContent = true, AttachmentList = new List<NoteAttachment>
                {
                    new NoteAttachment { RowID = 2, MediaId = 3, PreviewId = 4 },
                } },
            };
            return new NoteRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
        }

        [Fact]
        public void CTDeviceBelowTen_CopiesTheNoteItsAttachmentRowsAndFile()
        {
            using var folder = new TestFolder();
            // Both version numbers are below ten, so the test covers the older backup layout.
            BackupBuilder.SetVersions(9, 9);
            string source = Source(folder, false);
            BackupBuilder current = Current(folder, false);
            var dal = new NoteDataDAL(current.Path);

            Assert.True(Merge(dal, source, current.Path).StartRecoveryData());

            string db = current.FilePath(Domain, Store);
            // Key 1 is taken, so rows are added as Trip = 2, a1 = 3, m1 = 4, p1 = 5. Trip's body
            // gets key 1 in the empty body table, and that body points back at note 2.
            Assert.Equal(new object[] { 1L, 2L }, BackupBuilder.Rows(db, "SELECT n.ZNOTEDATA, d.ZNOTE FROM ZICCLOUDSYNCINGOBJECT n JOIN ZICNOTEDATA d ON d.Z_PK = n.ZNOTEDATA WHERE n.ZTITLE1 = 'Trip'").Single());
            // The attachment row is rewired to the new keys: note 2 and media 4.
            Assert.Equal(new object[] { "a1", 2L, 4L }, BackupBuilder.Rows(db, "SELECT ZIDENTIFIER, ZNOTE, ZMEDIA FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'a1'").Single());
            // The preview now references the attachment's new key, 3.
            Assert.Equal(3L, BackupBuilder.Rows(db, "SELECT ZATTACHMENT FROM ZICCLOUDSYNCINGOBJECT WHERE ZIDENTIFIER = 'p1'").Single()[0]);
            // The merge records the media file's path and a PNG path for the preview, in that
            // order.
            Assert.Equal(new[] { "Media/m1/photo.jpg", "Previews/p1.png" }, dal.attachmentIdentifierList);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2 }, File.ReadAllBytes(current.FilePath(Domain, "Media/m1/photo.jpg")));
            // Below ten, the copied file must also appear in the backup's MBDB manifest with its
            // length of 4 bytes.
            Assert.Contains(mbdb.ReadMBDB(current.Path), r => r.Path == "Media/m1/photo.jpg" && r.FileLength == 4);
        }

        [Theory]
        [InlineData(12, "Media/m1/photo.jpg")]
        [InlineData(13, "Accounts/LocalAccount/Media/m1/photo.jpg")]
        public void CTDeviceFromTen_CopiesTheFileUnderItsKeyAndListsIt(int currentVersion, string path)
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(12, currentVersion);
            string source = Source(folder, true);
            BackupBuilder current = Current(folder, true);
            var dal = new NoteDataDAL(current.Path);

            Assert.True(Merge(dal, source, current.Path).StartRecoveryData());

            // From ten on, version 12 keeps the media path as it is, while version 13 places it
            // under Accounts/LocalAccount.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2 }, File.ReadAllBytes(current.FilePath(Domain, path)));
            List<string> listed = dal.CreateManifestMBDBObject(current.Path, Domain).Select(r => r.Path).ToList();
            Assert.Contains(path, listed);
            // The two account directory entries are expected in the manifest only when the current
            // version is 13 or higher.
            Assert.Equal(currentVersion >= 13, listed.Contains("Accounts") && listed.Contains("Accounts/LocalAccount"));
            // The Trip note is inserted exactly once.
            Assert.Single(BackupBuilder.Rows(current.FilePath(Domain, Store), "SELECT * FROM ZICCLOUDSYNCINGOBJECT WHERE ZTITLE1 = 'Trip'"));
        }

        [Fact]
        public void DDTDevice_InsertsTheDeletedNoteWithItsBody()
        {
            using var folder = new TestFolder();
            BackupBuilder.SetVersions(12, 12);
            BackupBuilder current = Current(folder, true);
            var dal = new NoteDataDAL(current.Path) { NoteDelItemList = new List<NoteModel> { new NoteModel { Title = "Lost", Content = "<div>found again</div>", IsSelected = true } } };

            // DDTDevice needs only the current backup path, because the note comes from the DAL's
            // list of deleted notes.
            Assert.True(new NoteRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current.Path }.StartRecoveryData());

            object[] row = BackupBuilder.Rows(current.FilePath(Domain, Store),
                "SELECT n.ZSNIPPET, d.ZDATA FROM ZICCLOUDSYNCINGOBJECT n JOIN ZICNOTEDATA d ON d.Z_PK = n.ZNOTEDATA AND d.ZNOTE = n.Z_PK WHERE n.ZTITLE1 = 'Lost'").Single();
            // The snippet is the note content with its HTML tags removed.
            Assert.Equal("found again", row[0]);
            using var body = new MemoryStream();
            // The stored body is gzip-compressed, and it is expanded here before being compared.
            new GZipStream(new MemoryStream((byte[])row[1]), CompressionMode.Decompress).CopyTo(body);
            byte[] text = Encoding.UTF8.GetBytes("found again");
            // The expanded body must be exactly the fixed eight-byte prefix followed by the UTF-8
            // text.
            Assert.Equal(new byte[] { 0x12, 17, 0x10, 0, 0x1A, 13, 0x12, 11 }.Concat(text), body.ToArray());
            Assert.Equal(1, dal.DelSuccessCount);
        }
    }
}
