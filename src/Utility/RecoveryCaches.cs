using System;
using System.IO;
using RecoveryBLL.RecoveryData;
using ToolsBag.SysLog;

namespace RecoveryBLL.Utility
{
    /// <summary>
    /// The export folders of a run. The caller sets ExportRootPath; each kind of data is written to
    /// its own folder below it, which becomes the current folder, SaveRecoveryPath.
    /// </summary>
    public class RecoveryCaches
    {
        private static readonly RecoveryCaches _instance = new RecoveryCaches();

        public static RecoveryCaches CreateInstence()
        {
            return _instance;
        }

        public string ExportRootPath { get; set; }

        public string SaveRecoveryPath { get; private set; }

        public bool CreateRecoverExportPath(RecoveryDataEnum recoveryEnum)
        {
            return SetSavePath(ExportRootPath, recoveryEnum);
        }

        public bool CreateNoteAttachExportPath(RecoveryDataEnum recoveryEnum, bool isInNote)
        {
            return CreateAttachExportPath(recoveryEnum, isInNote);
        }

        public bool CreateSMSAttachExportPath(RecoveryDataEnum recoveryEnum, bool isInSMS)
        {
            return CreateAttachExportPath(recoveryEnum, isInSMS);
        }

        public bool CreateWhatsAppAttachExportPath(RecoveryDataEnum recoveryEnum, bool isInSMS)
        {
            return CreateAttachExportPath(recoveryEnum, isInSMS);
        }

        public bool CreateKikAttachExportPath(RecoveryDataEnum recoveryEnum, bool isInSMS)
        {
            return CreateAttachExportPath(recoveryEnum, isInSMS);
        }

        /// <summary>
        /// An attachment kind directly follows its data kind: inside the data's folder when isIn is
        /// true, so that exported pages reach their attachments, beside it when false.
        /// </summary>
        private bool CreateAttachExportPath(RecoveryDataEnum attachEnum, bool isIn)
        {
            string parent = ExportRootPath;
            if (isIn && !string.IsNullOrEmpty(parent))
            {
                parent = Path.Combine(parent, ((RecoveryDataEnum)((int)attachEnum - 1)).ToString());
            }
            return SetSavePath(parent, attachEnum);
        }

        private bool SetSavePath(string parent, RecoveryDataEnum recoveryEnum)
        {
            if (string.IsNullOrEmpty(parent))
            {
                LogMessager.WriteInfo("export root path is not set.");
                return false;
            }
            try
            {
                string path = Path.Combine(parent, recoveryEnum.ToString());
                Directory.CreateDirectory(path);
                SaveRecoveryPath = path;
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("create export folder failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A path in the current folder; see CreatFilePath.
        /// </summary>
        public string CommonSaveFilePath(string fileName, string extension, bool isFile = true)
        {
            return CreatFilePath(SaveRecoveryPath, fileName, extension, isFile);
        }

        /// <summary>
        /// folder/fileName+extension. For a file, " (1)", " (2)"… is added to the name while it
        /// is taken; a folder path is given as it is. Null when there is no folder.
        /// </summary>
        public string CreatFilePath(string folder, string fileName, string extension, bool isFile = true)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            string path = Path.Combine(folder, fileName + extension);
            for (int i = 1; isFile && (File.Exists(path) || Directory.Exists(path)); i++)
            {
                path = Path.Combine(folder, string.Format("{0} ({1}){2}", fileName, i, extension));
            }
            return path;
        }
    }
}
