using System;
using System.Collections.Generic;

namespace ToolsBag.BackupTools
{
    /// <summary>
    /// Reads and writes Manifest.mbdb, the index of a backup below iOS 10.
    /// </summary>
    public static class mbdb
    {
        private const string Issue = "Backup manifest tools: Manifest.mbdb, Manifest.db and their plists";

        public static List<MBFileRecord> ReadMBDB(string backupPath)
        {
            throw new NotImplementedException(Issue);
        }

        public static bool WriteMBDB(List<MBFileRecord> records, string oldMbdbFile, string newMbdbFile)
        {
            throw new NotImplementedException(Issue);
        }

        public static string UpdateMBDBContentFileInfo(string filePath, MBFileRecord record)
        {
            throw new NotImplementedException(Issue);
        }
    }
}
