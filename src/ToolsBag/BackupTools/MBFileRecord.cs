namespace ToolsBag.BackupTools
{
    /// <summary>
    /// One file of a backup's Manifest.mbdb.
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
