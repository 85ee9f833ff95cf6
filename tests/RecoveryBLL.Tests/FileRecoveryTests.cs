/*
 * Covers recoveries that copy or save files rather than rows. Voice mail and voice memo audio are
 * copied into the export folder. A 64 KB tmpfs mount makes the disk run out partway through a run.
 * The full-disk test shows that IODiskExceptionEvent fires once and the run stops, both for a file
 * copy and for a note save.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.VoiceMemo;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class FileRecoveryTests
    {
        [Fact]
        public void VoiceMail_CopiesSelectedAudioAndCountsAMissingSourceAsFailure()
        {
            using var folder = new TestFolder();
            // There is one real file, one path that does not exist and one unselected file. So
            // exactly one copy is made, the missing source counts as one failure, and the run
            // still returns true.
            var dal = new VoiceMailDataDAL
            {
                VoiceMailList = new List<VoiceMailModel>
                {
                    new VoiceMailModel { IsSelected = true, FileName = "Mum.amr", FilePath = folder.File("backup/1.amr", "mum") },
                    new VoiceMailModel { IsSelected = true, FileName = "Gone.amr", FilePath = Path.Combine(folder.Root, "missing.amr") },
                    new VoiceMailModel { IsSelected = false, FileName = "Other.amr", FilePath = folder.File("backup/3.amr") },
                },
            };
            var recovery = new VoiceMailRecovery(dal, RecoveryFormat.File);

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal("mum", File.ReadAllText(Assert.Single(folder.Exported("VoiceMail"))));
            Assert.Equal(1, recovery.SuccessCount);
            Assert.Equal(1, recovery.FailureCount);
        }

        [Fact]
        public void VoiceMemo_CopiesTheMemosWithTheirStoredType()
        {
            using var folder = new TestFolder();
            var memos = new List<VoiceMemoModel>
            {
                new VoiceMemoModel { Name = "Lecture: part 1", Path = "Recordings/20200101.m4a", RealPath = folder.File("memos/a.m4a", "one") },
            };
            // The memos go straight to StartRecoveryPhotos, so no DAL is passed to the
            // constructor.
            var recovery = new VoiceMemoRecovery(null);

            Assert.True(recovery.StartRecoveryPhotos(memos));

            // The exported name is Name with its colon turned into an underscore, plus the
            // extension of Path; the bytes come from the RealPath file.
            Assert.Equal("one", File.ReadAllText(Path.Combine(folder.Export, "VoiceMemo", "Lecture_ part 1.m4a")));
            Assert.Equal(1, recovery.SuccessCount);
        }

        [Fact]
        public void FullDisk_StopsTheRunWithOnDiskSpaceException()
        {
            using var folder = new TestFolder();
            string small = Path.Combine(folder.Root, "small");
            Directory.CreateDirectory(small);
            // The mount must exit with 0, so this test only runs where the process is allowed to
            // mount a tmpfs.
            Assert.Equal(0, Mount("-t tmpfs -o size=64k tmpfs " + small));
            try
            {
                // Pointing the shared export root at the 64 KB mount sends every export below onto
                // it, where a 200000-byte file cannot fit.
                RecoveryBLL.Utility.RecoveryCaches.CreateInstence().ExportRootPath = small;
                string big = folder.File("big.m4a", new string('x', 200000));
                var memos = new VoiceMemoRecovery(null);
                int copyFull = 0;
                memos.IODiskExceptionEvent += () => copyFull++;
                // Both memos use the same oversized file. The event fires once, IsSkip is set and
                // nothing succeeds, which shows the run stops after the first full-disk error
                // instead of trying the second memo.
                memos.StartRecoveryPhotos(new List<VoiceMemoModel>
                {
                    new VoiceMemoModel { Name = "a", Path = "a.m4a", RealPath = big },
                    new VoiceMemoModel { Name = "b", Path = "b.m4a", RealPath = big },
                });
                Assert.Equal(1, copyFull);
                Assert.True(memos.IsSkip);
                Assert.Equal(0, memos.SuccessCount);

                var notes = new NoteDataDAL { NoteItemList = new List<NoteModel>
                {
                    new NoteModel { Title = "long", Content = new string('y', 200000), IsSelected = true },
                    new NoteModel { Title = "next", Content = "z", IsSelected = true },
                } };
                var recovery = new NoteRecovery(notes, RecoveryFormat.TEXT);
                int saveFull = 0;
                recovery.IODiskExceptionEvent += () => saveFull++;
                // Exactly one file is left in the mount after the memo run; deleting it frees the
                // space so the note run starts on an empty disk.
                File.Delete(Directory.GetFiles(small, "*", SearchOption.AllDirectories).Single());
                recovery.StartRecoveryData();
                Assert.Equal(1, saveFull);
                // Once the first note overflows the disk, the tiny second note must not be written
                // either, so the note run also stops.
                Assert.False(File.Exists(Path.Combine(small, "Note", "next.txt")));
            }
            finally
            {
                // Unmounting in finally keeps the tmpfs from outliving the test even when an
                // assertion fails.
                Mount(small, "umount");
            }
        }

        /// <summary>
        /// Starts command with arguments, waits for it to end and returns its exit code; the
        /// default mounts, and passing umount as command reuses it to unmount.
        /// </summary>
        internal static int Mount(string arguments, string command = "mount")
        {
            using var process = Process.Start(command, arguments);
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
