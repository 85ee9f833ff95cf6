/*
 * Exports or merges recovered notes according to the RecoveryFormat given at construction. The two
 * device formats hand the note data layer and the backup paths to NoteDeviceRecovery. The HTML,
 * CSV and TEXT formats gather the selected live and deleted notes and first copy all their
 * attachments into an attachment folder. They then write one file per note through the matching
 * DetailBaseRecovery subclass. The note and attachment loops both honour the suspend, skip and
 * disk-full handling of RecoveryBase, and StartRecoveryAttachment can also be called on its own to
 * export attachments with its own counts.
 */
using RecoveryBLL.RecoveryData.Notes;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;
using ToolsBag.Tool;
namespace RecoveryBLL.RecoveryData
{
    public class NoteRecovery : RecoveryBase
    {
        private RecoveryFormat _recoveryFormat;

        public NoteRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            :base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }


        /// <summary>
        /// Returns selected live notes followed by selected deleted notes. It returns null only
        /// when no data layer is set, and an empty list when nothing is selected.
        /// </summary>
        private List<NoteModel> GetRecoverNoteData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("NoteDataDAL is null.");
                return null;
            }
            List<NoteModel> noteList = new List<NoteModel>();

            NoteDataDAL noteDAL = (NoteDataDAL)RecoverDataDal;
            if (noteDAL.NoteItemList != null)
            {
                List<NoteModel> tempList = noteDAL.NoteItemList.FindAll(n => n.IsSelected);
                if (tempList != null)
                {
                    noteList.AddRange(tempList);
                }
            }

            if (noteDAL.NoteDelItemList != null)
            {
                List<NoteModel> delList = noteDAL.NoteDelItemList.FindAll(n => n.IsSelected);
                if (delList != null)
                {
                    noteList.AddRange(delList);
                }
            }

            return noteList;
        }

        //Recovery Method
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery note--------");

            //Note Data:for Device
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                // Merging needs both backup paths, while the deleted-data format checks only the
                // current one.
                if (string.IsNullOrEmpty(SourceBackupPath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CurrentBackupPath))
                {
                    return false;
                }
                NoteDataDAL noteDataDal = (NoteDataDAL)RecoverDataDal;
                NoteDeviceRecovery noteDevRecovery = new NoteDeviceRecovery(noteDataDal, SourceBackupPath, CurrentBackupPath);
                bool ret = noteDevRecovery.MergeInsertDataToDataBase();
                // Repeated records count as successes together with inserted live and deleted
                // ones.
                SuccessCount = noteDataDal.SuccessCount + noteDataDal.DelSuccessCount + noteDataDal.RepeatCount;

                LogMessager.WriteInfo("insert note data complete! result:" + ret);
                return ret;
            }
            else
                //Deleted Note Data:for Device
                if (_recoveryFormat == RecoveryFormat.DDTDevice)
                {
                    if (string.IsNullOrEmpty(CurrentBackupPath))
                    {
                        return false;
                    }
                    NoteDataDAL noteDataDal = (NoteDataDAL)RecoverDataDal;
                    NoteDeviceRecovery noteDevRecovery = new NoteDeviceRecovery(noteDataDal, SourceBackupPath, CurrentBackupPath);
                    bool ret = noteDevRecovery.InsertDeletedDataToDataBase();

                    SuccessCount = noteDataDal.SuccessCount + noteDataDal.DelSuccessCount + noteDataDal.RepeatCount;
                    LogMessager.WriteInfo("insert deleted note data complete! result:" + ret);
                    return ret;
                }
                else
                {
                    RecoveryCaches caches = RecoveryCaches.CreateInstence();
                    // If the export folder can't be prepared on the shared cache, the recovery
                    // ends with false before any note is read.
                    bool ret = caches.CreateRecoverExportPath(RecoveryDataEnum.Note);
                    if (!ret)
                    {
                        return false;
                    }
                    List<NoteModel> noteList = GetRecoverNoteData();
                    if (noteList == null || noteList.Count == 0)
                    {
                        LogMessager.WriteInfo("Recovery note data is null.");
                        return false;
                    }
                    // Progress counts notes only; the attachments copied below do not move
                    // CurrCount.
                    CurrCount = 0;
                    TotalCount = noteList.Count;
                    String fileExtendFormat = "";
                    DetailBaseRecovery noteDetRecovery = null;
                    // Attachments are copied first, so each one has AttachExportFilePath set
                    // before the note files are built. Their export calls
                    // CreateNoteAttachExportPath on the same shared cache, so the note export path
                    // is prepared again afterwards, before the note files ask for save paths.
                    if (!IsSkip)
                    {
                        RecoveryNoteAttachment(noteList);
                        caches.CreateRecoverExportPath(RecoveryDataEnum.Note); //redo path
                    }
                    // The extension and the formatter are chosen together, so the format decides
                    // both the file type and how each note becomes lines.
                    switch (_recoveryFormat)
                    {
                        case RecoveryFormat.HTML:
                            fileExtendFormat = ".html";
                            noteDetRecovery = new NoteHTMLRecovery();
                            break;
                        case RecoveryFormat.CSV:
                            fileExtendFormat = ".csv";
                            noteDetRecovery = new NoteCVSRecovery();
                            break;
                        case RecoveryFormat.TEXT:
                            fileExtendFormat = ".txt";
                            noteDetRecovery = new NoteTXTRecovery();
                            break;
                        default:
                            break;
                    }

                    noteDetRecovery.Culture = this.Culture;

                    foreach (NoteModel noteItem in noteList)
                    {
                        CheckSuspendThread();
                        if (IsSkip)
                        {
                            break;
                        }
                        string noteName = noteDetRecovery.GetFileName(noteItem);
                        if (string.IsNullOrEmpty(noteName))
                        {
                            noteName = "Unknown";
                        }
                        // Progress moves before the path and content checks, so notes dropped by
                        // continue still advance it.
                        CurrCount++;
                        OnRecoveryCountProgress();

                        string commonSavePath = caches.CommonSaveFilePath(noteName, fileExtendFormat, true);
                        if (string.IsNullOrEmpty(commonSavePath))
                        {
                            LogMessager.WriteInfo("Create file path is failed.");
                            continue;
                        }

                        List<string> dataList = noteDetRecovery.CreateDataContent(noteItem);

                        if (dataList == null)
                        {
                            LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                            continue;
                        }
                        // Unlike the contact VCF export, a full disk here also sets IsSkip, which
                        // stops any later loop that checks it. Other save errors are logged and
                        // the note counts as failed.
                        int arErr = RecoveryHelp.CommonSaveDataToFile(commonSavePath, dataList);
                        if (arErr != 0)
                        {
                            if (arErr == (int)Errors.kErrorDiskFull)
                            {
                                IsSkip = true;
                                OnDiskSpaceException();
                                break;
                            }
                            LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                        }
                        else
                        {
                            SuccessCount += 1;
                        }

                        dataList.Clear();
                        dataList = null;

                    }
                    // Notes never reached or not saved are failures: with 6 notes and 4 saved,
                    // starting from SuccessCount 0, FailureCount is 2.
                    FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
                }

            LogMessager.WriteInfo("-------Recovery note end--------");
            // The export branch returns true once the loop ends, whatever the per-note results;
            // the device branches return their own result above.
            return true;
        }

        /// <summary>
        /// save note attachment
        /// </summary>
        private void RecoveryNoteAttachment(List<NoteModel> noteList)
        {
            // Flattens the attachments of all notes, in note order, into one list. It exports them
            // with isInNote true and isCount false, so the note counters are left alone. Nothing
            // happens when no note has attachments.
            List<NoteAttachment> attList = null;
            if (noteList != null && noteList.Count > 0)
            {
                attList = new List<NoteAttachment>();
                foreach (NoteModel noteItem in noteList)
                {
                    List<NoteAttachment> itemAttList = noteItem.AttachmentList;
                    if (itemAttList != null && itemAttList.Count > 0)
                    {
                        foreach (NoteAttachment attTepm in itemAttList)
                        {
                            attList.Add(attTepm);
                        }
                    }
                }
            }

            if (attList != null && attList.Count > 0)
            {
                StartRecoveryAttachment(attList, true, false);
            }
        }

        /// <summary>
        /// Copies each attachment's backup file into the attachment export folder and records the
        /// new path on the attachment. With isCount true it also sets the counts: starting from
        /// SuccessCount 0, 4 attachments with one failed copy give TotalCount 4, SuccessCount 3 and
        /// FailureCount 1. It returns false only for an empty list or when the folder can't be
        /// made.
        /// </summary>
        public bool StartRecoveryAttachment(List<NoteAttachment> noteAttachList, bool isInNote, bool isCount)
        {
            if (noteAttachList == null || noteAttachList.Count == 0)
            {
                return false;
            }
            RecoveryCaches caches = RecoveryCaches.CreateInstence();
            bool isSucced = caches.CreateNoteAttachExportPath(RecoveryDataEnum.NoteAttach, isInNote);
            if (!isSucced)
            {
                return false;
            }

            foreach (NoteAttachment noteatt in noteAttachList)
            {
                
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }

                // The name is cleaned by CorrectFileName and stripped of its extension, falling
                // back to the whole cleaned name when that gives nothing; the extension is taken
                // from the raw FileName.
                string orginalFileName = Tools.CorrectFileName(noteatt.FileName);
                string fileName = Tools.TryGetFileNameWithoutExtension(orginalFileName);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = orginalFileName;
                }
                string fileExtension = Tools.TryGetExtension(noteatt.FileName);
                string commonSavePath = caches.CommonSaveFilePath(fileName, fileExtension, true);
                int err= Tools.TryCopyFile(noteatt.BackUpFilePath, commonSavePath);
                // A failed copy skips the attachment and leaves its AttachExportFilePath
                // unchanged; only a full disk stops the loop, sets IsSkip and raises the event.
                if (err != 0)
                {
                    if (err != (int)Errors.kErrorDiskFull)
                    {
                        continue;
                    }
                    IsSkip = true;
                    OnDiskSpaceException();
                    break;
                }

                noteatt.AttachExportFilePath = commonSavePath;
                if (isCount)
                {
                    SuccessCount++;
                }
            }
            if (isCount)
            {
                TotalCount = noteAttachList.Count;
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }
            return true;
        }

        public override void CleanCachesData()
        {
        }
    }
}
