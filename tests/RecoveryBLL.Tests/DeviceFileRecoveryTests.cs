/*
 * Tests the file-based recoveries, which copy each photo, photo video, thumbnail, ringtone, track,
 * playlist, book or app file into a folder named after its kind under the test folder's Export
 * directory. Phone sources are faked with iPhone or SFTPClient rooted at a local "phone"
 * directory, so a model path such as "/DCIM/..." resolves beneath it; backup sources are plain
 * local files. Each test checks the names written, their contents where a fallback applies, and
 * SuccessCount and FailureCount, which count items, not files. In these tests a missing item is
 * counted as a failure while the call still returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceConnector;
using ICSharpCode.SharpZipLib.Zip;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.App;
using RecoveryBLL.RecoveryData.Media;
using RecoveryBLL.RecoveryData.Photos;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Model.MediaModel;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class DeviceFileRecoveryTests
    {
        /// <summary>
        /// A creation time handed to some models; no assertion here reads it back.
        /// </summary>
        private static readonly DateTime Taken = new DateTime(2019, 7, 1, 8, 30, 0, DateTimeKind.Local);

        /// <summary>
        /// Sorted so that comparisons do not depend on directory enumeration order.
        /// </summary>
        private static string[] Names(TestFolder folder, string kind)
        {
            return folder.Exported(kind).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void Photos_FromThePhoneKeepTheirDateAndAMissingOneFails()
        {
            using var folder = new TestFolder();
            folder.File("phone/DCIM/100APPLE/IMG_0001.JPG", "one");
            var photos = new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_0001.JPG", BackupPath = "/DCIM/100APPLE/IMG_0001.JPG", CreateDateTime = Taken },
                new PhotoModel { Name = "IMG_0002.JPG", BackupPath = "/DCIM/100APPLE/IMG_0002.JPG", CreateDateTime = Taken },
            };
            var recovery = new PhotosRecovery(null);

            // Passing true reads BackupPath through the phone. IMG_0002 is missing and gives the
            // one failure.
            Assert.True(recovery.StartRecoveryPhotos(new iPhone(Path.Combine(folder.Root, "phone")), photos, true));

            Assert.Equal(new[] { "IMG_0001.JPG" }, Names(folder, "Photos"));
            Assert.Equal((1, 1), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void Photos_FromTheBackupFallBackToTheThumbnailAndConvertHeic()
        {
            using var folder = new TestFolder();
            // A sample HEIC file copied to the test output's Data folder.
            string heic = Path.Combine(AppContext.BaseDirectory, "Data", "small.heic");
            var photos = new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_0003.HEIC", BackupPath = heic, CreateDateTime = Taken },
                new PhotoModel { Name = "IMG_0004.PNG", BackupPath = Path.Combine(folder.Root, "gone"), BackupThumbnailPath = folder.File("thumbs/4", "thumb") },
                new PhotoModel { Name = "IMG_0005.PNG", BackupPath = Path.Combine(folder.Root, "gone") },
            };
            var recovery = new PhotosRecovery(null);

            // With no phone and false, BackupPath is read as a local file path.
            Assert.True(recovery.StartRecoveryPhotos(null, photos, false));

            // The HEIC is copied unchanged and a converted .jpg is written beside it. IMG_0004's
            // file is gone, so its thumbnail is saved under its name. IMG_0005 has neither and
            // writes nothing.
            Assert.Equal(new[] { "IMG_0003.HEIC", "IMG_0003.jpg", "IMG_0004.PNG" }, Names(folder, "Photos"));
            Assert.Equal("thumb", File.ReadAllText(Path.Combine(folder.Export, "Photos", "IMG_0004.PNG")));
            byte[] jpg = File.ReadAllBytes(Path.Combine(folder.Export, "Photos", "IMG_0003.jpg"));
            // FF D8 is the JPEG start-of-image marker, so the .jpg is a real conversion and not a
            // renamed copy.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg.Take(2));
            // The HEIC counts as one success even though it produced two files.
            Assert.Equal((2, 1), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void Photos_SftpThumbnailsAndVideos()
        {
            using var folder = new TestFolder();
            folder.File("phone/DCIM/IMG_0006.JPG", "sftp");
            // The SFTP client is rooted at the same local directory, so "/DCIM/IMG_0006.JPG"
            // resolves there.
            var sftp = new SFTPClient(Path.Combine(folder.Root, "phone"));
            var recovery = new PhotosRecovery(null);
            Assert.True(recovery.StartRecoverySftpPhotos(sftp, new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_0006.JPG", BackupPath = "/DCIM/IMG_0006.JPG", CreateDateTime = Taken },
                new PhotoModel { Name = "IMG_0007.JPG", BackupPath = "/DCIM/IMG_0007.JPG" },
            }, true));
            Assert.Equal("sftp", File.ReadAllText(Path.Combine(folder.Export, "Photos", "IMG_0006.JPG")));
            Assert.Equal((1, 1), (recovery.SuccessCount, recovery.FailureCount));

            var thumbnails = new PhotosRecovery(null);
            // IMG_0008 is written from its thumbnail. IMG_0006's thumbnail is missing, so it is
            // read through the phone from BackupPath instead.
            Assert.True(thumbnails.StartRecoveryThumbnail(new iPhone(Path.Combine(folder.Root, "phone")), new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_0008.JPG", BackupThumbnailPath = folder.File("thumbs/8", "t8") },
                new PhotoModel { Name = "IMG_0006.JPG", BackupThumbnailPath = Path.Combine(folder.Root, "gone"), BackupPath = "/DCIM/IMG_0006.JPG" },
            }));
            Assert.Equal(new[] { "IMG_0006.JPG", "IMG_0008.JPG" }, Names(folder, "Thumbnail"));

            var videos = new PhotosRecovery(null);
            Assert.True(videos.StartRecoveryPhotosVideo(new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_0009.MOV", BackupPath = folder.File("videos/9", "movie") },
                new PhotoModel { Name = "IMG_0010.MOV", BackupPath = Path.Combine(folder.Root, "gone"), BackupThumbnailPath = folder.File("thumbs/10", "t10") },
                new PhotoModel { Name = "IMG_0011.MOV", BackupPath = Path.Combine(folder.Root, "gone") },
                new PhotoModel { Name = "CLIP", BackupPath = Path.Combine(folder.Root, "gone"), BackupThumbnailPath = folder.File("thumbs/12", "t12") },
            }));
            // A missing video with a thumbnail saves the thumbnail with .JPG replacing the
            // extension (IMG_0010.MOV → IMG_0010.JPG), or added when there is no extension (CLIP →
            // CLIP.JPG). IMG_0011 has neither and is the one failure.
            Assert.Equal(new[] { "CLIP.JPG", "IMG_0009.MOV", "IMG_0010.JPG" }, Names(folder, "PhotoVideos"));
            Assert.Equal((3, 1), (videos.SuccessCount, videos.FailureCount));
        }

        [Fact]
        public void Media_RingtonesTracksPlaylistsAndBooks()
        {
            using var folder = new TestFolder();
            folder.File("phone/Media/tone.m4r", "tone");
            folder.File("phone/Media/song.mp3", "song");
            folder.File("phone/Books/novel.epub/OEBPS/ch1.xhtml", "chapter one");
            folder.File("phone/Books/guide.pdf", "pdf");
            var iphone = new iPhone(Path.Combine(folder.Root, "phone"));

            var ringtones = new MediaRecovery(null);
            // Gone.m4r does not exist on the phone, so it is the one failure.
            Assert.True(ringtones.StartRecoveryRingtone(iphone, new List<RingtoneModel>
            {
                new RingtoneModel { Name = "Bell.m4r", FilePath = "/Media/tone.m4r" },
                new RingtoneModel { Name = "Gone.m4r", FilePath = "/Media/gone.m4r" },
            }, RecoveryDataEnum.Ringtone));
            Assert.Equal(new[] { "Bell.m4r" }, Names(folder, "Ringtone"));
            Assert.Equal((1, 1), (ringtones.SuccessCount, ringtones.FailureCount));

            var music = new MediaRecovery(null);
            Assert.True(music.StartRecoveryMedia(iphone, new List<TrackFromSqlite> { new TrackFromSqlite { Title = "Song", FilePath = "/Media/song.mp3" } }, RecoveryDataEnum.Music));
            // The music file is named from Title plus the extension of FilePath.
            Assert.Equal("song", File.ReadAllText(Path.Combine(folder.Export, "Music", "Song.mp3")));

            var playlists = new MediaRecovery(null);
            Assert.True(playlists.StartRecoveryPlaylist(iphone, new List<PlaylistFromSqlite>
            {
                new PlaylistFromSqlite { Name = "Road trip", TrackList = new List<TrackFromSqlite>
                    { new TrackFromSqlite { Title = "Song", FilePath = "/Media/song.mp3" }, new TrackFromSqlite { Title = "Encore", FilePath = "/Media/song.mp3" } } },
            }, RecoveryDataEnum.Playlist));
            // Each playlist gets its own subfolder. Two tracks read from the same file both count
            // as successes.
            Assert.Equal("song", File.ReadAllText(Path.Combine(folder.Export, "Playlist", "Road trip", "Song.mp3")));
            Assert.Equal((2, 0), (playlists.SuccessCount, playlists.FailureCount));

            var books = new MediaRecovery(null);
            // The epub on the phone is a directory, so it is zipped into a single .epub file with
            // entry paths relative to that directory. The pdf is copied as it is. Output names are
            // BooksName plus the source extension.
            Assert.True(books.StartRecoveryiBook(iphone, new List<BookDataModal>
            {
                new BookDataModal { BooksName = "Novel", BooksPath = "/Books/novel.epub" },
                new BookDataModal { BooksName = "Guide", BooksPath = "/Books/guide.pdf" },
            }, RecoveryDataEnum.iBook));
            Assert.Equal(new[] { "Guide.pdf", "Novel.epub" }, Names(folder, "iBook"));
            using (var zip = new ZipFile(Path.Combine(folder.Export, "iBook", "Novel.epub")))
            {
                Assert.NotNull(zip.GetEntry("OEBPS/ch1.xhtml"));
            }
            Assert.Equal(2, books.SuccessCount);
        }

        /// <summary>
        /// AppPhotos gives the local file a .jpg extension; the other kinds keep its name.
        /// </summary>
        [Theory]
        [InlineData(RecoveryDataEnum.AppDocument, "notes.txt")]
        [InlineData(RecoveryDataEnum.AppPhotos, "notes.jpg")]
        [InlineData(RecoveryDataEnum.AppAudio, "notes.txt")]
        [InlineData(RecoveryDataEnum.AppVideo, "notes.txt")]
        public void App_CopiesFilesIntoAFolderPerAppReadingMissingOnesFromThePhone(RecoveryDataEnum kind, string localName)
        {
            using var folder = new TestFolder();
            // Only remote.bin exists on the phone; lost.bin exists nowhere.
            folder.File("phone/var/mobile/Containers/Data/a/Documents/remote.bin", "remote");
            // notes.txt exists on the PC and is copied directly. The two phone paths are read
            // through the iphone field.
            var apps = new List<AppModel>
            {
                new AppModel { AppName = "Notes App", FilesList = new List<AppFileModel>
                {
                    new AppFileModel { FileName = "notes.txt", FilePath = folder.File("pc/notes.txt", "local") },
                    new AppFileModel { FileName = "remote.bin", FilePath = "/var/mobile/Containers/Data/a/Documents/remote.bin" },
                    new AppFileModel { FileName = "lost.bin", FilePath = "/var/mobile/Containers/Data/a/Documents/lost.bin" },
                } },
            };
            var recovery = new AppRecovery(null) { iphone = new iPhone(Path.Combine(folder.Root, "phone")) };

            Assert.True(recovery.StartRecoveryAppData(apps, kind));

            string appFolder = Path.Combine(folder.Export, kind.ToString(), "Notes App");
            Assert.Equal("local", File.ReadAllText(Path.Combine(appFolder, localName)));
            // Only the local file and remote.bin are written; lost.bin is the one failure.
            Assert.Equal(2, Directory.GetFiles(appFolder).Length);
            Assert.Equal((2, 1), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void EmptyListsOrNoPhone_ReturnFalse()
        {
            using var folder = new TestFolder();
            var one = new List<RingtoneModel> { new RingtoneModel { Name = "a", FilePath = "/a" } };

            // Empty or null lists return false. So does a null phone with a non-empty ringtone
            // list, and a phone with an empty track list.
            Assert.False(new PhotosRecovery(null).StartRecoveryPhotos(null, new List<PhotoModel>(), false));
            Assert.False(new PhotosRecovery(null).StartRecoverySftpPhotos(null, null, false));
            Assert.False(new PhotosRecovery(null).StartRecoveryThumbnail(null, new List<PhotoModel>()));
            Assert.False(new PhotosRecovery(null).StartRecoveryPhotosVideo(null));
            Assert.False(new MediaRecovery(null).StartRecoveryRingtone(null, one, RecoveryDataEnum.Ringtone));
            Assert.False(new MediaRecovery(null).StartRecoveryMedia(new iPhone(folder.Root), new List<TrackFromSqlite>(), RecoveryDataEnum.Music));
            Assert.False(new MediaRecovery(null).StartRecoveryPlaylist(null, new List<PlaylistFromSqlite>(), RecoveryDataEnum.Playlist));
            Assert.False(new MediaRecovery(null).StartRecoveryiBook(null, new List<BookDataModal>(), RecoveryDataEnum.iBook));
            Assert.False(new AppRecovery(null).StartRecoveryAppData(new List<AppModel>(), RecoveryDataEnum.AppDocument));
            // None of these calls creates a file or a kind folder.
            Assert.Empty(Directory.GetFileSystemEntries(folder.Export));
        }
    }
}
