namespace ToolsBag.BackupTools
{
    /// <summary>
    /// One file of a backup's Manifest.mbdb (or a row of Manifest.db). Each string of the format
    /// is a 2-byte big-endian length and its bytes, 0xFFFF for none: Domain, Path, the link
    /// target (LinkByte0/1 its length bytes, LinkBytes), the data hash (data, and DataHash in hex)
    /// and the encryption key (AlwaysByte0/1 its length bytes, AlwaysBytes). Then Mode, inode,
    /// UserId, GroupId, the three times (aTime, bTime, cTime as read, aTimeSpan, bTimeSpan,
    /// cTimeSpan as seconds), FileLength, flag (the protection class), the property count
    /// (propertybyte, PropertyCount) and Properties, the raw name and value strings. key is the
    /// SHA-1 of "Domain-Path", the file's name in the backup; fileByte is its Manifest.db plist.
    /// </summary>
    public class MBFileRecord
    {
        public string Domain;
        public byte[] DomainBytes;
        public byte DomainByte1;
        public string Path;
        public byte[] PathBytes;
        public byte PathByte1;
        public string key;
        public byte AlwaysByte0;
        public byte AlwaysByte1;
        public byte[] AlwaysBytes;
        public byte LinkByte0;
        public byte LinkByte1;
        public byte[] LinkBytes;
        public byte propertybyte;
        public object Properties;
        public int PropertyCount;
        public int aTimeSpan;
        public byte[] aTime;
        public int bTimeSpan;
        public byte[] bTime;
        public int cTimeSpan;
        public byte[] cTime;
        public int UserId;
        public int GroupId;
        public int Mode;
        public byte flag;
        public long FileLength;
        public long inode;
        public byte[] data;
        public string DataHash;
        public byte[] fileByte;
    }
}
