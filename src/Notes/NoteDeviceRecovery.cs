/*
 * Merges selected Notes records from a source iPhone backup into a target backup, copies their
 * attachment files, and then updates the target's file index. MergeInsertDataToDataBase drives the
 * work in a fixed order. It sets the source version on the data layer, inserts the ids of intact
 * notes and their attachment rows, and then inserts the selected notes that are flagged deleted or
 * unreadable. Next it picks one of four attachment-copy routines by comparing the major versions
 * of the source backup and the target device against 10, and it finishes with UpdateManifest.
 * InsertDeletedDataToDataBase is shorter: it inserts only the selected entries of the data layer's
 * deleted list and then runs UpdateTargetManifest. The copy routines all start from the data
 * layer's attachmentIdentifierList. They read file records from Manifest.mbdb or from the data
 * layer's Manifest.db view, copy each missing file by its key, and then either rewrite
 * Manifest.mbdb or insert new rows into Manifest.db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RecoveryBLL.RecoveryData.Notes
{
    /// <summary>
    /// 备忘录业务处理类
    /// </summary>
    class NoteDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// 备忘录数据层
        /// </summary>
        private SqliteDAO.DeviceData.NoteDataDAL _noteDataDal;
        /// <summary>
        /// 备忘录域名
        /// </summary>
        private const string _noteDomainName = "AppDomainGroup-group.com.apple.notes";
        /// <summary>
        /// 恢复数据的来源备份路径
        /// </summary>
        private string _sourceBackupPath = "";
        /// <summary>
        /// 恢复数据的目标备份路径
        /// </summary>
        private string _currentBackupPath = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="noteDataDal">备忘录数据层</param>
        public NoteDeviceRecovery(SqliteDAO.DeviceData.NoteDataDAL noteDataDal)
        {
            // This constructor leaves both backup paths as empty strings.
            // MergeInsertDataToDataBase and InsertDeletedDataToDataBase check those paths and
            // return false when they are empty, so an instance built this way is useful only for
            // the three Get... queries.
            _noteDataDal = noteDataDal;
        }

        /// <summary>
        /// 带参构造函数
        /// </summary>
        /// <param name="noteDataDal"></param>
        /// <param name="sourceBackupPath">来源备份路径</param>
        /// <param name="currentBackupPath">目标备份路径</param>
        public NoteDeviceRecovery(SqliteDAO.DeviceData.NoteDataDAL noteDataDal, string sourceBackupPath, string currentBackupPath)
        {
            // Nothing is checked here; a null data layer or an empty path is detected later by the
            // entry points, which log and return false.
            _noteDataDal = noteDataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }

        /// <summary>
        /// 获取待恢复的备忘录数据正常数据
        /// </summary>
        /// <returns></returns>
        public List<int> GetRecoverDeviceNoteData()
        {
            // A missing data layer gives null rather than an empty list. MergeInsertDataToDataBase
            // checks the data layer before calling, so in that path it never sees this null.
            if (_noteDataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("NoteDataDAL is null.");
                return null;
            }
            // The result is a flat list that mixes primary keys from several tables: note rows,
            // attachment rows, media rows, preview rows and the preview table's rows.
            // InsertRecoverData receives it as a single list.
            List<int> returnList = new List<int>();
            // When the data layer has no add list, the method returns an empty list. The caller
            // treats an empty list the same way as null: it logs and skips the normal-data insert.
            if (_noteDataDal.AddNoteItemList != null)
            {
                foreach (SqliteDAO.Model.NoteModel note in _noteDataDal.AddNoteItemList)
                {
                    // Only a note that is selected, not flagged as deleted, and whose content was
                    // read counts as normal here. Every other selected note is picked up by
                    // GetRecoverDeletedDeviceNoteData, so the two sets split the selected notes
                    // without overlap. For example, a selected note with IsReadContent false goes
                    // to the deleted path and not here.
                    if ((note.IsSelected) && (!note.IsDeleteData) && (note.IsReadContent))
                    {
                        // Worked example: note row 5 has one attachment with RowID 12, MediaId 30,
                        // PreviewId 31 and PreviewRowList {40, 41}. The list gains 5, 12, 30, 31,
                        // 40, 41 in that order. Values are appended as found, with no duplicate
                        // removal.
                        returnList.Add(note.RowId);
                        if ((note.AttachmentList != null) && (note.AttachmentList.Count > 0))
                        {
                            //附件列表
                            foreach (SqliteDAO.Model.NoteAttachment attachment in note.AttachmentList)
                            {
                                //附件表主键
                                returnList.Add(attachment.RowID);
                                //媒体表主键
                                returnList.Add(attachment.MediaId);
                                //预览图主键
                                returnList.Add(attachment.PreviewId);
                                //遍历预览图表中的主键
                                if (attachment.PreviewRowList.Count > 0)
                                {
                                    // The rows of the preview table are appended in list order
                                    // after the attachment's own preview id.
                                    for (int i = 0; i < attachment.PreviewRowList.Count; i++)
                                    {
                                        returnList.Add(attachment.PreviewRowList[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // An empty list here means no selected note passed the filter above.
            return returnList;
        }

        /// <summary>
        /// 获取待恢复的备忘录数据异常数据
        /// </summary>
        /// <returns></returns>
        public List<SqliteDAO.Model.NoteModel> GetRecoverDeletedDeviceNoteData()
        {
            // This null check matches GetRecoverDeviceNoteData: a missing data layer gives null,
            // not an empty list.
            if (_noteDataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("NoteDataDAL is null.");
                return null;
            }
            //返回List
            List<SqliteDAO.Model.NoteModel> returnList = new List<SqliteDAO.Model.NoteModel>();
            if (_noteDataDal.AddNoteItemList != null)
            {
                // This selects notes that the user selected and that are either flagged deleted or
                // whose content could not be read. It is the complement, among selected notes, of
                // the filter in GetRecoverDeviceNoteData.
                List<SqliteDAO.Model.NoteModel> delList = _noteDataDal.AddNoteItemList.FindAll(n => (n.IsSelected) && ((n.IsDeleteData) || (!n.IsReadContent)));
                if (delList != null)
                {
                    foreach (SqliteDAO.Model.NoteModel note in delList)
                    {
                        // The matches are copied into a new list, so the caller holds a list
                        // object separate from the data layer's AddNoteItemList.
                        returnList.Add(note);
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// 获取目标备份中的异常数据
        /// </summary>
        /// <returns></returns>
        public List<SqliteDAO.Model.NoteModel> GetCurrentDeletedData()
        {
            // Unlike the two getters above, this one reads the data layer's deleted list, which
            // belongs to the target backup. It is used only by InsertDeletedDataToDataBase.
            if (_noteDataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("NoteDataDAL is null.");
                return null;
            }
            //返回列表
            List<SqliteDAO.Model.NoteModel> returnList = null;
            // If NoteDelItemList is null the result stays null rather than empty. The caller
            // checks for both null and zero count before inserting.
            if (_noteDataDal.NoteDelItemList != null)
            {
                // The only filter is the selection flag; deleted and read-content flags are not
                // checked for this list.
                returnList = _noteDataDal.NoteDelItemList.FindAll(n => (n.IsSelected));
            }
            return returnList;
        }

        /// <summary>
        /// 合并插入数据到备份
        /// </summary>
        /// <returns>插入成功返回true;否则返回false</returns>
        public override bool MergeInsertDataToDataBase()
        {
            //判断备忘录业务对象是否为空
            if (_noteDataDal == null)
            {
                // The data layer is checked first because every later step, including the version
                // setup, calls into it.
                ToolsBag.SysLog.LogMessager.WriteInfo("NoteDataDAL is null.");
                return false;
            }
            //判断目录文件夹路径是否为空
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                // Both the source path and the target path must be non-empty. The same message is
                // logged whichever one is missing.
                ToolsBag.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            #region 设置版本号

            //根据备份版本设置_sourceVersionID值
            ToolsBag.Tool.InfoHelpSingle info = ToolsBag.Tool.InfoHelpSingle.CreateInstence();
            // The source version is set on the data layer before any insert runs below. For a
            // regular backup the data layer reads the version from the source backup folder. For
            // the IsiCloud9Backup case it copies BackupiOSVersion from the shared info instead.
            if (!info.IsiCloud9Backup)
            {
                _noteDataDal.GetSourceBackupInfo(info.BackupiOSVersion, _sourceBackupPath);
            }
            else
            {
                _noteDataDal._sourceVersion = info.BackupiOSVersion;
            }
            #endregion

            //1.数据处理及插入到数据库
            try
            {
                // Normal notes are inserted before deleted ones. An exception in either insert
                // returns false at once, so no attachment is copied and the index is not updated.
                List<int> getPri = GetRecoverDeviceNoteData();
                if ((getPri != null) && (getPri.Count > 0))
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge Note start");
                    // InsertRecoverData receives the flat id list built by
                    // GetRecoverDeviceNoteData. The attachment routines below read
                    // attachmentIdentifierList from the data layer after this point.
                    _noteDataDal.InsertRecoverData(getPri);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge Note finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery note is null.");
                }

                //获取删除的备忘录数据
                List<SqliteDAO.Model.NoteModel> delNoteList = GetRecoverDeletedDeviceNoteData();
                // A null or empty list only logs; the method goes on to the attachment and index
                // steps either way.
                if ((delNoteList != null) && (delNoteList.Count > 0))
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge Note delete data start");
                    _noteDataDal.InsertRecovertDeletedData(delNoteList);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge Note delete data finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery delete note is null.");
                }
            }
            catch (Exception ex)
            {
                // ToString records the exception type, message and stack trace in the log, not
                // just the message.
                ToolsBag.SysLog.LogMessager.WriteInfo("Insert note data Failed. Message:" + ex.ToString());
                return false;
            }

            //2.处理媒体和预览图
            if ((info.BackupiOSVersion.Major < 10) && (info.IOSVersion.Major < 10))
            {
                // Both sides below 10: source and target are read as Manifest.mbdb, and files sit
                // flat in the backup root.
                if (_noteDataDal.attachmentIdentifierList.Count > 0)
                {
                    TransferNoteAttachement();
                }
            }
            else if ((info.BackupiOSVersion.Major >= 10) && (info.IOSVersion.Major < 10))
            {
                // Source at 10 or above, target below 10: the source is read through Manifest.db,
                // and the target's Manifest.mbdb is rewritten.
                if (_noteDataDal.attachmentIdentifierList.Count > 0)
                {
                    TransferAttachmentHightToLow();
                }
            }
            else if ((info.BackupiOSVersion.Major < 10) && (info.IOSVersion.Major >= 10))
            {
                // Source below 10, target at 10 or above: the source is read from Manifest.mbdb,
                // and the target gets new Manifest.db rows.
                if (_noteDataDal.attachmentIdentifierList.Count > 0)
                {
                    TransferAttachmentLowToHight();
                }
            }
            else if ((info.BackupiOSVersion.Major >= 10) && (info.IOSVersion.Major >= 10))
            {
                // Both at 10 or above: both sides are read through the data layer's Manifest.db
                // view, filtered to the notes domain.
                if (_noteDataDal.attachmentIdentifierList.Count > 0)
                {
                    TransferAttachmentHightToHight();
                }
            }

            //3.更新数据库
            return UpdateManifest();
        }

        /// <summary>
        /// 低版本向低版本备份传附件
        /// </summary>
        private void TransferNoteAttachement()
        {
            //1.所有媒体和预览图的路径
            List<string> noteMedias = _noteDataDal.attachmentIdentifierList;

            //2.检查路径
            ToolsBag.SysLog.LogMessager.WriteInfo("-----Step-----:Merge Note copy attachement files");
            // itemAttrs gathers the keys of files that were missing in the target and were sent to
            // copy. If it stays empty, Manifest.mbdb is not rewritten at all.
            List<string> itemAttrs = new List<string>();
            if ((noteMedias == null) || (noteMedias.Count == 0))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            //3.mbdb items
            ToolsBag.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            // Both indexes are parsed in full. A null from either read ends the method before any
            // file is touched.
            List<ToolsBag.BackupTools.MBFileRecord> backupItemList = ToolsBag.BackupTools.mbdb.ReadMBDB(_sourceBackupPath);
            ToolsBag.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<ToolsBag.BackupTools.MBFileRecord> targeBackupItemList = ToolsBag.BackupTools.mbdb.ReadMBDB(_currentBackupPath);

            //4.读取mbdb失败，return
            if (backupItemList == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (targeBackupItemList == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            //5.获取数据库中记录的文件路径，更新路径
            List<string> itemAttrNewList = new List<string>();
            try
            {
                // Every attachment identifier passes through GetUniquePath into itemAttrNewList.
                // Any exception abandons the whole copy, and nothing is written.
                foreach (string itemAttr in noteMedias)
                {
                    GetUniquePath(itemAttrNewList, itemAttr, true);
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            //6.获取备份中路径
            List<string> backupPathList = new List<string>();
            foreach (ToolsBag.BackupTools.MBFileRecord item in backupItemList)
            {
                backupPathList.Add(item.key);
            }

            //7.循环路径
            List<string> itemPathList = itemAttrNewList.OrderBy(p => p).ToList<string>();
            foreach (string itemPath in itemPathList)
            {
                // In this old-format case a source record matches only when its path equals the
                // attachment path exactly and its domain is the notes domain.
                List<ToolsBag.BackupTools.MBFileRecord> list = backupItemList.FindAll(p => (itemPath == p.Path) && ((p.Domain == _noteDomainName)));
                if ((list == null) || (list.Count == 0))
                {
                    continue;
                }
                else
                {
                    foreach (ToolsBag.BackupTools.MBFileRecord fileRecord in list)
                    {
                        if (fileRecord != null)
                        {
                            // In this layout a file is stored directly in the backup root under
                            // its key, so the source and target file names are the same key.
                            string sourcePath = System.IO.Path.Combine(_sourceBackupPath, fileRecord.key);
                            string currentPath = System.IO.Path.Combine(_currentBackupPath, fileRecord.key);
                            //目标备份目录不存在
                            if (!System.IO.File.Exists(currentPath))
                            {
                                //将待添加数据加入列表
                                if (!itemAttrs.Contains(fileRecord.key))
                                {
                                    // The key is recorded only once, even when several records
                                    // share it.
                                    itemAttrs.Add(fileRecord.key);
                                }
                                //判读manifest.mbdb中是否存在此条记录
                                if (targeBackupItemList.Find(t => (t.Path == fileRecord.Path) && (t.Domain == fileRecord.Domain)) == null)
                                {
                                    // A source record is appended to the target index only when
                                    // the target has no record with the same path and domain. This
                                    // keeps repeated merges from adding duplicate index entries.
                                    targeBackupItemList.Add(fileRecord);
                                }
                                // The file is copied only when the target lacks it. A disk-full
                                // result breaks out of the loop over this path's records, and the
                                // outer loop then moves on to the next path.
                                int resultFlag = ToolsBag.Tool.Tools.TryCopyFile(sourcePath, currentPath);
                                if (resultFlag == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //更新MBDB
            if (itemAttrs.Count > 0)
            {
                //修改解析Manifest.mbdb中的记录
                List<ToolsBag.BackupTools.MBFileRecord> infoList = targeBackupItemList.FindAll(t => t.Domain == _noteDomainName && (t.Path.Contains("Media") || t.Path.Contains("Previews"))).OrderBy(s => s.Path).ToList<ToolsBag.BackupTools.MBFileRecord>();
                // Every notes-domain record whose path contains Media or Previews is taken out of
                // the list and later put back at the end in path order. Its hash is recomputed
                // from the target file when that file exists.
                for (int i = 0; i < infoList.Count; i++)
                {
                    targeBackupItemList.Remove(infoList[i]);
                }

                // If this fails partway, the index is not written, so it keeps the records it had.
                try
                {
                    foreach (ToolsBag.BackupTools.MBFileRecord record in infoList)
                    {
                        string _filePath = System.IO.Path.Combine(_currentBackupPath, record.key);
                        if (System.IO.File.Exists(_filePath))
                        {
                            // UpdateMBDBContentFileInfo is given the record and the target file.
                            // The record's DataHash is replaced only when the returned hash
                            // differs.
                            string _fileDataHash = ToolsBag.BackupTools.mbdb.UpdateMBDBContentFileInfo(_filePath, record);
                            if (record.DataHash != _fileDataHash)
                            {
                                record.DataHash = _fileDataHash;
                            }
                        }

                        // A record is added back only when no remaining record has the same key,
                        // so a key present twice is not doubled.
                        if (targeBackupItemList.Find(t => (t.key == record.key)) == null)
                        {
                            targeBackupItemList.Add(record);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + ex.ToString());
                    return;
                }

                //写入MBDB
                WriteNewBackupItemMbdbFiles(targeBackupItemList, _currentBackupPath);
            }
        }

        /// <summary>
        /// 低版本向高版本备份传附件
        /// </summary>
        private void TransferAttachmentLowToHight()
        {
            //1.所有媒体和预览图的路径
            List<string> noteMedias = _noteDataDal.attachmentIdentifierList;

            //2.检查路径
            ToolsBag.SysLog.LogMessager.WriteInfo("-----Step-----:Merge Note copy attachement files");
            // An empty or missing identifier list means there is nothing to copy. The method
            // returns before reading either backup.
            if ((noteMedias == null) || (noteMedias.Count == 0))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            //3.获取Manifest.mbdb和Manifest.db中数据
            List<ToolsBag.BackupTools.MBFileRecord> backupItemList = null;
            List<ToolsBag.BackupTools.MBFileRecord> targeBackupItemList = null;
            try
            {
                //从Manifest.mbdb中获取记录
                ToolsBag.SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
                // The source is an old backup read from Manifest.mbdb. The target index comes from
                // the data layer's Manifest.db view, limited to the notes domain. An exception
                // while reading either one returns without changes.
                backupItemList = ToolsBag.BackupTools.mbdb.ReadMBDB(_sourceBackupPath);

                //从Manifest.db中读取记录
                targeBackupItemList = _noteDataDal.CreateManifestMBDBObject(_currentBackupPath, _noteDomainName);
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("get MBFileRecord object exception." + ex.Message);
                return;
            }

            //转换为Manifest.db对象后用于guid生成plist文件时
            List<ToolsBag.BackupTools.MBFileRecord> manifestDBTrans = new List<ToolsBag.BackupTools.MBFileRecord>();

            //4.读取mbdb失败，return
            if (backupItemList == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            // A source index with no records ends the routine, just as a null one does.
            if (backupItemList.Count == 0)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            //5.获取数据库中记录的文件路径，更新路径
            List<string> itemAttrNewList = new List<string>();
            try
            {
                foreach (string itemAttr in noteMedias)
                {
                    GetUniquePath(itemAttrNewList, itemAttr, true);
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            //6.特殊需求处理
            bool isMoreThanVersion13 = ToolsBag.Tool.InfoHelpSingle.CreateInstence().IOSVersion.Major >= 13;
            //diff between 1.3 (not contains LocalAccount) and 1.5 (contains LocalAccount)
            if (isMoreThanVersion13)
            {
                // For a target at 13 or above, folder records for Accounts and
                // Accounts/LocalAccount are created only when missing from the target index. They
                // go into manifestDBTrans so they are inserted together with the file rows. If
                // either one cannot be built, the routine returns before copying anything.
                ToolsBag.BackupTools.MBFileRecord accountRecord = targeBackupItemList.Find(t => (t.Path == "Accounts") && (t.Domain == _noteDomainName));
                if (accountRecord == null)
                {
                    accountRecord = CreateOneNoteRecord("Accounts");
                    if (accountRecord != null)
                    {
                        manifestDBTrans.Add(accountRecord);
                    }
                    else
                    {
                        ToolsBag.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts.");
                        return;
                    }
                }
                ToolsBag.BackupTools.MBFileRecord localAccountRecord = targeBackupItemList.Find(t => (t.Path == "Accounts/LocalAccount") && (t.Domain == _noteDomainName));
                if (localAccountRecord == null)
                {
                    localAccountRecord = CreateOneNoteRecord("Accounts/LocalAccount");
                    if (localAccountRecord != null)
                    {
                        manifestDBTrans.Add(localAccountRecord);
                    }
                    else
                    {
                        ToolsBag.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts/LocalAccount.");
                        return;
                    }
                }
            }

            //7.排序
            List<string> itemAttrNewListSorted = itemAttrNewList.OrderBy(p => p).ToList<string>();

            //8.如果Manifest.db不存在，则返回
            if (!System.IO.File.Exists(System.IO.Path.Combine(_currentBackupPath, "Manifest.db")))
            {
                // Without a Manifest.db in the target there is nowhere to insert rows, so the
                // routine returns without copying files. Any folder records built above are
                // dropped.
                return;
            }

            //9.循环路径处理
            foreach (string itemPath in itemAttrNewListSorted)
            {
                // Source paths come from an old backup, so they are matched exactly against the
                // attachment path within the notes domain.
                List<ToolsBag.BackupTools.MBFileRecord> list = backupItemList.FindAll(p => (itemPath == p.Path) && ((p.Domain == _noteDomainName)));
                if ((list == null) || (list.Count == 0))
                {
                    continue;
                }
                //文件存在，生成Guid
                else
                {
                    foreach (ToolsBag.BackupTools.MBFileRecord fileRecord in list)
                    {
                        if (fileRecord != null)
                        {
                            //1.先获取plist文件路径
                            string plistFilePath = itemPath;
                            if (isMoreThanVersion13)
                            {
                                // On a target at 13 or above, the file's index path gains the
                                // account prefix. For example, an itemPath of Media/A becomes
                                // Accounts/LocalAccount/Media/A.
                                plistFilePath = "Accounts/LocalAccount/" + plistFilePath;
                            }
                            //2.判断此路径是否在记录中
                            string sourcePath = System.IO.Path.Combine(_sourceBackupPath, fileRecord.key);
                            bool addFlag = false;
                            //将待添加数据加入列表
                            if (targeBackupItemList.Find(t => (t.Path == plistFilePath) && (t.Domain == fileRecord.Domain)) == null)
                            {
                                // If the target already has a record at plistFilePath, addFlag
                                // stays false: the file may still be copied, but no index row is
                                // added. For a target below 13, a missing record is added
                                // unchanged. For 13 or above, it is added only if the key rewrite
                                // and the new plist bytes both succeed.
                                addFlag = true;
                                //13版备份，收录多余的Data中的文件不修改
                                if (isMoreThanVersion13)
                                {
                                    addFlag = false;
                                    //更新为备忘录表中的路径 更新key值  已经更新Path
                                    if (UpdateFileRecordValue_1(fileRecord, plistFilePath))
                                    {
                                        // The three time fields of the rewritten record are all
                                        // set to the same current time value before its index
                                        // bytes are built from it.
                                        int currentTime = (int)ToolsBag.Tool.Tools.ConvertCurrentToLowTime();
                                        fileRecord.aTimeSpan = currentTime;
                                        fileRecord.bTimeSpan = currentTime;
                                        fileRecord.cTimeSpan = currentTime;
                                        //更新manifest.db的索引
                                        byte[] _fileByte = _noteDataDal?.CreateNoteManifestFileBytes(fileRecord, System.IO.File.Exists(sourcePath));
                                        // A null result from the data layer, or a null data layer,
                                        // leaves addFlag false, so the file is copied without an
                                        // index row.
                                        if (_fileByte != null)
                                        {
                                            fileRecord.fileByte = _fileByte;
                                            addFlag = true;
                                        }
                                    }
                                }
                            }
                            // Newer backups keep each file in a subfolder named after the first
                            // two characters of its key. Here the key may be the rewritten one, so
                            // the file lands under its new name.
                            string currentPath = System.IO.Path.Combine(System.IO.Path.Combine(_currentBackupPath, fileRecord.key.Substring(0, 2)), fileRecord.key);
                            //目标备份目录不存在
                            if (!System.IO.File.Exists(currentPath))
                            {
                                if (addFlag)
                                {
                                    // Only records whose file is actually missing in the target
                                    // are queued for insertion, so an existing file never gets a
                                    // second row.
                                    manifestDBTrans.Add(fileRecord);
                                }
                                // A disk-full result breaks out of the loop over this path's
                                // records only; the remaining paths are still tried.
                                int resultFlag = ToolsBag.Tool.Tools.TryCopyFile(sourcePath, currentPath);
                                if (resultFlag == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                                {
                                    break;
                                }
                            }
                        }

                    }
                }
            }

            //更新Manifest.db
            try
            {
                // All collected rows, folder records included, are inserted in a single call at
                // the end. A failure is logged, and the routine ends without retrying.
                _noteDataDal.InsertManifestDB(_currentBackupPath, manifestDBTrans);
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// 高版本向低版本传附件
        /// </summary>
        private void TransferAttachmentHightToLow()
        {
            //1.所有媒体和预览图的路径
            List<string> noteMedias = _noteDataDal.attachmentIdentifierList;

            //2.检查路径
            ToolsBag.SysLog.LogMessager.WriteInfo("-----Step-----:Merge Note copy attachement files");
            // With no attachment identifiers the routine returns before reading the target's
            // Manifest.mbdb.
            if ((noteMedias == null) || (noteMedias.Count == 0))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            //3.读取MBDB
            ToolsBag.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            // The target is an old backup, so its whole Manifest.mbdb is parsed and later
            // rewritten with the added records.
            List<ToolsBag.BackupTools.MBFileRecord> targeBackupItemList = ToolsBag.BackupTools.mbdb.ReadMBDB(_currentBackupPath);

            //4.读取Manifest.mbdb失败，提示返回
            if (targeBackupItemList == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            #region 更新路径
            //5.获取数据库中记录的文件路径，更新路径
            List<ToolsBag.BackupTools.MBFileRecord> backupItemList = null;
            List<string> itemAttrNewList = new List<string>();
            try
            {
                foreach (string itemAttr in noteMedias)
                {
                    GetUniquePath(itemAttrNewList, itemAttr, true);
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }
            //6.从Manifest.db中读取记录
            backupItemList = _noteDataDal.CreateManifestMBDBObject(_sourceBackupPath, _noteDomainName);

            // The source index comes from the newer backup's Manifest.db view of the notes domain.
            // A null or empty result stops the routine after the target was read but before
            // anything is copied.
            if (backupItemList == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (backupItemList.Count == 0)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            #endregion

            //7.transfer files
            if ((backupItemList != null) && (backupItemList.Count > 0))
            {
                // When the source backup is at 13 or above, its records may carry account folders
                // in their paths. Those records are rewritten to the plain attachment path before
                // being added to the old-format target.
                bool isFrom13ToLow = ToolsBag.Tool.InfoHelpSingle.CreateInstence().BackupiOSVersion.Major >= 13;
                //遍历文件寻找满足条件的进行
                List<string> itemAttrNewListSorted = itemAttrNewList.OrderBy(p => p).ToList<string>();
                foreach (string itemPath in itemAttrNewListSorted)
                {
                    //通过域名和文件名获取备份中的记录
                    List<ToolsBag.BackupTools.MBFileRecord> list = backupItemList.FindAll(p => (!string.IsNullOrEmpty(p.Path)) && (p.Path.EndsWith(itemPath)) && ((p.Domain == _noteDomainName)));
                    // EndsWith is used instead of equality so that a source record whose path has
                    // extra leading folders still matches the shorter attachment path.
                    if ((list == null) || (list.Count == 0))
                    {
                        continue;
                    }
                    else
                    {
                        foreach (ToolsBag.BackupTools.MBFileRecord fileRecord in list)
                        {
                            if (fileRecord != null)
                            {
                                //1.获取文件路径
                                string sourcePath = System.IO.Path.Combine(System.IO.Path.Combine(_sourceBackupPath, fileRecord.key.Substring(0,2)), fileRecord.key);
                                //2.判断此路径是否在记录中
                                bool addFlag = false;
                                // The source file path was built from the original key in its
                                // two-character subfolder before any rewrite. The target check
                                // uses the plain itemPath, which is the path an old-format index
                                // stores.
                                if (targeBackupItemList.Find(t => (t.Path == itemPath) && (t.Domain == fileRecord.Domain)) == null)
                                {
                                    addFlag = true;
                                    if (isFrom13ToLow)
                                    {
                                        addFlag = false;
                                        //将路径处理为高版本路径
                                        if (UpdateFileRecordValue_1(fileRecord, itemPath))
                                        {
                                            addFlag = true;
                                        }
                                    }
                                }
                                //3.文件路径
                                string currentPath = System.IO.Path.Combine(_currentBackupPath, fileRecord.key);
                                //目标备份目录中不存在
                                if (!System.IO.File.Exists(currentPath))
                                {
                                    //待添加到MB列表
                                    if (addFlag)
                                    {
                                        // The record goes into the in-memory target list only when
                                        // its file was missing in the target. The list is written
                                        // back to Manifest.mbdb after the loop.
                                        targeBackupItemList.Add(fileRecord);
                                    }
                                    // A disk-full result breaks out of the loop over this path's
                                    // records; the outer loop over paths continues.
                                    int resultFlag = ToolsBag.Tool.Tools.TryCopyFile(sourcePath, currentPath);
                                    if (resultFlag == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                                    {
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
            }

            //更新MBDB
            if (noteMedias.Count > 0)
            {
                //修改解析Manifest.mbdb中的记录
                List<ToolsBag.BackupTools.MBFileRecord> infoList = targeBackupItemList.FindAll(t => t.Domain == _noteDomainName && (t.Path.Contains("Media") || t.Path.Contains("Previews"))).OrderBy(s => s.Path).ToList<ToolsBag.BackupTools.MBFileRecord>();
                // The rewrite runs whenever identifiers exist, even if nothing was copied.
                // Notes-domain Media and Previews records are moved to the end in path order, with
                // hashes refreshed from target files that exist.
                for (int i = 0; i < infoList.Count; i++)
                {
                    targeBackupItemList.Remove(infoList[i]);
                }

                try
                {
                    foreach (ToolsBag.BackupTools.MBFileRecord record in infoList)
                    {
                        string _filePath = System.IO.Path.Combine(_currentBackupPath, record.key);
                        if (System.IO.File.Exists(_filePath))
                        {
                            // UpdateMBDBContentFileInfo computes the hash from the file now in the
                            // target root, so a newly copied file gets a hash matching its
                            // content.
                            string _fileDataHash = ToolsBag.BackupTools.mbdb.UpdateMBDBContentFileInfo(_filePath, record);
                            if (record.DataHash != _fileDataHash)
                            {
                                record.DataHash = _fileDataHash;
                            }
                        }

                        // A record is put back only when no record with the same key remains in
                        // the list.
                        if (targeBackupItemList.Find(t => (t.key == record.key)) == null)
                        {
                            targeBackupItemList.Add(record);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + ex.ToString());
                    return;
                }

                //写入MBDB
                WriteNewBackupItemMbdbFiles(targeBackupItemList, _currentBackupPath);
            }
        }

        /// <summary>
        /// 传高版本到高版本
        /// </summary>
        private void TransferAttachmentHightToHight()
        {
            //1.所有媒体和预览图的路径
            List<string> noteMedias = _noteDataDal.attachmentIdentifierList;

            //2.检查路径
            ToolsBag.SysLog.LogMessager.WriteInfo("-----Step-----:Merge Note copy attachement files");
            // An empty identifier list ends the routine before either Manifest.db view is loaded.
            if ((noteMedias == null) || (noteMedias.Count == 0))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            //3.获取Manifest.mbdb和Manifest.db中数据
            ToolsBag.SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            #region 获取平台
            // The shared info supplies both the source backup version and the target device
            // version used by the flags below.
            ToolsBag.Tool.InfoHelpSingle iosInfo = ToolsBag.Tool.InfoHelpSingle.CreateInstence();
            #endregion
            //inserted data name list
            List<ToolsBag.BackupTools.MBFileRecord> manifestDBTrans = new List<ToolsBag.BackupTools.MBFileRecord>();
            #region 7.0版本的目标获取及文件为空，则返回
            //7.0版本及以上的手机备份，读取策略
            List<ToolsBag.BackupTools.MBFileRecord> targeBackupItemList = _noteDataDal.CreateManifestMBDBObject(_currentBackupPath, _noteDomainName);

            #endregion
            //4.读取Manifest.mbdb失败，提示返回
            if (targeBackupItemList == null)
            {
                // A null target view ends the routine before the source is read.
                ToolsBag.SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            #region 来源
            //6.从Manifest.db中读取记录
            List<ToolsBag.BackupTools.MBFileRecord> backupItemList = null;

            //7.0版本及以上的手机备份，读取策略
            backupItemList = _noteDataDal.CreateManifestMBDBObject(_sourceBackupPath, _noteDomainName);

            // A missing or empty source view of the notes domain ends the routine with nothing
            // copied.
            if (backupItemList == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (backupItemList.Count == 0)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            #endregion

            // isFrom13To13 is true when the source backup is at 13 or above; isTo13 is true when
            // the target device is. Their combination decides the path layout for each record
            // below.
            bool isFrom13To13 = iosInfo.BackupiOSVersion.Major >= 13;
            bool isTo13 = iosInfo.IOSVersion.Major >= 13;

            #region ##1片断
            //diff between 1.3 (not contains LocalAccount) and 1.5 (contains LocalAccount)
            if (!isFrom13To13 && isTo13)
            {
                // Folder records are created only when moving from below 13 to 13 or above, the
                // case where files gain the LocalAccount prefix. A failure to create either one
                // aborts before any copy.
                ToolsBag.BackupTools.MBFileRecord accountRecord = targeBackupItemList.Find(t => (t.Path == "Accounts") && (t.Domain == _noteDomainName));
                if (accountRecord == null)
                {
                    accountRecord = CreateOneNoteRecord("Accounts");
                    if (accountRecord != null)
                    {
                        manifestDBTrans.Add(accountRecord);
                    }
                    else
                    {
                        ToolsBag.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts.");
                        return;
                    }
                }
                ToolsBag.BackupTools.MBFileRecord localAccountRecord = targeBackupItemList.Find(t => (t.Path == "Accounts/LocalAccount") && (t.Domain == _noteDomainName));
                if (localAccountRecord == null)
                {
                    localAccountRecord = CreateOneNoteRecord("Accounts/LocalAccount");
                    if (localAccountRecord != null)
                    {
                        manifestDBTrans.Add(localAccountRecord);
                    }
                    else
                    {
                        ToolsBag.SysLog.LogMessager.WriteInfo("NoteRecoverDetail CreateOneNoteRecord Failed. Path is Accounts/LocalAccount.");
                        return;
                    }
                }
            }
            #endregion

            if (isFrom13To13 && isTo13)
            {
                // When both sides are at 13 or above, every notes-domain source folder path
                // starting with Accounts and ending in Previews or Media adds its parent folder to
                // noteMedias. For example, Accounts/LocalAccount/Media adds Accounts/LocalAccount.
                // noteMedias is the data layer's own list, so these additions stay in it after
                // this call.
                foreach (ToolsBag.BackupTools.MBFileRecord manifestItem in backupItemList)
                {
                    if ((!string.IsNullOrEmpty(manifestItem.Path)) && (manifestItem.Path.StartsWith("Accounts")))
                    {
                        if ((manifestItem.Path.EndsWith("Previews")) || (manifestItem.Path.EndsWith("Media")))
                        {
                            if (manifestItem.Path.Contains("/"))
                            {
                                // The split is at the last slash, so only the final segment (Media
                                // or Previews) is dropped.
                                int count = manifestItem.Path.LastIndexOf('/');
                                string _front = manifestItem.Path.Substring(0, count);
                                // Each parent folder is added only once, even when several Media
                                // and Previews paths share it.
                                if (!noteMedias.Contains(_front))
                                {
                                    noteMedias.Add(_front);
                                }
                            }
                        }
                    }
                }
            }

            //5.获取数据库中记录的文件路径，更新路径
            List<string> itemAttrNewList = new List<string>();
            try
            {
                // Any exception from GetUniquePath abandons the routine before anything is copied
                // or inserted.
                foreach (string itemAttr in noteMedias)
                {
                    GetUniquePath(itemAttrNewList, itemAttr, true);
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            //7.循环路径寻找满足的条件进行替换
            List<string> itemPathListSorted = itemAttrNewList.OrderBy(p => p).ToList<string>();
            // Sorting fixes the order in which files are copied and rows are queued.
            foreach (string itemPath in itemPathListSorted)
            {
                // Source records match by suffix within the notes domain, so prefixed source paths
                // such as account folders still match the attachment path.
                List<ToolsBag.BackupTools.MBFileRecord> list = backupItemList.FindAll(p => (!string.IsNullOrEmpty(p.Path)) && (p.Path.EndsWith(itemPath)) && ((p.Domain == _noteDomainName)));
                if ((list == null) || (list.Count == 0))
                {
                    continue;
                }
                //文件存在，生成Guid
                else
                {
                    foreach (ToolsBag.BackupTools.MBFileRecord fileRecord in list)
                    {
                        if (fileRecord != null)
                        {
                            //1.先获取plist文件路径
                            string plistFilePath = itemPath;
                            // There are three layouts. From below 13 to 13 or above, the path gets
                            // the Accounts/LocalAccount/ prefix. When both are at 13 or above, the
                            // source record's own path is kept. Otherwise itemPath is used as is.
                            if (!isFrom13To13 && isTo13)
                            {
                                plistFilePath = "Accounts/LocalAccount/" + itemPath;
                            }
                            else if (isFrom13To13 && isTo13)
                            {
                                plistFilePath = fileRecord.Path;
                            }
                            //2.判断此路径是否在记录中
                            string sourcePath = System.IO.Path.Combine(System.IO.Path.Combine(_sourceBackupPath, fileRecord.key.Substring(0, 2)), fileRecord.key);
                            // The source file name above was built from the key before any
                            // rewrite. The target check uses plistFilePath, so an existing target
                            // record stops the row from being added, though the file may still be
                            // copied.
                            bool addFlag = false;
                            //将待添加数据加入列表
                            if (targeBackupItemList.Find(t => (t.Path == plistFilePath) && (t.Domain == fileRecord.Domain)) == null)
                            {
                                addFlag = true;
                                // When both sides are at 13 or above, a missing record is added
                                // unchanged. In every other case the key and path are rewritten
                                // first, and the plist bytes are then patched from the original
                                // path. The row is added only if both steps succeed.
                                if (!(isFrom13To13 && isTo13))
                                {
                                    addFlag = false;
                                    string originalFilePath = fileRecord.Path;
                                    //更新为备忘录表中的路径 更新key值  已经更新Path
                                    if (UpdateFileRecordValue_1(fileRecord, plistFilePath))
                                    {
                                        // originalFilePath was saved before
                                        // UpdateFileRecordValue_1 changed the record's path.
                                        // UpdateFileRecordValue_2 needs that old path to find the
                                        // string inside fileByte.
                                        if (UpdateFileRecordValue_2(fileRecord, originalFilePath))
                                        {
                                                addFlag = true;
                                        }
                                    }
                                }
                            }
                            // The target file name uses the possibly rewritten key, inside the
                            // subfolder named by its first two characters.
                            string currentPath = System.IO.Path.Combine(System.IO.Path.Combine(_currentBackupPath, fileRecord.key.Substring(0, 2)), fileRecord.key);
                            //目标备份目录不存在
                            if (!System.IO.File.Exists(currentPath))
                            {
                                if (addFlag)
                                {
                                    manifestDBTrans.Add(fileRecord);
                                }
                                // A disk-full result breaks out of the loop over this path's
                                // records; later paths are still processed.
                                int resultFlag = ToolsBag.Tool.Tools.TryCopyFile(sourcePath, currentPath);
                                if (resultFlag == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                                {
                                    break;
                                }
                            }
                        }

                    }
                }
            }

            //更新Manifest.db
            try
            {
                // Unlike TransferAttachmentLowToHight, the insert is skipped when there are no
                // rows. A failure is only logged.
                if (manifestDBTrans.Count > 0)
                {
                    _noteDataDal.InsertManifestDB(_currentBackupPath, manifestDBTrans);
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Transfer note attachment failed.Message:" + ex.ToString());
            }
        }

        /// <summary>
        /// 插入删除的数据到数据库
        /// </summary>
        /// <returns>成功返回true;否则返回false</returns>
        public override bool InsertDeletedDataToDataBase()
        {
            //判断备忘录业务对象是否为空
            if (_noteDataDal == null)
            {
                // This entry point needs only the data layer and the target path; the source path
                // is never used.
                ToolsBag.SysLog.LogMessager.WriteInfo("NoteDataDAL is null.");
                return false;
            }
            //判断目标备份目录是否为空
            if (string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // A failed insert is logged and returns false before the index is refreshed.
            try
            {
                //获取删除的备忘录数据
                List<SqliteDAO.Model.NoteModel> delNoteList = GetCurrentDeletedData();
                // A null or empty list only logs, and the index refresh still runs. Only an
                // exception from the insert returns false before UpdateTargetManifest.
                if ((delNoteList != null) && (delNoteList.Count > 0))
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Insert Note delete data start");
                    _noteDataDal.InsertRecovertDeletedData(delNoteList);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Insert Note delete data finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery delete note is null.");
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Insert note data Failed. Message:" + ex.ToString());
                return false;
            }

            //处理数据库
            return UpdateTargetManifest();
        }

        /// <summary>
        /// 更新MBDB
        /// </summary>
        private bool UpdateManifest()
        {
            // The shared info is needed because the source backup's layout is chosen by
            // BackupiOSVersion, while the target's is chosen by the data layer's isOverTenVersion.
            ToolsBag.Tool.InfoHelpSingle info = ToolsBag.Tool.InfoHelpSingle.CreateInstence();
            try
            {
                // With an empty target path nothing is done, and the method still returns true.
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string _manifestDBFile = "";
                    string _manifestDBKeyPath = "";

                    //1. 原始数据Manifest.db
                    //1.1 获取Manifest.db文件的key表名
                    if (_noteDataDal.isOverTenVersion)//10.x
                    {
                        // In a newer backup the database file sits in a subfolder named after the
                        // first two characters of its key. For a key beginning with XY, the file
                        // is <target>/XY/<key>.
                        string _keyPath = _noteDataDal.dbKeyName.Substring(0, 2);
                        _manifestDBKeyPath = System.IO.Path.Combine(_currentBackupPath, _keyPath);
                        _manifestDBFile = System.IO.Path.Combine(_manifestDBKeyPath, _noteDataDal.dbKeyName);
                    }
                    else //10.x以下
                    {
                        // In an older backup the database file sits directly in the backup root
                        // under its key.
                        _manifestDBKeyPath = _currentBackupPath;
                        _manifestDBFile = System.IO.Path.Combine(_currentBackupPath, _noteDataDal.dbKeyName);
                    }
                    //1.3 替换备份中的数据文件
                    if (System.IO.File.Exists(_noteDataDal.dbPath))
                    {
                        // The working copy at dbPath replaces the file in the backup. The old file
                        // is deleted first and the copy runs only if deletion succeeded, because
                        // FileInfo.CopyTo without an overwrite flag throws when the destination
                        // exists.
                        System.IO.FileInfo manifestDBFileInfo = new System.IO.FileInfo(_noteDataDal.dbPath);
                        if (ToolsBag.Tool.Tools.TryDeleteFile(_manifestDBFile))
                        {
                            manifestDBFileInfo.CopyTo(_manifestDBFile);
                        }
                    }
                    //2. 来源备份+保留文件
                    string _sourceManifestDBKeyPath = "";
                    //2.1 获取Manifest.db文件的key表名
                    if (info.BackupiOSVersion.Major >= 10)//10.x
                    {
                        // The source layout is chosen from the source backup's version; the target
                        // layout above is chosen from the data layer's flag.
                        string _tmpKeyPath = _noteDataDal.dbKeyName.Substring(0, 2);
                        _sourceManifestDBKeyPath = System.IO.Path.Combine(_sourceBackupPath, _tmpKeyPath);
                    }
                    else //10.x以下
                    {
                        _sourceManifestDBKeyPath = _sourceBackupPath;
                    }

                    #region 回收站空白
                    //2.3 读取Manifest.db或者Manifest.mbdb文件
                    CheckDBIsOpen(System.IO.Path.Combine(_sourceManifestDBKeyPath, _noteDataDal.dbKeyName));
                    // The source backup's index entry for the database file is refreshed too,
                    // using Manifest.db data for 10 or above and Manifest.mbdb for older backups.
                    if (info.BackupiOSVersion.Major >= 10) //新版备份设备
                    {
                        //所有Guid文件的大小和前8个字节
                        long fileLength;
                        byte[] contentBytes;

                        // UpdateManifestDBFile reads the file in the given folder and returns its
                        // length and content bytes. UpdateManifestDB writes those values into the
                        // index of the backup named by the first argument.
                        UpdateManifestDBFile(_sourceManifestDBKeyPath, _noteDataDal.dbKeyName, out fileLength, out contentBytes);
                        _noteDataDal.UpdateManifestDB(_sourceBackupPath, _noteDataDal.dbKeyName, fileLength, contentBytes);
                    }
                    else//老版备份设备
                    {
                        // For an older source backup the Manifest.mbdb entry for the database file
                        // is updated instead.
                        UpdateTargetBackupItemMBDBFile(_sourceManifestDBKeyPath, _noteDataDal.dbKeyName);
                    }
                    #endregion

                    #region 目标
                    // The target's entry for the database file that was just replaced is
                    // refreshed, so the index matches the new file.
                    if (_noteDataDal.isOverTenVersion)//10.x
                    {
                        //所有Guid文件的大小和前8个字节
                        long fileLength;
                        byte[] contentBytes;

                        UpdateManifestDBFile(_manifestDBKeyPath, _noteDataDal.dbKeyName, out fileLength, out contentBytes);
                        _noteDataDal.UpdateManifestDB(_currentBackupPath, _noteDataDal.dbKeyName, fileLength, contentBytes);

                        // In the newer layout a second file, named by dbLastKeyName, is refreshed
                        // in the same way from its own two-character subfolder.
                        string _lastPath = System.IO.Path.Combine(_currentBackupPath, _noteDataDal.dbLastKeyName.Substring(0,2));
                        long lastFileLength;
                        byte[] lastContentBytes;
                        UpdateManifestDBFile(_lastPath, _noteDataDal.dbLastKeyName, out lastFileLength, out lastContentBytes);
                        _noteDataDal.UpdateManifestDB(_currentBackupPath, _noteDataDal.dbLastKeyName, lastFileLength, lastContentBytes);
                    }
                    else //10.x以下
                    {
                        // For an older target the Manifest.mbdb entry for the replaced database
                        // file is updated instead.
                        UpdateTargetBackupItemMBDBFile(_manifestDBKeyPath, _noteDataDal.dbKeyName);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception from a copy, delete or index update returns false; steps already
                // done are not undone.
                ToolsBag.SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新目标备份MBDB
        /// </summary>
        private bool UpdateTargetManifest()
        {
            // This is the target-only form of UpdateManifest. It skips the source backup and the
            // file named by dbLastKeyName.
            try
            {
                // With an empty target path the method returns true without doing anything.
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string _manifestDBFile = "";
                    string _manifestDBKeyPath = "";

                    //1.原始数据Manifest.db
                    //1.1 获取Manifest.db文件的key表名
                    if (_noteDataDal.isOverTenVersion)//10.x
                    {
                        // The key's first two characters name the subfolder holding the database
                        // file in the newer layout.
                        string _keyPath = _noteDataDal.dbKeyName.Substring(0, 2);
                     
                        _manifestDBKeyPath = System.IO.Path.Combine(_currentBackupPath, _keyPath);
                        _manifestDBFile = System.IO.Path.Combine(_manifestDBKeyPath, _noteDataDal.dbKeyName);
                    }
                    else //10.x以下
                    {
                        _manifestDBKeyPath = _currentBackupPath;
                        _manifestDBFile = System.IO.Path.Combine(_currentBackupPath, _noteDataDal.dbKeyName);
                    }
                    //1.3 替换备份中的数据文件
                    if (System.IO.File.Exists(_noteDataDal.dbPath))
                    {
                        System.IO.FileInfo manifestDBFileInfo = new System.IO.FileInfo(_noteDataDal.dbPath);
                        // The backup's database file is deleted before the working copy is
                        // written, because CopyTo without overwrite fails on an existing file. If
                        // deletion fails, the old file stays.
                        if (ToolsBag.Tool.Tools.TryDeleteFile(_manifestDBFile))
                        {
                            manifestDBFileInfo.CopyTo(_manifestDBFile);
                        }
                    }

                    #region 目标备份
                    //2.3 更新Manifest.mbdb或Manifest.db文件
                    if (_noteDataDal.isOverTenVersion)//10.x
                    {
                        //所有Guid文件的大小和前8个字节
                        long fileLength;
                        byte[] contentBytes;

                        // Length and content bytes are read from the file just copied into the
                        // backup, then written into the target's Manifest.db entry for that key.
                        UpdateManifestDBFile(_manifestDBKeyPath, _noteDataDal.dbKeyName, out fileLength, out contentBytes);
                        _noteDataDal.UpdateManifestDB(_currentBackupPath, _noteDataDal.dbKeyName, fileLength, contentBytes);
                    }
                    else //10.x以下
                    {
                        // Older targets get their Manifest.mbdb entry updated instead.
                        UpdateTargetBackupItemMBDBFile(_manifestDBKeyPath, _noteDataDal.dbKeyName);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception returns false, and that result becomes the return value of
                // InsertDeletedDataToDataBase.
                ToolsBag.SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新FileRecord的文件记录，用于guid更新
        /// </summary>
        /// <param name="record">manifest.mbdb记录对象</param>
        /// <param name="newPath">新路径</param>
        /// <returns>成功返回true</returns>
        private bool UpdateFileRecordValue_1(ToolsBag.BackupTools.MBFileRecord record, string newPath)
        {
            // When the record's path already equals newPath, nothing changes and the result is
            // true.
            bool returnFlag = true;
            //根据备份文件回复的路径，更新Guid
            if (record.Path != newPath)
            {
                // The key is built from the text Domain-newPath. For example, a record in the
                // notes domain with path Accounts hashes the text
                // AppDomainGroup-group.com.apple.notes-Accounts. The copy routines name files by
                // this key, so the file name and index path change together.
                string tmp = string.Format("{0}-{1}", record.Domain, newPath);
                // If the data layer is null the key is null. The record is then left unchanged and
                // the method returns false.
                string _key = _noteDataDal?.CreateManifestFileKey(tmp).ToLower();
                if (!string.IsNullOrEmpty(_key))
                {
                    //覆盖掉其中的key
                    record.key = _key;
                    //更新路径
                    record.Path = newPath;
                    // PathByte1 holds the UTF-8 byte count cast to byte, so it stores the count
                    // modulo 256.
                    record.PathBytes = System.Text.Encoding.UTF8.GetBytes(record.Path);
                    record.PathByte1 = (byte)record.PathBytes.Length;
                }
                else
                {
                    returnFlag = false;
                    ToolsBag.SysLog.LogMessager.WriteInfo("NoteRecoverDetail UpdateFileRecordValue_1 Error.");
                    ToolsBag.SysLog.LogMessager.WriteInfo("Domain: " + record.Domain + " NewPath: " + newPath);
                }
            }
            return returnFlag;
        }
        
        /// <summary>
        /// 修改record.fileByte里面的路径信息
        /// </summary>
        /// <param name="record">MBFileRecord记录</param>
        /// <param name="oldPath">旧路径</param>
        /// <returns>成功返回true</returns>
        private bool UpdateFileRecordValue_2(ToolsBag.BackupTools.MBFileRecord record, string oldPath)
        {
            // If the record's path was not changed, the stored plist bytes already match and are
            // left alone.
            if (record.Path == oldPath)
            {
                return true;
            }
            bool _flag = false;
            try
            {
                //如果路径已经更新，则更新索引目录中的路径
                object _plistObject = ToolsBag.Plist.PListReadWrite.readPlist(_noteDataDal.FormatPlistToXMLData(record.fileByte));
                bool findFlag = false;
                if (_plistObject != null)
                {
                    System.Collections.Generic.Dictionary<string, object> _DictionaryObject = _plistObject as System.Collections.Generic.Dictionary<string, object>;
                    if (_DictionaryObject != null)
                    {
                        // The Dictionary indexer throws when $objects is missing. The catch below
                        // turns that into a false result.
                        object _objectW = _DictionaryObject["$objects"];
                        if (_objectW != null)
                        {
                            List<object> _objectList = _objectW as List<object>;
                            if (_objectList != null)
                            {
                                // Only the first string equal to oldPath is replaced; later equal
                                // entries stay as they are.
                                for (int i = 0; i < _objectList.Count; i++)
                                {
                                    string item = _objectList[i] as String;
                                    if (item != null)
                                    {
                                        if (item == oldPath)
                                        {
                                            _objectList[i] = record.Path;
                                            findFlag = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (findFlag)
                {
                    // The changed object tree is turned back into binary plist bytes. fileByte is
                    // replaced only when that succeeds.
                    byte[] _newFileByte = _noteDataDal.WriteBinaryManifestPlist(_plistObject);
                    if (_newFileByte != null)
                    {
                        record.fileByte = _newFileByte;
                        _flag = true;
                    }
                }
                // Failure is logged when the old path was not found or the new bytes came back
                // null.
                if (!_flag)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("NoteRecoverDetail UpdateFileRecordValue_2 Error.");
                    ToolsBag.SysLog.LogMessager.WriteInfo("OldPath: " + oldPath + " NewPath: " + record.Path);
                }
            }
            catch (Exception ex)
            {
                _flag = false;
                ToolsBag.SysLog.LogMessager.WriteInfo("NoteRecoverDetail UpdateFileRecordValue_2 Exception: " + ex.Message);
            }
            // False means the record's key and path may already be rewritten while its fileByte
            // still holds the old path, so callers must not add the record.
            return _flag;
        }

        /// <summary>
        /// 根据指定路径创建备忘录ManifestMBFileRecord
        /// </summary>
        /// <param name="path">补丁路径</param>
        /// <returns>成功返回MBFileRecord；否则返回null</returns>
        private ToolsBag.BackupTools.MBFileRecord CreateOneNoteRecord(string path)
        {
            // A new record has no path yet, so UpdateFileRecordValue_1 always tries to derive a
            // key for it from the notes domain and the given path.
            ToolsBag.BackupTools.MBFileRecord record = new ToolsBag.BackupTools.MBFileRecord();
            record.Domain = _noteDomainName;
            if (UpdateFileRecordValue_1(record, path))
            {
                // The owner, group and mode fields get fixed values, and the length is set to
                // zero.
                record.UserId = 501;
                record.GroupId = 501;
                record.Mode = 16877;
                record.FileLength = 0;
                // Only the two account folder paths get an inode value; any other path keeps the
                // record's default.
                if (path == "Accounts")
                {
                    record.inode = 213902;
                }
                else if (path == "Accounts/LocalAccount")
                {
                    record.inode = 213903;
                }
                // The three time fields share the current time value before the index bytes are
                // built.
                int currentTime = (int)ToolsBag.Tool.Tools.ConvertCurrentToLowTime();
                record.aTimeSpan = currentTime;
                record.bTimeSpan = currentTime;
                record.cTimeSpan = currentTime;
                // The false argument tells the data layer that no source file exists. The copy
                // routines pass the result of File.Exists on the source file here instead.
                byte[] _fileByte = _noteDataDal?.CreateNoteManifestFileBytes(record, false);
                if (_fileByte != null)
                {
                    record.fileByte = _fileByte;
                    return record;
                }
                else
                {
                    // A null here makes both callers log the failing path and abort before copying
                    // any file.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
