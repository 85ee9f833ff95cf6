using System;

namespace SqliteDAO.Model
{
    /// <summary>
    /// A voicemail; FilePath is its audio file in the backup.
    /// </summary>
    public class VoiceMailModel
    {
        public bool IsSelected { get; set; }
        public bool IsDeleteData { get; set; }
        public int RowId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// A voice memo; RealPath is its file on this computer.
    /// </summary>
    public class VoiceMemoModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string RealPath { get; set; }
    }

    /// <summary>
    /// A photo: Name is its path on the phone, BackupPath and BackupThumbnailPath its files in the backup.
    /// </summary>
    public class PhotoModel
    {
        public string Name { get; set; }
        public string BackupPath { get; set; }
        public string BackupThumbnailPath { get; set; }
        public PhotoType Type { get; set; }
        public DateTime CreateDateTime { get; set; }
    }

    public enum PhotoType
    {
        File = 0,
    }
}
