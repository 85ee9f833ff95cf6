using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class NoteDataDAL : AbstractData
    {
        private const string Issue = "Merge into a backup: notes with their attachments";

        public List<NoteModel> NoteItemList { get; set; }
        public List<NoteModel> NoteDelItemList { get; set; }
        public List<NoteModel> AddNoteItemList { get; set; }

        public string dbLastKeyName;
        public List<string> attachmentIdentifierList = new List<string>();

        public void InsertRecoverData(List<int> rowIdList)
        {
            throw new NotImplementedException(Issue);
        }

        public void InsertRecovertDeletedData(List<NoteModel> deletedList)
        {
            throw new NotImplementedException(Issue);
        }
    }
}
