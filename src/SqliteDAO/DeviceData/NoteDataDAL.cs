using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SqliteDAO.Model;
using SqliteDAO.Utility;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// NoteStore.sqlite: notes, attachments, media and previews are rows of
    /// ZICCLOUDSYNCINGOBJECT that point at each other (ZNOTE, ZMEDIA, ZATTACHMENT); a note's body
    /// is a row of ZICNOTEDATA (ZNOTEDATA, and its ZNOTE back), the gzip of a protobuf.
    /// </summary>
    public class NoteDataDAL : AbstractData
    {
        private const string Domain = "AppDomainGroup-group.com.apple.notes";
        private const string Objects = "ZICCLOUDSYNCINGOBJECT";

        public List<NoteModel> NoteItemList { get; set; }
        public List<NoteModel> NoteDelItemList { get; set; }
        public List<NoteModel> AddNoteItemList { get; set; }

        public string dbLastKeyName;

        /// <summary>
        /// The relative paths of the media and preview files of the copied rows, which the device
        /// class copies between the backups.
        /// </summary>
        public List<string> attachmentIdentifierList = new List<string>();

        public NoteDataDAL()
        {
        }

        public NoteDataDAL(string currentBackupPath)
            : base(currentBackupPath, Domain, "NoteStore.sqlite")
        {
            dbLastKeyName = CreateManifestFileKey(Domain + "-NoteStore.sqlite-wal");
        }

        /// <summary>
        /// Copies the rows (notes, attachments, media and previews) and the bodies of the notes,
        /// then points each copied row at the copies of the rows it pointed at.
        /// </summary>
        public void InsertRecoverData(List<int> rowIdList)
        {
            using (SQLiteConnection connection = OpenWorkingCopy())
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                Dictionary<long, long> newKeys = CopyRows(connection, Objects, "Z_PK", "ZIDENTIFIER", rowIdList.Distinct().Select(k => (long)k));
                foreach (KeyValuePair<long, long> newKey in newKeys)
                {
                    foreach (string column in new[] { "ZNOTE", "ZMEDIA", "ZATTACHMENT" })
                    {
                        Execute(connection, string.Format("UPDATE main.{0} SET {1} = (SELECT m.Z_PK FROM main.{0} m, src.{0} s WHERE s.Z_PK = @p0 AND m.ZIDENTIFIER = s.ZIDENTIFIER) WHERE Z_PK = @p1", Objects, column),
                            Execute(connection, string.Format("SELECT {1} FROM src.{0} WHERE Z_PK = @p0", Objects, column), newKey.Key), newKey.Value);
                    }
                    foreach (long noteData in CopyChildRows(connection, "ZICNOTEDATA", "Z_PK", "ZNOTE", newKey.Key, newKey.Value).Values)
                    {
                        Execute(connection, string.Format("UPDATE main.{0} SET ZNOTEDATA = @p0 WHERE Z_PK = @p1", Objects), noteData, newKey.Value);
                    }
                    object identifier = Execute(connection, string.Format("SELECT ZIDENTIFIER FROM main.{0} WHERE Z_PK = @p0", Objects), newKey.Value);
                    object fileName = Execute(connection, string.Format("SELECT ZFILENAME FROM main.{0} WHERE Z_PK = @p0", Objects), newKey.Value);
                    if (fileName is string)
                    {
                        attachmentIdentifierList.Add("Media/" + identifier + "/" + fileName);
                    }
                    else if (Execute(connection, string.Format("SELECT ZATTACHMENT FROM main.{0} WHERE Z_PK = @p0", Objects), newKey.Value) is long)
                    {
                        attachmentIdentifierList.Add("Previews/" + identifier + ".png");
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Inserts each deleted note as an object row with its title and snippet, and its body.
        /// </summary>
        public void InsertRecovertDeletedData(List<NoteModel> deletedList)
        {
            InsertDeletedRows(Objects, deletedList, note => new Dictionary<string, object>
            {
                { "ZTITLE1", note.Title },
                { "ZSNIPPET", new string((FilterHTML.FilterHTMLText(note.Content) ?? "").Take(100).ToArray()) },
                { "ZCREATIONDATE1", note.CreatDate },
                { "ZIDENTIFIER", Guid.NewGuid().ToString().ToUpper() },
            }, (connection, note, row) =>
            {
                long noteData = InsertRow(connection, "ZICNOTEDATA", new Dictionary<string, object> { { "ZNOTE", row }, { "ZDATA", NoteBody(FilterHTML.FilterHTMLText(note.Content)) } });
                Execute(connection, string.Format("UPDATE {0} SET ZNOTEDATA = @p0 WHERE Z_PK = @p1", Objects), noteData, row);
            });
        }

        /// <summary>
        /// The gzip of the protobuf { 2: document { 2: version, 3: note { 2: note_text } } }.
        /// </summary>
        private static byte[] NoteBody(string text)
        {
            byte[] note = Field(2, Encoding.UTF8.GetBytes(text ?? ""));
            byte[] document = new byte[] { 2 << 3, 0 }.Concat(Field(3, note)).ToArray();
            using (MemoryStream body = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(body, CompressionMode.Compress))
                {
                    gzip.Write(Field(2, document));
                }
                return body.ToArray();
            }
        }

        /// <summary>
        /// A length-delimited protobuf field: its tag, its length as a varint and its bytes.
        /// </summary>
        private static byte[] Field(int number, byte[] value)
        {
            List<byte> field = new List<byte> { (byte)(number << 3 | 2) };
            for (uint length = (uint)value.Length; ; length >>= 7)
            {
                field.Add((byte)(length < 0x80 ? length : (length & 0x7F) | 0x80));
                if (length < 0x80)
                {
                    break;
                }
            }
            field.AddRange(value);
            return field.ToArray();
        }
    }
}
