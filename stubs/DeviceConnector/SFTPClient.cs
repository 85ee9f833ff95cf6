// Stand-in for the phone's SFTP file server. It is made with the local folder that holds the
// phone's file system and maps each remote path onto that folder; downloading really copies.
using System;
using System.IO;

namespace DeviceConnector
{
    public class SFTPClient
    {
        private readonly iPhone _phone;

        public SFTPClient(string rootFolder)
        {
            _phone = new iPhone(rootFolder);
        }

        public bool Exsit(string remotePath)
        {
            return _phone.ItemExists(remotePath);
        }

        /// <summary>
        /// 0, -39 when the disk is full, -10 for another failure.
        /// </summary>
        public int DownloadFile(string remotePath, string localPath)
        {
            try
            {
                _phone.CopyFileFromDevice(remotePath, localPath);
                return (int)ErrorCode.ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                return ex is IOException && (ex.HResult & 0xFFFF) is 28 or 112 ? (int)ErrorCode.ERROR_DISK_FULL : (int)ErrorCode.ERROR_COPY_FILE_FAILED;
            }
        }

        public int DownloadFileHoldCreateTime(string remotePath, string localPath, DateTime createTime)
        {
            int ret = DownloadFile(remotePath, localPath);
            if (ret == 0)
            {
                try
                {
                    File.SetCreationTime(localPath, createTime);
                }
                catch (Exception)
                {
                }
            }
            return ret;
        }
    }
}
