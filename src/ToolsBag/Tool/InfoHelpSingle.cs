using System;

namespace ToolsBag.Tool
{
    /// <summary>
    /// What the caller knows of the backups: the source backup's iOS version, the device's (that
    /// is the current backup's) and whether the source is an iCloud backup of iOS 9.
    /// </summary>
    public class InfoHelpSingle
    {
        private static readonly InfoHelpSingle _instance = new InfoHelpSingle();

        public static InfoHelpSingle CreateInstence()
        {
            return _instance;
        }

        public bool IsiCloud9Backup { get; set; }

        private Version _backupiOSVersion = new Version(0, 0);
        public Version BackupiOSVersion
        {
            get { return _backupiOSVersion; }
            set { _backupiOSVersion = value ?? new Version(0, 0); }
        }

        private Version _iOSVersion = new Version(0, 0);
        public Version IOSVersion
        {
            get { return _iOSVersion; }
            set { _iOSVersion = value ?? new Version(0, 0); }
        }
    }
}
