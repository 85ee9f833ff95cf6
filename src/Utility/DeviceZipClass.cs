using System;
using DeviceConnector;

namespace RecoveryBLL.Utility
{
    public class DeviceZipClass
    {
        private iPhone _iphone;

        public DeviceZipClass(iPhone iphone)
        {
            _iphone = iphone;
        }

        public void CompressDeviceFolderFiles(string deviceFolderPath, string zipFilePath)
        {
            throw new NotImplementedException("Files from a backup and from the device: photos, media, app files, HEIC");
        }
    }
}
