using System;
using System.IO;
using DeviceConnector;
using ICSharpCode.SharpZipLib.Zip;

namespace RecoveryBLL.Utility
{
    /// <summary>
    /// Zips a folder of the phone, such as a book kept as a folder.
    /// </summary>
    public class DeviceZipClass
    {
        private iPhone _iphone;

        public DeviceZipClass(iPhone iphone)
        {
            _iphone = iphone;
        }

        /// <summary>
        /// Copies the folder off the phone into a temporary folder and zips it into zipFilePath.
        /// An IOException, as a full disk, reaches the caller.
        /// </summary>
        public void CompressDeviceFolderFiles(string deviceFolderPath, string zipFilePath)
        {
            string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                _iphone.CopyDirectoryFromDevice(deviceFolderPath, tempFolder);
                new FastZip().CreateZip(zipFilePath, tempFolder, true, null);
            }
            finally
            {
                if (Directory.Exists(tempFolder))
                {
                    Directory.Delete(tempFolder, true);
                }
            }
        }
    }
}
