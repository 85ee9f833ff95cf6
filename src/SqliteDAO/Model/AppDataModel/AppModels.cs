using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// An app with the files of one kind (documents, photos, audio or video) that it holds.
    /// </summary>
    public class AppModel
    {
        public string AppName { get; set; }
        public List<AppFileModel> FilesList { get; set; }
    }

    /// <summary>
    /// FilePath is the file on this computer, or on the phone when it is not here.
    /// </summary>
    public class AppFileModel
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
