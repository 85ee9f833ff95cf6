// Stand-in for the connected phone. It is made with the local folder that holds the phone's
// file system and maps each device path onto that folder; copying really copies.
using System;
using System.IO;

namespace DeviceConnector
{
    public enum ErrorCode
    {
        ERROR_SUCCESS = 0,
        ERROR_REQUEST_INVALID_DEVICE = -1,
        ERROR_COPY_FILE_FAILED = -10,
        ERROR_DISK_FULL = -39,
    }

    public class iPhone
    {
        private readonly string _rootFolder;

        public iPhone(string rootFolder)
        {
            _rootFolder = rootFolder;
        }

        /// <summary>
        /// The local path of a device path such as /var/mobile/Media/DCIM/100APPLE/IMG_0001.JPG.
        /// </summary>
        public string LocalPath(string devicePath)
        {
            return Path.Combine(_rootFolder, devicePath.Replace('\\', '/').TrimStart('/'));
        }

        public bool ItemExists(string devicePath)
        {
            return !string.IsNullOrEmpty(devicePath) && (File.Exists(LocalPath(devicePath)) || Directory.Exists(LocalPath(devicePath)));
        }

        public bool IsDirectory(string devicePath)
        {
            return !string.IsNullOrEmpty(devicePath) && Directory.Exists(LocalPath(devicePath));
        }

        /// <summary>
        /// Throws an IOException when the copy fails, as a full disk.
        /// </summary>
        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            File.Copy(LocalPath(devicePath), localPath, true);
        }

        public void CopyDirectoryFromDevice(string devicePath, string localPath)
        {
            string source = LocalPath(devicePath);
            Directory.CreateDirectory(localPath);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(localPath, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                CopyDirectoryFromDevice(Path.Combine(devicePath, Path.GetFileName(dir)), Path.Combine(localPath, Path.GetFileName(dir)));
            }
        }
    }
}
