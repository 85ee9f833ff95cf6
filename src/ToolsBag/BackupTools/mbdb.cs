/*
 * Parses a Manifest.mbdb file into MBFileRecord objects and writes such records back in the same
 * layout. ReadMBDB checks the six-byte header and then reads records until the buffer ends. Each
 * record is five length-prefixed strings read through ReadString, then a fixed 40-byte block of
 * big-endian numbers, then property name/value strings. WriteMBDB emits the same fields in the
 * same order through WriteString. UpdateMBDBContentFileInfo refreshes a record's length and hash
 * from a file on disk.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ToolsBag.SysLog;

namespace ToolsBag.BackupTools
{
    /// <summary>
    /// Reads and writes Manifest.mbdb, the index of a backup below iOS 10: "mbdb" 05 00, then the
    /// records in the layout that MBFileRecord describes.
    /// </summary>
    public static class mbdb
    {
        /// <summary>
        /// The magic "mbdb" followed by two version bytes. ReadMBDB requires all six, while
        /// WriteMBDB compares only the first four against an old file's header.
        /// </summary>
        private static readonly byte[] Header = { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0 };

        /// <summary>
        /// The records of backupPath/Manifest.mbdb; null when it is missing or not an mbdb file.
        /// </summary>
        public static List<MBFileRecord> ReadMBDB(string backupPath)
        {
            // Any failure inside gives null, including a record cut short at the end of the file,
            // where AsSpan or an index throws. So the caller gets either every record or none.
            try
            {
                byte[] bytes = File.ReadAllBytes(Path.Combine(backupPath, "Manifest.mbdb"));
                if (bytes.Length < Header.Length || !bytes.Take(Header.Length).SequenceEqual(Header))
                {
                    LogMessager.WriteInfo("not an mbdb file: " + backupPath);
                    return null;
                }
                int pos = Header.Length;
                List<MBFileRecord> records = new List<MBFileRecord>();
                while (pos < bytes.Length)
                {
                    MBFileRecord record = new MBFileRecord();
                    byte high, low;
                    record.DomainBytes = ReadString(bytes, ref pos, out high, out record.DomainByte1);
                    record.Domain = ToText(record.DomainBytes);
                    record.PathBytes = ReadString(bytes, ref pos, out high, out record.PathByte1);
                    record.Path = ToText(record.PathBytes);
                    record.LinkBytes = ReadString(bytes, ref pos, out record.LinkByte0, out record.LinkByte1);
                    // data holds the raw hash bytes, or null when its length field is FF FF, and
                    // DataHash is the same bytes as lowercase hex. WriteMBDB writes back DataHash,
                    // not data.
                    record.data = ReadString(bytes, ref pos, out high, out low);
                    record.DataHash = record.data == null ? null : Convert.ToHexString(record.data).ToLower();
                    record.AlwaysBytes = ReadString(bytes, ref pos, out record.AlwaysByte0, out record.AlwaysByte1);
                    // The fixed block starts at pos: mode (2 bytes) at 0, inode (8) at 2, user and
                    // group (4 each) at 10 and 14, and three times (4 each) at 18, 22 and 26. File
                    // length (8) is at 30, the flag at 38 and the property count at 39, 40 bytes
                    // in all.
                    record.Mode = BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(pos, 2));
                    record.inode = (long)BinaryPrimitives.ReadUInt64BigEndian(bytes.AsSpan(pos + 2, 8));
                    record.UserId = (int)BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(pos + 10, 4));
                    record.GroupId = (int)BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(pos + 14, 4));
                    record.aTime = bytes.AsSpan(pos + 18, 4).ToArray();
                    record.bTime = bytes.AsSpan(pos + 22, 4).ToArray();
                    record.cTime = bytes.AsSpan(pos + 26, 4).ToArray();
                    // Unsigned values of 2^31 or more read as negative here, as do large inode,
                    // user, group and length values. WriteMBDB casts them back to unsigned, which
                    // restores the same bytes.
                    record.aTimeSpan = (int)BinaryPrimitives.ReadUInt32BigEndian(record.aTime);
                    record.bTimeSpan = (int)BinaryPrimitives.ReadUInt32BigEndian(record.bTime);
                    record.cTimeSpan = (int)BinaryPrimitives.ReadUInt32BigEndian(record.cTime);
                    record.FileLength = (long)BinaryPrimitives.ReadUInt64BigEndian(bytes.AsSpan(pos + 30, 8));
                    record.flag = bytes[pos + 38];
                    record.propertybyte = bytes[pos + 39];
                    record.PropertyCount = record.propertybyte;
                    pos += 40;
                    List<byte[]> properties = new List<byte[]>();
                    // Each property is a name string and a value string, so a count byte of 3
                    // reads six strings.
                    for (int i = 0; i < record.PropertyCount * 2; i++)
                    {
                        properties.Add(ReadString(bytes, ref pos, out high, out low));
                    }
                    record.Properties = properties;
                    // A null domain or path joins as an empty string, so domain "HomeDomain" with
                    // a null path is keyed by the SHA-1 of "HomeDomain-".
                    record.key = Sha1Hex(Encoding.UTF8.GetBytes(record.Domain + "-" + record.Path));
                    records.Add(record);
                }
                return records;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("read mbdb failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the records to newMbdbFile, with the header of oldMbdbFile when it is there.
        /// </summary>
        public static bool WriteMBDB(List<MBFileRecord> records, string oldMbdbFile, string newMbdbFile)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // An existing old file supplies the header, carrying over its version bytes,
                    // but only when it starts with "mbdb"; otherwise the built-in header is
                    // written.
                    byte[] header = File.Exists(oldMbdbFile) ? File.ReadAllBytes(oldMbdbFile).Take(Header.Length).ToArray() : Header;
                    stream.Write(header.Take(4).SequenceEqual(Header.Take(4)) ? header : Header);
                    byte[] number = new byte[8];
                    foreach (MBFileRecord record in records)
                    {
                        // Raw bytes take precedence, so a changed Domain or Path is ignored while
                        // DomainBytes or PathBytes is set. A record with neither writes a
                        // zero-length string, not the FF FF null marker.
                        WriteString(stream, record.DomainBytes ?? Encoding.UTF8.GetBytes(record.Domain ?? ""));
                        WriteString(stream, record.PathBytes ?? Encoding.UTF8.GetBytes(record.Path ?? ""));
                        WriteString(stream, record.LinkBytes);
                        // The hash comes from DataHash, so after UpdateMBDBContentFileInfo the
                        // caller must store the returned hex in DataHash for the new hash to reach
                        // the file.
                        WriteString(stream, record.DataHash == null ? null : Convert.FromHexString(record.DataHash));
                        WriteString(stream, record.AlwaysBytes);
                        BinaryPrimitives.WriteUInt16BigEndian(number, (ushort)record.Mode);
                        stream.Write(number, 0, 2);
                        BinaryPrimitives.WriteUInt64BigEndian(number, (ulong)record.inode);
                        stream.Write(number, 0, 8);
                        // These five 4-byte values fill offsets 10 to 29 of the block that
                        // ReadMBDB reads.
                        foreach (int value in new[] { record.UserId, record.GroupId, record.aTimeSpan, record.bTimeSpan, record.cTimeSpan })
                        {
                            BinaryPrimitives.WriteUInt32BigEndian(number, (uint)value);
                            stream.Write(number, 0, 4);
                        }
                        BinaryPrimitives.WriteUInt64BigEndian(number, (ulong)record.FileLength);
                        stream.Write(number, 0, 8);
                        // Properties that are not a List<byte[]> are written as none.
                        List<byte[]> properties = record.Properties as List<byte[]> ?? new List<byte[]>();
                        stream.WriteByte(record.flag);
                        // The byte counts name/value pairs, half the number of strings: six
                        // strings give 3.
                        stream.WriteByte((byte)(properties.Count / 2));
                        foreach (byte[] property in properties)
                        {
                            WriteString(stream, property);
                        }
                    }
                    // The file is built in memory and written in one call, so a failure while
                    // building leaves newMbdbFile untouched.
                    File.WriteAllBytes(newMbdbFile, stream.ToArray());
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("write mbdb failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets the record's length from the file and returns the file's SHA-1 in hex, its new data hash.
        /// </summary>
        public static string UpdateMBDBContentFileInfo(string filePath, MBFileRecord record)
        {
            // Nothing is caught here: a missing or unreadable file throws to the caller and leaves
            // the record unchanged.
            byte[] content = File.ReadAllBytes(filePath);
            record.FileLength = content.Length;
            // Only data is set, and DataHash keeps its old value. The returned lowercase hex is
            // what belongs in DataHash.
            record.data = SHA1.HashData(content);
            return Convert.ToHexString(record.data).ToLower();
        }

        public static string Sha1Hex(byte[] bytes)
        {
            return Convert.ToHexString(SHA1.HashData(bytes)).ToLower();
        }

        /// <summary>
        /// Reads a two-byte big-endian length at pos and then that many bytes, moving pos past
        /// both. For example, 00 05 and five bytes give a five-byte array and advance pos by 7,
        /// while FF FF gives null and advances pos by 2.
        /// </summary>
        private static byte[] ReadString(byte[] bytes, ref int pos, out byte lengthHigh, out byte lengthLow)
        {
            lengthHigh = bytes[pos];
            lengthLow = bytes[pos + 1];
            pos += 2;
            if (lengthHigh == 0xFF && lengthLow == 0xFF)
            {
                return null;
            }
            int length = (lengthHigh << 8) | lengthLow;
            byte[] value = bytes.AsSpan(pos, length).ToArray();
            pos += length;
            return value;
        }

        private static void WriteString(Stream stream, byte[] value)
        {
            // Mirrors ReadString: null becomes FF FF with no bytes, and a 300-byte value gets 01
            // 2C followed by the 300 bytes.
            int length = value == null ? 0xFFFF : value.Length;
            stream.WriteByte((byte)(length >> 8));
            stream.WriteByte((byte)length);
            if (value != null)
            {
                stream.Write(value, 0, value.Length);
            }
        }

        private static string ToText(byte[] value)
        {
            // A string read with the FF FF marker stays null here, giving a null Domain or Path.
            return value == null ? null : Encoding.UTF8.GetString(value);
        }
    }
}
