/*
 * Copies recovered ringtones, music tracks, playlist tracks and books from a connected device into
 * the export folder that RecoveryCaches prepares for the given RecoveryDataEnum. Each Start method
 * rejects a null device or an empty list, resets CurrCount and sets TotalCount. It then loops: it
 * builds a save path from the cleaned item name, copies through TryCopyFileFromDevice (or zips a
 * folder book), counts successes and raises progress after each attempted item. A disk-full result
 * sets IsSkip, raises OnDiskSpaceException and ends the loop. FailureCount is set at the end as
 * TotalCount minus SuccessCount.
 */
using DeviceConnector;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.ManifestData;
using SqliteDAO.Model;
using SqliteDAO.Model.MediaModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Media
{
    /// <summary>
    /// Recovery Media
    /// </summary>
    public class MediaRecovery : RecoveryBase
    {
        /// <summary>
        /// Passes the data source to RecoveryBase; this class declares no fields of its own.
        /// </summary>
        public MediaRecovery(AbstractData abstractData) : base(abstractData) { }

        /// <summary>
        /// Saves each ringtone under its cleaned name, with the extension taken from the ringtone's
        /// name rather than its device path. Returns false before any copy when input is missing or
        /// CreateRecoverExportPath reports false. Otherwise it returns true, even after failed
        /// copies or a disk-full stop; outcomes are reported only through the base counters.
        /// </summary>
        public bool StartRecoveryRingtone(iPhone iphone,List<RingtoneModel> itemList, RecoveryDataEnum recoveryEnum)
        {
            LogMessager.WriteInfo("-------Start Recovery Ringtone--------");
            if (itemList == null || itemList.Count == 0 || iphone == null) { return false; }
            CurrCount = 0;
            // TotalCount counts only ringtones with a device path, which are the same items that
            // reach the copy below, so CurrCount can reach TotalCount.
            List<RingtoneModel> ringtoneList = itemList.FindAll(p => { return !string.IsNullOrEmpty(p.FilePath); });
            TotalCount = ringtoneList != null ? ringtoneList.Count() : 0;
            RecoveryCaches caches = RecoveryCaches.CreateInstence();///创建管理缓存类
            if (!caches.CreateRecoverExportPath(recoveryEnum)) { return false; }
            // The loop walks the full list; entries without a FilePath pass through without
            // touching any counter.
            foreach (RingtoneModel ringtone in itemList)
            {
                // CheckSuspendThread runs before each item, and a set IsSkip then ends the loop
                // before the next copy starts.
                CheckSuspendThread();
                if (IsSkip) { break; }
                string fileName = Tools.CorrectFileName(ringtone.Name);
                string fileNameWithoutEx = Tools.TryGetFileNameWithoutExtension(fileName);
                // When stripping the extension leaves nothing, the whole cleaned name is used so
                // the saved file does not get an empty base name.
                if (string.IsNullOrEmpty(fileNameWithoutEx))
                {
                    fileNameWithoutEx = fileName;
                }
                string extionsion = Tools.TryGetExtension(ringtone.Name);
                string savePath = caches.CommonSaveFilePath(fileNameWithoutEx, extionsion);
                string devicePath = ringtone.FilePath;
                if (!string.IsNullOrEmpty(devicePath))
                {
                    int result = TryCopyFileFromDevice(iphone, devicePath, savePath);
                    // Only the disk-full code stops the run. A result of 0 counts as a success,
                    // and any other code is a silent failure that still advances CurrCount.
                    if (result != (int)Errors.kErrorDiskFull)
                    {
                        if (result == 0)
                        {
                            SuccessCount++;
                        }
                    }
                    else
                    {
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    CurrCount++;
                    OnRecoveryCountProgress();
                }
            }
            // Items never reached because of a disk-full stop count as failures, since
            // FailureCount is derived from TotalCount rather than from attempts.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// Copies music tracks, naming each file after its Title with the extension from its
        /// FilePath. Unlike the ringtone loop, it logs the list size against the number of tracks
        /// that have a path, and it logs every result code that is neither success nor disk-full.
        /// </summary>
        public bool StartRecoveryMedia(iPhone iphone, List<TrackFromSqlite> itemList, RecoveryDataEnum recoveryEnum)
        {
            LogMessager.WriteInfo("-------Start Recovery--------");
            if (itemList == null || itemList.Count == 0 || iphone == null) { return false; }
            CurrCount = 0;
            TotalCount = itemList.FindAll(p => { return !string.IsNullOrEmpty(p.FilePath); }).Count();
            LogMessager.WriteInfo(string.Format("Recovery {0} total count:{1},actually count:{2}. ", recoveryEnum, itemList.Count, TotalCount));
            RecoveryCaches caches = RecoveryCaches.CreateInstence();///创建管理缓存类
            if (!caches.CreateRecoverExportPath(recoveryEnum)) { return false; }
            foreach (TrackFromSqlite track in itemList)
            {
                CheckSuspendThread();
                if (IsSkip) { break; }
                string fileName = Tools.CorrectFileName(track.Title);
                string fileNameWithoutEx = Tools.TryGetFileNameWithoutExtension(fileName);
                if (string.IsNullOrEmpty(fileNameWithoutEx))
                {
                    fileNameWithoutEx = fileName;
                }
                string extionsion = Tools.TryGetExtension(track.FilePath);
                string savePath = caches.CommonSaveFilePath(fileNameWithoutEx, extionsion);
                string devicePath = track.FilePath;
                if (!string.IsNullOrEmpty(devicePath))
                {
                    int result = TryCopyFileFromDevice(iphone, devicePath, savePath);
                    if (result == 0)
                    {
                        SuccessCount++;
                    }
                    else if(result == (int)Errors.kErrorDiskFull)
                    {
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    else
                    {
                        LogMessager.WriteInfo("Media recovery failed:" + result);
                    }
                    CurrCount++;
                    OnRecoveryCountProgress();
                }
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// Copies the tracks of each playlist into a folder named after that playlist. The counters
        /// are per track, so two playlists of three tracks each give a TotalCount of six.
        /// </summary>
        public bool StartRecoveryPlaylist(iPhone iphone, List<PlaylistFromSqlite> itemList, RecoveryDataEnum recoveryEnum)
        {
            LogMessager.WriteInfo("-------Start Recovery Playlist--------");
            if (itemList == null || itemList.Count == 0 || iphone == null) { return false; }
            CurrCount = 0;
            // TotalCount counts the tracks of all playlists, as CurrCount and SuccessCount do.
            TotalCount = itemList.Sum(p => p.TrackList.Count);
            RecoveryCaches caches = RecoveryCaches.CreateInstence();///创建管理缓存类
            if (!caches.CreateRecoverExportPath(recoveryEnum)) { return false; }
            foreach (PlaylistFromSqlite playlist in itemList)
            {
                CheckSuspendThread();
                // This check ends the run after a disk-full stop, because the break inside the
                // track loop only leaves that inner loop.
                if (IsSkip) { break; }

                List<TrackFromSqlite> trackFromSqliteList = playlist.TrackList;
                // A playlist with a null or empty TrackList gets no folder and adds no progress.
                if (trackFromSqliteList != null && trackFromSqliteList.Count > 0)
                {
                    // csPath serves as the playlist's folder: it is created if missing, and every
                    // track path below is built inside it with CreatFilePath.
                    string csPath = caches.CommonSaveFilePath(playlist.Name, "", false);
                    if (!Directory.Exists(csPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(csPath);
                        }
                        catch (Exception e)
                        {
                            // HResult 112 means a full disk, the same condition
                            // TryCopyFileFromDevice turns into -39. Any other folder error skips
                            // only this playlist.
                            if (Tools.HResultPublic(e) == (uint)Win32MSG.ERROR_DISK_FULL)
                            {
                                IsSkip = true;
                                OnDiskSpaceException();
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    // Each track repeats the single-track steps of StartRecoveryMedia but saves
                    // into csPath; failure codes other than disk-full are not logged here.
                    foreach (TrackFromSqlite track in trackFromSqliteList)
                    {
                        CheckSuspendThread();
                        if (IsSkip) { break; }
                        string fileName = Tools.CorrectFileName(track.Title);
                        string fileNameWithoutEx = Tools.TryGetFileNameWithoutExtension(fileName);
                        if (string.IsNullOrEmpty(fileNameWithoutEx))
                        {
                            fileNameWithoutEx = fileName;
                        }
                        string extionsion = Tools.TryGetExtension(track.FilePath);
                        string savePath = caches.CreatFilePath(csPath, fileNameWithoutEx, extionsion);
                        string devicePath = track.FilePath;
                        if (!string.IsNullOrEmpty(devicePath))
                        {
                            int result = TryCopyFileFromDevice(iphone, devicePath, savePath);
                            if (result != (int)Errors.kErrorDiskFull)
                            {
                                if (result == 0)
                                {
                                    SuccessCount++;
                                }
                            }
                            else
                            {
                                IsSkip = true;
                                OnDiskSpaceException();
                                break;
                            }
                            CurrCount++;
                            OnRecoveryCountProgress();
                        }
                    }
                }
            }
            // Tracks of a playlist skipped after a folder error count as failures, because
            // TotalCount already included them.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// A book whose BooksPath is a folder on the device is zipped into one local file by
        /// DeviceZipClass; any other book is copied directly. TotalCount counts the books with a
        /// non-empty BooksPath.
        /// </summary>
        public bool StartRecoveryiBook(iPhone iphone,List<BookDataModal> itemList,RecoveryDataEnum recoveryEnum)
        {
            LogMessager.WriteInfo("-------Start Recovery iBook--------");
            if (itemList == null || itemList.Count == 0 || iphone == null) { return false; }
            CurrCount = 0;
            TotalCount = itemList.FindAll(p => { return !string.IsNullOrEmpty(p.BooksPath); }).Count();
            RecoveryCaches caches = RecoveryCaches.CreateInstence();///创建管理缓存类
            if (!caches.CreateRecoverExportPath(recoveryEnum)) { return false; }
            foreach (BookDataModal bookData in itemList)
            {
                CheckSuspendThread();
                if (IsSkip) { break; }
                string fileName = Tools.CorrectFileName(bookData.BooksName);
                string fileNameWithoutEx = Tools.TryGetFileNameWithoutExtension(fileName);
                if (string.IsNullOrEmpty(fileNameWithoutEx))
                {
                    fileNameWithoutEx = fileName;
                }
                string extionsion = Tools.TryGetExtension(bookData.BooksPath);
                string savePath = "";

                if (iphone.IsDirectory(bookData.BooksPath))
                {
                    // A folder book is saved as the full cleaned name plus the path's extension; a
                    // book with the same name already there gets a numbered name.
                    savePath = caches.CommonSaveFilePath(fileName, extionsion);
                }
                else
                {
                    // A file book drops the extension of its cleaned name and takes the one from
                    // BooksPath instead.
                    savePath = caches.CommonSaveFilePath(fileNameWithoutEx, extionsion);
                }

                string devicePath = bookData.BooksPath;
                if (!string.IsNullOrEmpty(devicePath))
                {
                    if (iphone.IsDirectory(bookData.BooksPath))
                    {
                        // A folder book does not go through TryCopyFileFromDevice. It counts as a
                        // success whenever CompressDeviceFolderFiles returns without throwing.
                        DeviceZipClass deviceCompress = new DeviceZipClass(iphone);
                        try
                        {
                            deviceCompress.CompressDeviceFolderFiles(devicePath, savePath);
                            SuccessCount++;
                        }
                        catch (System.IO.IOException ioEx)
                        {
                            // Only a disk-full IOException stops the run. Other IO errors and
                            // other exceptions are logged, and the book counts as a failure while
                            // CurrCount still advances below.
                            if (Tools.HResultPublic(ioEx) == (uint)Win32MSG.ERROR_DISK_FULL)
                            {
                                IsSkip = true;
                                OnDiskSpaceException();
                                break;
                            }
                            else
                            {
                                LogMessager.WriteInfo("Recovery Writer IOException:" + ioEx.Message + "\r\nStackTrace:" + ioEx.StackTrace);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", devicePath, savePath));
                            LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                            LogMessager.WriteInfo("Message:" + ex.Message);
                        }
                    }
                    else
                    {
                        int result = TryCopyFileFromDevice(iphone, devicePath, savePath);
                        if (result != (int)Errors.kErrorDiskFull)
                        {
                            if (result == 0)
                            {
                                SuccessCount++;
                            }
                        }
                        else
                        {
                            IsSkip = true;
                            OnDiskSpaceException();
                            break;
                        }
                    }
                    // CurrCount advances for every book with a path, whichever branch handled it.
                    CurrCount++;
                    OnRecoveryCountProgress();
                }
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        /// <summary>
        /// Returns 0 on success. It returns -1 for a null device, -39 when the disk is full
        /// (HResult 112) and -10 for a source missing on the device or any other copy failure.
        /// </summary>
        private int TryCopyFileFromDevice(iPhone iphone, string sourcePath, string targetPath)
        {
            // result stays 0 unless a branch below records an error. A folder is copied whole, an
            // existing file is copied after the target is cleared, and any other source path
            // yields the copy-failed code.
            int result = 0;
            if (iphone == null) return (int)ErrorCode.ERROR_REQUEST_INVALID_DEVICE;
            // A failed folder copy gives -39 for a full disk and -10 otherwise.
            if (iphone.IsDirectory(sourcePath))
            {
                try
                {
                    // Folder copy errors are logged in full and mapped to a code by
                    // Tools.ErrorCodeOf.
                    iphone.CopyDirectoryFromDevice(sourcePath, targetPath);
                }
                catch (Exception e)
                {
                    LogMessager.WriteInfo(e.ToString());
                    result = Tools.ErrorCodeOf(e);
                }
            }
            else if (iphone.ItemExists(sourcePath))
            {
                try
                {
                    // An existing file at the target is deleted first. If deletion throws, only
                    // its message is logged and the copy is still attempted, so any exception from
                    // the copy then decides the result.
                    if (File.Exists(targetPath))
                    {
                        try
                        {
                            File.Delete(targetPath);
                            LogMessager.WriteInfo("File is exists:" + targetPath);
                        }
                        catch (Exception e)
                        {
                            LogMessager.WriteInfo(e.Message);
                        }
                    }
                    iphone.CopyFileFromDevice(sourcePath, targetPath);
                }
                catch (System.IO.IOException ioEx)
                {
                    // The IOException's HResult separates a full disk from other IO failures; both
                    // cases are logged with the stack trace.
                    if (Tools.HResultPublic(ioEx) == (uint)Win32MSG.ERROR_DISK_FULL)
                    {
                        result = (int)ErrorCode.ERROR_DISK_FULL;
                    }
                    else
                    {
                        result = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
                    }
                    LogMessager.WriteInfo("Recovery Writer IOException:" + ioEx.Message + "\r\nStackTrace:" + ioEx.StackTrace);
                }
                catch (Exception ex)
                {
                    result = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
                    LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    LogMessager.WriteInfo("Message:" + ex.Message);
                }
            }
            else
            {
                // A source that is neither a folder nor an existing item on the device is not
                // attempted.
                result = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
            }
            return result;
        }

        /// <summary>
        /// Returns false without doing any work; the copying in this class happens in the typed
        /// Start methods above.
        /// </summary>
        public override bool StartRecoveryData()
        {
            return false;
        }

        /// <summary>
        /// Performs no cleanup.
        /// </summary>
        public override void CleanCachesData()
        {
        }
    }
}
