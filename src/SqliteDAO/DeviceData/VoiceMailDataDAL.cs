/*
 * Copies voicemail rows from a source backup into the current backup. Because each audio file is
 * named after its row's ROWID, it also records, for each copy, the file name the audio must take.
 */
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// voicemail.db; the audio of a row is Library/Voicemail/&lt;ROWID&gt;.amr.
    /// </summary>
    public class VoiceMailDataDAL : AbstractData
    {
        public List<VoiceMailModel> VoiceMailList { get; set; }
        public List<VoiceMailModel> AddVoiceMailItems { get; set; }

        /// <summary>
        /// "Voicemail/&lt;old ROWID&gt;.amr" → "Voicemail/&lt;new ROWID&gt;.amr" for each copied row.
        /// </summary>
        public Dictionary<string, string> voiceMailAttaList = new Dictionary<string, string>();

        public VoiceMailDataDAL()
        {
        }

        public VoiceMailDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Voicemail/voicemail.db")
        {
        }

        public void InsertRecoverData(List<int> rowIdList)
        {
            foreach (KeyValuePair<long, long> newKey in InsertRecoverRows("voicemail", "ROWID", "remote_uid", rowIdList))
            {
                // Example: a row with ROWID 7 copied as ROWID 42 maps "Voicemail/7.amr" to
                // "Voicemail/42.amr". A repeated old ROWID overwrites its earlier entry instead of
                // throwing.
                voiceMailAttaList["Voicemail/" + newKey.Key + ".amr"] = "Voicemail/" + newKey.Value + ".amr";
            }
        }
    }
}
