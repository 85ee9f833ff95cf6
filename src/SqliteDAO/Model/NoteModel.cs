using System.Collections.Generic;

namespace SqliteDAO.Model
{
    /// <summary>
    /// A note of NoteStore.sqlite; RowId is its Z_PK.
    /// </summary>
    public class NoteModel : DataBaseModel
    {
        public bool IsSelected { get; set; }
        public bool IsDeleteData { get; set; }
        public bool IsReadContent { get; set; }
        public int RowId { get; set; }
        public List<NoteAttachment> AttachmentList { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string NoteCreateTime { get; set; }
        public double CreatDate { get; set; }
        public string ModifyDateText { get; set; }
    }

    /// <summary>
    /// An attachment of a note with the rows of its media and previews.
    /// </summary>
    public class NoteAttachment
    {
        public int RowID { get; set; }
        public int MediaId { get; set; }
        public int PreviewId { get; set; }
        public List<int> PreviewRowList { get; set; } = new List<int>();
        public string FileName { get; set; }
        public string BackUpFilePath { get; set; }
        public string AttachExportFilePath { get; set; }
    }
}
