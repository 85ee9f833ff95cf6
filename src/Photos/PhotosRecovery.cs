/*
 * Copies recovered photos, thumbnails and photo videos into export folders and reports progress
 * through state inherited from RecoveryBase. StartRecoveryData only logs and returns false, so
 * callers use StartRecoveryPhotos, StartRecoverySftpPhotos, StartRecoveryThumbnail or
 * StartRecoveryPhotosVideo. Each of these four returns false on a null or empty list or when the
 * export folder cannot be created. Otherwise each one resets CurrCount, sets TotalCount, and for
 * each photo waits in CheckSuspendThread and stops if IsSkip is set. On a disk-full result it sets
 * IsSkip, raises OnDiskSpaceException and stops. It ends by setting FailureCount to TotalCount
 * minus SuccessCount. Copies from the device go through the two private TryCopyFileFromDevice
 * helpers, and local files go through ToolsBag copy helpers.
 */
using DeviceConnector;
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RecoveryBLL.RecoveryData.Photos
{
    public class PhotosRecovery : RecoveryBase
    {
        public PhotosRecovery(AbstractData abstractData)
            : base(abstractData)
        {
        }
        /// <summary>
        /// Always returns false. Photo recovery needs a list and a source, which the methods below
        /// take as arguments.
        /// </summary>
        public override bool StartRecoveryData()
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Start Recovery Photos--------");
            return false;
        }

        /// <summary>
        /// Copies from the device when a photo has a BackupPath, is of type File and a device is
        /// given. Otherwise it copies a local file, falling back to the thumbnail. With
        /// isKeepCreateDate the copy gets the photo's CreateDateTime as its creation time.
        /// </summary>
        public bool StartRecoveryPhotos(iPhone iphone, List<PhotoModel> photosList,bool isKeepCreateDate)
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Start Recovery Photos--------");

            //先处理图片
            if (photosList == null || photosList.Count == 0)
            {
                return false;
            }
            ToolsBag.SysLog.LogMessager.WriteInfo("Recovery Photos Count: " + photosList.Count.ToString());

            this.CurrCount = 0.0;
            // Every photo is counted, since one without a BackupPath can still be copied from its
            // thumbnail.
            this.TotalCount = photosList.Count;
            ToolsBag.SysLog.LogMessager.WriteDebug("Photos:" + this.TotalCount.ToString());
            RecoveryBLL.Utility.RecoveryCaches recoveryCaches = RecoveryBLL.Utility.RecoveryCaches.CreateInstence();

            // The Photos export folder must exist before any save path is built, so a failure here
            // ends the run with nothing copied.
            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.Photos))
            {
                return false;
            }

            // Counts photos for which neither the backup nor the thumbnail file exists locally. It
            // is only logged, and those photos end up in FailureCount.
            int _countNotExits = 0;
            foreach (PhotoModel photo in photosList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }
                // The name is corrected, then its extension is stripped. If stripping leaves
                // nothing, the whole corrected name is used. The extension is read from the raw
                // name, not the corrected one.
                string oldFileName = ToolsBag.Tool.Tools.CorrectFileName(photo.Name);
                string fileName = ToolsBag.Tool.Tools.TryGetFileNameWithoutExtension(oldFileName);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = oldFileName;
                }
                string extension = ToolsBag.Tool.Tools.TryGetExtension(photo.Name);
                string savePath = recoveryCaches.CommonSaveFilePath(fileName, extension, true);

                string photoPathSourcePath = photo.BackupPath;
                //图片类型
                if (!string.IsNullOrEmpty(photoPathSourcePath) && photo.Type == PhotoType.File && iphone != null)
                {
                    int copyFileRet = -1;
                    if (isKeepCreateDate)
                    {
                        copyFileRet = TryCopyFileFromDeviceHoldCreateTime(iphone, photoPathSourcePath, savePath,photo.CreateDateTime);
                    }
                    else
                    {
                        copyFileRet = TryCopyFileFromDevice(iphone, photoPathSourcePath, savePath);
                    }

                    //take ret msg
                    if (copyFileRet == 0)
                    {
                        this.SuccessCount++;
                    }
                    else if (copyFileRet == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                    {
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteDebug("--------------------------PhotoPathSourcePath:" + photoPathSourcePath);
                    // The thumbnail replaces the backup path when it is empty or is not a local
                    // file, so a photo of another type with a valid local backup is still copied
                    // in full.
                    if (string.IsNullOrEmpty(photoPathSourcePath))
                    {
                        photoPathSourcePath = photo.BackupThumbnailPath;
                    }

                    if (!System.IO.File.Exists(photoPathSourcePath))
                    {
                        photoPathSourcePath = photo.BackupThumbnailPath;
                    }
                    if (File.Exists(photoPathSourcePath))
                    {
                        int copyFile = -1;
                        if (isKeepCreateDate)
                        {
                            copyFile = ToolsBag.Tool.Tools.TryCopyFileHoldCreateTime(photoPathSourcePath, savePath, photo.CreateDateTime);
                            // HEIC conversion runs only after a successful local copy, and the
                            // extension check ignores case. Photos copied from the device are not
                            // passed to Heic2Jpg.
                            if (copyFile == 0 && extension.ToLower().Equals(".heic"))
                            {
                                ToolsBag.PhotoTool.HEIFHelper.Heic2Jpg(extension, savePath, fileName, photo.CreateDateTime, recoveryCaches.SaveRecoveryPath);
                            }
                        }
                        else
                        {
                            copyFile = ToolsBag.Tool.Tools.TryCopyFile(photoPathSourcePath, savePath);
                            if (copyFile == 0 && extension.ToLower().Equals(".heic"))
                            {
                                ToolsBag.PhotoTool.HEIFHelper.Heic2Jpg(extension, savePath, fileName, recoveryCaches.SaveRecoveryPath);
                            }
                        }
                        if (copyFile == 0)
                        {
                            this.SuccessCount++;
                        }
                        else if (copyFile == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                        {
                            this.IsSkip = true;
                            this.OnDiskSpaceException();
                            break;
                        }
                    }
                    else
                    {
                        ToolsBag.SysLog.LogMessager.WriteDebug("--------------------------Photo BackupPath:" + photo.BackupPath);
                        ToolsBag.SysLog.LogMessager.WriteDebug("--------------------------Photo ThumbnailPath:" + photo.BackupThumbnailPath);
                        _countNotExits++;
                    }
                }
        
                // Progress advances for every photo reached, whether it was copied, failed or
                // missing, but not for one whose copy hit a full disk, since the loop breaks
                // first.
                this.CurrCount += 1.0;
                this.OnRecoveryCountProgress();
            }
            ToolsBag.SysLog.LogMessager.WriteInfo("Recovery photo, file not exists count: "+_countNotExits.ToString());
            // Unvisited photos also count as failures. For example, with 10 photos, if the disk
            // fills after 4 successes, FailureCount is 6.
            this.FailureCount = System.Convert.ToInt32(this.TotalCount) - this.SuccessCount;
            return true;
        }

        public bool StartRecoverySftpPhotos(DeviceConnector.SFTPClient sftpClient, List<PhotoModel> photosList, bool isKeepCreateDate)
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Start Recovery Sftp Photos--------");

            //先处理图片
            if (photosList == null || photosList.Count == 0)
            {
                return false;
            }

            this.CurrCount = 0.0;
            // Only photos with a BackupPath count toward the total here. The others are skipped in
            // the loop without touching progress.
            this.TotalCount = photosList.FindAll(p => !string.IsNullOrEmpty(p.BackupPath)).Count();

            RecoveryBLL.Utility.RecoveryCaches recoveryCaches = RecoveryBLL.Utility.RecoveryCaches.CreateInstence();

            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.Photos))
            {
                return false;
            }

            foreach (PhotoModel photo in photosList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }
                string oldFileName = ToolsBag.Tool.Tools.CorrectFileName(photo.Name);
                string fileName = ToolsBag.Tool.Tools.TryGetFileNameWithoutExtension(oldFileName);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = oldFileName;
                }
                string extension = ToolsBag.Tool.Tools.TryGetExtension(photo.Name);
                string savePath = recoveryCaches.CommonSaveFilePath(fileName, extension, true);

                string photoPathSourcePath = photo.BackupPath;
                if (!string.IsNullOrEmpty(photoPathSourcePath))
                {
                    // A photo missing on the server, or a null client, still advances progress
                    // below and counts as a failure.
                    if (sftpClient != null && sftpClient.Exsit(photoPathSourcePath))
                    {
                        try
                        {
                            int retDownload = 0;
                            if (isKeepCreateDate)
                            {
                                retDownload = sftpClient.DownloadFileHoldCreateTime(photoPathSourcePath, savePath,photo.CreateDateTime);
                            }
                            else
                            {
                                retDownload = sftpClient.DownloadFile(photoPathSourcePath, savePath);
                            }

                            //take ret msg
                            if (retDownload == 0)
                            {
                                this.SuccessCount++;

                            }
                            else if (retDownload == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                            {
                                this.OnDiskSpaceException();
                                this.IsSkip = true;
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo("Download file from sftp Exception：" + e.Message);
                        }
                    }
                    
                    this.CurrCount += 1.0;
                    this.OnRecoveryCountProgress();
                }
            }
            this.FailureCount = System.Convert.ToInt32(this.TotalCount) - this.SuccessCount;
            return true;
        }

        /// <summary>
        /// Prefers the local thumbnail file and saves into the Thumbnail folder. If there is none,
        /// it copies BackupPath from the device without keeping the creation time.
        /// </summary>
        public bool StartRecoveryThumbnail(iPhone iphone, List<PhotoModel> photosList)
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Start Recovery Thumbnail--------");
            if (photosList == null || photosList.Count == 0)
            {
                return false;
            }
            this.CurrCount = 0.0;
            this.TotalCount = photosList.Count;
            RecoveryBLL.Utility.RecoveryCaches recoveryCaches = RecoveryBLL.Utility.RecoveryCaches.CreateInstence();

            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.Thumbnail))
            {
                return false;
            }
            foreach (PhotoModel photo in photosList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }
                string oldFileName = ToolsBag.Tool.Tools.CorrectFileName(photo.Name);
                string fileName = ToolsBag.Tool.Tools.TryGetFileNameWithoutExtension(oldFileName);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = oldFileName;
                }
                string extension = ToolsBag.Tool.Tools.TryGetExtension(photo.Name);
                string savePath = recoveryCaches.CommonSaveFilePath(fileName, extension, true);

                string photoPathSourcePath = photo.BackupThumbnailPath;
                // Progress advances only when a copy was attempted. A photo with neither source
                // leaves CurrCount unchanged and counts as a failure.
                if (!string.IsNullOrEmpty(photoPathSourcePath) && System.IO.File.Exists(photoPathSourcePath))
                {
                    //图片
                    int copyFileRet = ToolsBag.Tool.Tools.TryCopyFile(photoPathSourcePath, savePath);
                    //take ret msg
                    if (copyFileRet == 0)
                    {
                        this.SuccessCount++;
                    }
                    else if (copyFileRet == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                    {
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                    this.CurrCount += 1.0;
                    this.OnRecoveryCountProgress();
                }
                else
                {
                    photoPathSourcePath = photo.BackupPath;
                    if (!string.IsNullOrEmpty(photoPathSourcePath) && iphone != null)
                    {
                        int copyFileRet = TryCopyFileFromDevice(iphone, photoPathSourcePath, savePath);
                        //take ret msg
                        if (copyFileRet == 0)
                        {
                            this.SuccessCount++;
                        }
                        else if (copyFileRet == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                        {
                            this.IsSkip = true;
                            this.OnDiskSpaceException();
                            break;
                        }
                        this.CurrCount += 1.0;
                        this.OnRecoveryCountProgress();
                    }
                }
            }   
            this.FailureCount = System.Convert.ToInt32(this.TotalCount) - this.SuccessCount;

            return true;
        }

        /// <summary>
        /// Copies each photo video from its local backup file. If that is missing, it copies the
        /// thumbnail under the same name with a .JPG extension.
        /// </summary>
        public bool StartRecoveryPhotosVideo(List<PhotoModel> photosList)
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Start Recovery Photo Video--------");
            if (photosList == null || photosList.Count == 0)
            {
                return false;
            }
            this.CurrCount = 0.0;

            this.TotalCount = photosList.Count;

            ToolsBag.SysLog.LogMessager.WriteInfo("Photo Video:" + this.TotalCount.ToString());
            RecoveryBLL.Utility.RecoveryCaches recoveryCaches = RecoveryBLL.Utility.RecoveryCaches.CreateInstence();

            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.PhotoVideos))
            {
                return false;
            }

            foreach (PhotoModel photo in photosList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }
                string oldFileName = ToolsBag.Tool.Tools.CorrectFileName(photo.Name);
                string fileName = ToolsBag.Tool.Tools.TryGetFileNameWithoutExtension(oldFileName);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = oldFileName;
                }
                string extension = ToolsBag.Tool.Tools.TryGetExtension(photo.Name);
                string savePath = recoveryCaches.CommonSaveFilePath(fileName, extension, true);

                string photoPathSourcePath = photo.BackupPath;
                if (string.IsNullOrEmpty(photoPathSourcePath) || !System.IO.File.Exists(photoPathSourcePath))
                {
                    photoPathSourcePath = photo.BackupThumbnailPath;
                    // ChangeExtension replaces whatever extension the save path has, e.g. a path
                    // ending in IMG_0001.MOV becomes IMG_0001.JPG.
                    savePath = Path.ChangeExtension(savePath, ".JPG");
                }

                if (!string.IsNullOrEmpty(photoPathSourcePath) && System.IO.File.Exists(photoPathSourcePath))
                {
                    int copyFileRet = ToolsBag.Tool.Tools.TryCopyFile(photoPathSourcePath, savePath);
                    //take ret msg
                    if (copyFileRet == 0)
                    {
                        this.SuccessCount++;
                    }
                    else if (copyFileRet == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                    {
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                    this.CurrCount += 1.0;
                    this.OnRecoveryCountProgress();
                }
                else
                {
                    // A photo with no usable source is only logged. Progress does not advance and
                    // it counts as a failure.
                    ToolsBag.SysLog.LogMessager.WriteInfo("File is not exists,path:" + photoPathSourcePath);
                }
            }
            this.FailureCount = System.Convert.ToInt32(this.TotalCount) - this.SuccessCount;
            return true;
        }

        /// <summary>
        /// Returns 0 on success, -1 with no device, -10 on other errors, including a source missing
        /// on the device, and -39 when the disk is full.
        /// </summary>
        private int TryCopyFileFromDevice(iPhone iphone, string sourcePath, string targetPath)
        {
            // Starts as the copy-failed code, so a source the device does not report as existing
            // returns that code without any log entry.
            int ret = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
            if (iphone == null)
            {
                return (int)ErrorCode.ERROR_REQUEST_INVALID_DEVICE;
            }
            if (iphone.ItemExists(sourcePath))
            {
                try
                {
                    // An existing target is deleted first. If the delete fails, this is only
                    // logged, and the copy is still tried.
                    if (System.IO.File.Exists(targetPath))
                    {
                        try
                        {
                            System.IO.File.Delete(targetPath);
                        }
                        catch (Exception ex)
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo(ex.Message);
                        }
                    }
                        
                    iphone.CopyFileFromDevice(sourcePath, targetPath);
                    ret = 0;
                } catch (IOException ex)
                {
                    // Only an IOException whose HRESULT matches the Win32 disk-full code yields
                    // the disk-full result that callers use to stop the whole run.
                    if (ToolsBag.Tool.Tools.HResultPublic(ex) == (uint)ToolsBag.Tool.Win32MSG.ERROR_DISK_FULL)
                    {
                        ret = (int)ErrorCode.ERROR_DISK_FULL;
                    }
                    else
                    {
                        ret = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
                    }
                    ToolsBag.SysLog.LogMessager.WriteInfo("Recovery Writer IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    ret = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
                    ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    ToolsBag.SysLog.LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    ToolsBag.SysLog.LogMessager.WriteInfo("Message:" + ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Works like TryCopyFileFromDevice, but after the copy it also sets the target file's
        /// creation time.
        /// </summary>
        private int TryCopyFileFromDeviceHoldCreateTime(iPhone iphone, string sourcePath, string targetPath, DateTime createTime)
        {
            int ret = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
            if (iphone == null)
            {
                return (int)ErrorCode.ERROR_REQUEST_INVALID_DEVICE;
            }
            if (iphone.ItemExists(sourcePath))
            {
                try
                {
                    if (System.IO.File.Exists(targetPath))
                    {
                        try
                        {
                            System.IO.File.Delete(targetPath);
                        }
                        catch (Exception ex)
                        {
                            ToolsBag.SysLog.LogMessager.WriteInfo(ex.Message);
                        }
                    }

                    iphone.CopyFileFromDevice(sourcePath, targetPath);
                    // The creation time is set only if the target exists after the copy. If
                    // setting it throws, the result is a failure even though the file was copied,
                    // because ret becomes 0 only after this step.
                    if (System.IO.File.Exists(targetPath))
                    {
                        FileInfo fileInfo = new FileInfo(targetPath);
                        fileInfo.CreationTime = createTime;
                    }
                    ret = 0;
                }
                catch (IOException ex)
                {
                    if (ToolsBag.Tool.Tools.HResultPublic(ex) == (uint)ToolsBag.Tool.Win32MSG.ERROR_DISK_FULL)
                    {
                        ret = (int)ErrorCode.ERROR_DISK_FULL;
                    }
                    else
                    {
                        ret = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
                    }
                    ToolsBag.SysLog.LogMessager.WriteInfo("Recovery Writer IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
                }
                catch (Exception ex)
                {
                    ret = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
                    ToolsBag.SysLog.LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
                    ToolsBag.SysLog.LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                    ToolsBag.SysLog.LogMessager.WriteInfo("Message:" + ex.Message);
                }
            }
            return ret;
        }

        public override void CleanCachesData()
        {
        }
    }
}
