/*
 * Runs NoteRecovery end to end against a TestFolder, which makes its Export folder the export root
 * held by RecoveryCaches. Each test builds a NoteDataDAL from NoteModel items, calls
 * StartRecoveryData and checks the files written under Export/Note. The tests cover HTML pages
 * with copied attachments, CSV and TEXT rows, an empty selection, duplicate titles, and the
 * progress, suspend and skip controls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class NoteRecoveryTests
    {
        /// <summary>
        /// The fixed ModifyDateText is the date that appears in the expected CSV and TEXT rows.
        /// </summary>
        private static NoteModel Note(string title, bool selected = true, string content = "body text")
        {
            return new NoteModel { Title = title, Content = content, IsSelected = selected, ModifyDateText = "2020-01-02" };
        }

        /// <summary>
        /// The deleted list starts empty so a test can add to it.
        /// </summary>
        private static NoteDataDAL Dal(params NoteModel[] notes)
        {
            return new NoteDataDAL { NoteItemList = notes.ToList(), NoteDelItemList = new List<NoteModel>() };
        }

        [Fact]
        public void Html_WritesSelectedNotesAndLinksTheirCopiedAttachments()
        {
            using var folder = new TestFolder();
            var withPicture = Note("Trip");
            withPicture.AttachmentList = new List<NoteAttachment>
            {
                new NoteAttachment { FileName = "photo.png", BackUpFilePath = folder.File("backup/ab/abcdef") },
            };
            var placed = Note("Map", content: "before\uFFFCafter");
            placed.AttachmentList = new List<NoteAttachment> { new NoteAttachment { FileName = "map.png", BackUpFilePath = folder.File("backup/cd/cdef") } };
            // The unselected note gets no page, but the deleted note does: it is selected by
            // default and appears as "Deleted one.html".
            var dal = Dal(withPicture, Note("Unselected", false), placed);
            dal.NoteDelItemList.Add(Note("Deleted one"));

            var recovery = new NoteRecovery(dal, RecoveryFormat.HTML);
            Assert.True(recovery.StartRecoveryData());

            var pages = folder.Exported("Note", "*.html").Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "Deleted one.html", "Map.html", "Trip.html" }, pages);
            // Attachments are copied into Note/NoteAttach under their FileName; "data" is the
            // default text TestFolder.File wrote to the backup path.
            string attachment = Path.Combine(folder.Export, "Note", "NoteAttach", "photo.png");
            Assert.Equal("data", File.ReadAllText(attachment));
            string trip = File.ReadAllText(Path.Combine(folder.Export, "Note", "Trip.html"));
            Assert.Contains("<img src=\"" + attachment + "\"", trip);
            Assert.Contains("<div>body text</div>", trip);
            string map = File.ReadAllText(Path.Combine(folder.Export, "Note", "Map.html"));
            Assert.True(map.IndexOf("before") < map.IndexOf("map.png") && map.IndexOf("map.png") < map.IndexOf("after"));
            // Three pages were written (Trip, Map and the deleted note), so the success count is
            // 3.
            Assert.Equal(3, recovery.SuccessCount);
            Assert.Equal(0, recovery.FailureCount);
        }

        /// <summary>
        /// Both rows show the tags stripped from the content. CSV writes the comma inside the
        /// content as "&amp;iac;", while TEXT keeps the comma and separates fields with tabs.
        /// </summary>
        [Theory]
        [InlineData(RecoveryFormat.CSV, "Shopping.csv", "Shopping,2020-01-02,milk&iac; eggs")]
        [InlineData(RecoveryFormat.TEXT, "Shopping.txt", "Shopping\t2020-01-02\tmilk, eggs")]
        public void CsvAndText_WriteOneFilePerNoteWithItsPlainText(RecoveryFormat format, string fileName, string row)
        {
            using var folder = new TestFolder();
            var recovery = new NoteRecovery(Dal(Note("Shopping", content: "<div>milk, <b>eggs</b></div>")), format);

            Assert.True(recovery.StartRecoveryData());

            Assert.Contains(row, File.ReadAllLines(Path.Combine(folder.Export, "Note", fileName)));
        }

        [Fact]
        public void EmptySelection_ReturnsFalseAndWritesNothing()
        {
            using var folder = new TestFolder();
            var recovery = new NoteRecovery(Dal(Note("Unselected", false)), RecoveryFormat.HTML);

            // With no selected notes the run returns false and creates no folder or file.
            Assert.False(recovery.StartRecoveryData());
            Assert.Empty(Directory.GetFiles(folder.Export, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void SameTitles_GetNumberedFiles()
        {
            using var folder = new TestFolder();
            var recovery = new NoteRecovery(Dal(Note("Same"), Note("Same")), RecoveryFormat.TEXT);

            Assert.True(recovery.StartRecoveryData());

            // The second note with the same title gets " (1)" added before its extension.
            Assert.Equal(new[] { "Same (1).txt", "Same.txt" }, folder.Exported("Note").Select(Path.GetFileName).OrderBy(n => n).ToArray());
        }

        [Fact]
        public async Task Controls_ReportProgressSuspendAndSkip()
        {
            using var folder = new TestFolder();
            var recovery = new NoteRecovery(Dal(Note("a"), Note("b"), Note("c"), Note("d")), RecoveryFormat.TEXT);
            var progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            // Suspending before the start holds the run, so after 300 ms it has not finished and
            // nothing is written. Clearing IsSuspend and calling ResetThread lets it go on, and
            // WhenAny with a 10 s delay makes a hang fail the test. With four notes each step adds
            // 100/4 = 25.
            recovery.IsSuspend = true;
            Task<bool> run = Task.Run(() => recovery.StartRecoveryData());
            Thread.Sleep(300);
            Assert.False(run.IsCompleted);
            Assert.Empty(folder.Exported("Note"));
            recovery.IsSuspend = false;
            recovery.ResetThread();
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(10000)));
            Assert.Equal(new[] { 25.0, 50, 75, 100 }, progress);

            var skipped = new NoteRecovery(Dal(Note("e"), Note("f"), Note("g")), RecoveryFormat.TEXT);
            // The first progress event sets IsSkip, so only "e.txt" is written. The filter on the
            // first letter ignores a to d.txt, which the earlier run left in the same folder.
            skipped.RecoveryProgressEvent += p => skipped.IsSkip = true;
            skipped.StartRecoveryData();
            Assert.Equal(new[] { "e.txt" }, folder.Exported("Note").Select(Path.GetFileName).Where(n => "efg".Contains(n[0])).ToArray());
        }
    }
}
