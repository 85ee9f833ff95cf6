using System;
using System.Collections.Generic;
using ToolsBag.BackupTools;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// A data layer for one kind of data. Its lists are filled by the caller; for a merge into a
    /// backup it finds its database in the current backup and works on a copy of it (dbPath).
    /// </summary>
    public abstract class AbstractData
    {
        public const string MergeIssue = "Merge into a backup: call history, calendar, reminders, bookmarks and voicemail";
        public const string ManifestIssue = "Backup manifest tools: Manifest.mbdb, Manifest.db and their plists";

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

        public void UpdateManifestDB(string backupPath, string dbKeyName, long fileLength, byte[] fileHash)
        {
            throw new NotImplementedException(ManifestIssue);
        }

        public List<MBFileRecord> CreateManifestMBDBObject(string backupPath, string domainName)
        {
            throw new NotImplementedException(ManifestIssue);
        }

        public void InsertManifestDB(string backupPath, List<MBFileRecord> records)
        {
            throw new NotImplementedException(ManifestIssue);
        }

        public string CreateManifestFileKey(string domainAndPath)
        {
            throw new NotImplementedException(ManifestIssue);
        }

        public byte[] CreateNoteManifestFileBytes(MBFileRecord record, bool fileExists)
        {
            throw new NotImplementedException(ManifestIssue);
        }

        public byte[] FormatPlistToXMLData(byte[] fileByte)
        {
            throw new NotImplementedException(ManifestIssue);
        }

        public byte[] WriteBinaryManifestPlist(object plistObject)
        {
            throw new NotImplementedException(ManifestIssue);
        }
    }
}
