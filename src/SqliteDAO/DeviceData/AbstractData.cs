using System;
using System.Collections.Generic;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// A data layer for one kind of data. Its lists are filled by the caller; for a merge into a
    /// backup it finds its database in the current backup and works on a copy of it (dbPath).
    /// </summary>
    public abstract partial class AbstractData
    {
        public const string MergeIssue = "Merge into a backup: call history, calendar, reminders, bookmarks and voicemail";

        public int SuccessCount { get; protected set; }
        public int DelSuccessCount { get; protected set; }
        public int RepeatCount { get; protected set; }

        public Version _sourceVersion;
        public bool isOverTenVersion;
        public string dbKeyName;
        public string dbPath;

        public bool GetSourceBackupInfo(Version backupiOSVersion, string sourceBackupPath)
        {
            throw new NotImplementedException(MergeIssue);
        }
    }
}
