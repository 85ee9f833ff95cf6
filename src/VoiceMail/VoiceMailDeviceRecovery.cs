/*
 * Merges the voicemail records a user selected from a source device backup into a current backup,
 * and copies their attachment files along. MergeInsertDataToDataBase is the entry point. It checks
 * the data-access object and both backup paths, sets the source version, and inserts the row IDs
 * of selected, non-deleted records. It then picks one of four attachment transfers by comparing
 * the backup's and the device's major iOS version with 10, and finishes with UpdateManifest. The
 * data-access object is the shared state: it holds the selection list, the attachment path map,
 * the working database path and key, and the manifest helpers. Transfers that write to a target
 * below 10 rewrite the whole mbdb record list, while those writing to 10 or above insert only new
 * records through the data-access object.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsBag.BackupTools;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.VoiceMail
{
    /// <summary>
    /// VoiceMail
    /// </summary>
    public class VoiceMailDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// VoiceMailDataDal
        /// </summary>
        VoiceMailDataDAL _dataDal;

        /// <summary>
        /// VoiceMail attachment path Domain name.
        /// </summary>
        readonly private string _voiceMailDomainName = "HomeDomain";

        /// <summary>
        /// Source backup path.
        /// </summary>
        private string _sourceBackupPath = "";

        /// <summary>
        /// Current backup.
        /// </summary>
        private string _currentBackupPath = "";

        /// <summary>
        /// VoiceMailDeviceRecovery
        /// </summary>        
        public VoiceMailDeviceRecovery(VoiceMailDataDAL dataDal)
        {
            // This constructor leaves both backup paths empty, so MergeInsertDataToDataBase on
            // such an instance stops at its path check and returns false. Only the two selection
            // getters do useful work here.
            _dataDal = dataDal;
        }

        /// <summary>
        /// Attachment files and the original database are read under sourceBackupPath. The edited
        /// database, copied files and manifest records are written under currentBackupPath.
        /// </summary>
        public VoiceMailDeviceRecovery(VoiceMailDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }

        /// <summary>
        ///get selected recordrowid that need to merge.
        /// </summary>
        /// <returns></returns>
        public List<int> GetRecoverDeviceData()
        {
            // Null here means there is no data-access object, which is distinct from an empty
            // list, meaning nothing was selected; MergeInsertDataToDataBase treats both as no
            // records to insert.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }

            List<int> recordIdList = new List<int>();

            #region VoiceMail add data
            //Common data
            if (_dataDal.AddVoiceMailItems != null)
            {
                // Only rows that are selected and not flagged as deleted data are kept. Example:
                // items (RowId 5, selected, not deleted), (RowId 7, selected, deleted) and (RowId
                // 9, not selected) give the list [5].
                var voiceMailList = _dataDal.AddVoiceMailItems.FindAll(n =>
                                                                                    n.IsSelected == true &&
                                                                                    n.IsDeleteData == false);
                if (voiceMailList != null)
                {
                    foreach (var item in voiceMailList)
                    {
                        recordIdList.Add(item.RowId);
                    }
                }
            }
            #endregion

            return recordIdList;
        }

        /// <summary>
        /// Get selected recovery voicemail.
        /// </summary>
        /// <returns></returns>
        public List<VoiceMailModel> GetRecoverDeletedDeviceData()
        {
            // Returns null rather than an empty list when the data-access object is missing, so
            // callers must check for both.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }

            List<VoiceMailModel> resultList = new List<VoiceMailModel>();

            #region VoiceMail Deleted data
            //Common data
            if (_dataDal.AddVoiceMailItems != null)
            {
                // Same filter as GetRecoverDeviceData but with the deleted flag set, and it
                // returns the model objects themselves instead of row IDs. With the items in the
                // example above, only the RowId 7 item is returned.
                var voiceMailList = _dataDal.AddVoiceMailItems.FindAll(n =>
                                                                                n.IsSelected == true &&
                                                                                n.IsDeleteData == true);
                if (voiceMailList != null)
                {
                    foreach (var item in voiceMailList)
                    {
                        resultList.Add(item);
                    }
                }
            }
            #endregion

            return resultList;
        }

        /// <summary>
        /// Merge recovery records to target database
        /// </summary>
        /// <returns></returns>
        public override bool MergeInsertDataToDataBase()
        {
            // Both failure exits below return false before either backup is touched.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("VoiceMailDataDAL is null.");
                return false;
            }

            // Both paths are required because attachments and the source database are read from
            // one backup and written into the other.
            if (string.IsNullOrEmpty(_sourceBackupPath) ||
                string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            //Get backupInfo
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            // When the flag is false, the data-access object reads the source version from the
            // source backup itself. Otherwise the version held by the shared InfoHelpSingle
            // instance is assigned directly.
            if (!infoHelp.IsiCloud9Backup)
            {
                _dataDal.GetSourceBackupInfo(infoHelp.BackupiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = infoHelp.BackupiOSVersion;
            }

            // A failed record insert is logged and returns false before the attachment copy and
            // the manifest update.
            try
            {
                // GetRecoverDeviceData cannot return null here, because a missing data-access
                // object was already rejected above.
                List<int> blackListData = GetRecoverDeviceData();
                if (blackListData != null && blackListData.Count > 0)
                {
                    LogMessager.WriteInfo("Ready common data insert to voicemail count:" + blackListData.Count);

                    LogMessager.WriteInfo("----Step----:Merge VoiceMailData start");
                    // Inserts the selected rows into the working database that UpdateManifest
                    // later copies into the current backup.
                    _dataDal.InsertRecoverData(blackListData);
                    LogMessager.WriteInfo("----Step----:Merge VoiceMailData finished");
                }
                else
                {
                    // An empty selection is not an error: the flow still runs the attachment
                    // transfer and the manifest update.
                    LogMessager.WriteInfo("Get recovery voicemail is null.");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert voicemail data Failed. Message:" + ex.ToString());
                return false;
            }


            // Exactly one of the four branches matches any pair of versions. Example: a backup at
            // 9.3 restored to a device at 11 takes the third branch (LowToHight), and a backup at
            // 12 going to a device at 9 takes the second (HightToLow). Each transfer runs only
            // when the attachment map has entries.
            if (infoHelp.BackupiOSVersion.Major < 10 && infoHelp.IOSVersion.Major < 10)
            {
                if (_dataDal.voiceMailAttaList.Count > 0)
                {
                    TransferVoiceMailAttachement();
                }
            }
            else if (infoHelp.BackupiOSVersion.Major >= 10 && infoHelp.IOSVersion.Major < 10)
            {
                if (_dataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentHightToLow();
                }
            }
            else if (infoHelp.BackupiOSVersion.Major < 10 && infoHelp.IOSVersion.Major >= 10)
            {
                if (_dataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentLowToHight();
                }
            }
            else if (infoHelp.BackupiOSVersion.Major >= 10 && infoHelp.IOSVersion.Major >= 10)
            {
                if (_dataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentHightToHight();
                }
            }

            // The overall result depends only on the record insert and the manifest update.
            // Failures inside the attachment transfers are logged but do not change it.
            return UpdateManifest();
        }

        /// <summary>
        /// Update file record to mbdb.
        /// </summary>
        private bool UpdateManifest()
        {
            // The shared instance supplies BackupiOSVersion, which decides the source layout
            // below. The target layout follows the data-access object's own flag instead, so the
            // two can differ.
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            try
            {
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string backupItemDBPath = "";
                    string manifestDBPathTemp = "";

                    #region Backup item db file
                    //iOS10
                    if (_dataDal.isOverTenVersion)
                    {
                        // In this layout a file lives in a subfolder named by the first two
                        // characters of its key. For example, key "3fa9…" goes to
                        // "<current>/3f/3fa9…"; manifestDBPathTemp keeps that folder for the
                        // manifest step below.
                        string backupItemDBFolderName = _dataDal.dbKeyName.Substring(0, 2);
                        manifestDBPathTemp = Path.Combine(_currentBackupPath, backupItemDBFolderName);
                        backupItemDBPath = Path.Combine(manifestDBPathTemp, _dataDal.dbKeyName);
                    }
                    else //lower iOS10
                    {
                        manifestDBPathTemp = _currentBackupPath;
                        backupItemDBPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }
                    // Replaces the backup's copy of the database with the edited working file at
                    // dbPath. CopyTo without overwrite runs only when TryDeleteFile reports true,
                    // so a file that could not be removed is left as it was.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        FileInfo info = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(backupItemDBPath))
                        {
                            info.CopyTo(backupItemDBPath);
                        }
                    }
                    #endregion

                    #region source backup item db info

                    string srcBackupItemDBFolderName = "";
                    // The source folder uses the same two-character subfolder rule when the source
                    // backup version is 10 or above, and the backup root otherwise.
                    if (infoHelp.BackupiOSVersion.Major >= 10)
                    {
                        string backupItemDBFolderName = _dataDal.dbKeyName.Substring(0, 2);
                        srcBackupItemDBFolderName = Path.Combine(_sourceBackupPath, backupItemDBFolderName);
                    }
                    else
                    {
                        srcBackupItemDBFolderName = _sourceBackupPath;
                    }

                    CheckDBIsOpen(Path.Combine(srcBackupItemDBFolderName, _dataDal.dbKeyName));

                    if (infoHelp.BackupiOSVersion.Major >= 10)
                    {
                        //read source voicemail db file value info
                        long dbFileLength;
                        byte[] cacheFileValue;
                        // Reads the source database file's length and a byte array from the source
                        // folder and passes them, with the key, to the data-access object's
                        // UpdateManifestDB for the source backup.
                        UpdateManifestDBFile(srcBackupItemDBFolderName,
                                            _dataDal.dbKeyName,
                                            out dbFileLength,
                                            out cacheFileValue);

                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, dbFileLength, cacheFileValue);

                    }
                    else
                    {
                        // Older source backups keep file records in an mbdb file, so the record
                        // for the database key is refreshed there instead.
                        UpdateTargetBackupItemMBDBFile(srcBackupItemDBFolderName, _dataDal.dbKeyName);
                    }

                    #endregion

                    #region target backup item db info
                    // Uses the same manifestDBPathTemp as the copy above, so the record written
                    // for the target describes the file that was just copied.
                    if (_dataDal.isOverTenVersion)
                    {
                        //read target voicemail db file value info
                        long dbFileLength;
                        byte[] cacheFileValue;
                        UpdateManifestDBFile(manifestDBPathTemp,
                                            _dataDal.dbKeyName,
                                            out dbFileLength,
                                            out cacheFileValue);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, dbFileLength, cacheFileValue);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(manifestDBPathTemp, _dataDal.dbKeyName);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception in the copy or in either manifest update returns false. Steps that
                // already finished, such as the source update, are not undone.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copy attachment to target.
        /// </summary>
        private void TransferVoiceMailAttachement()
        {
            //Dictionary<key(source voicemail item path), value(target voicemail item path)>
            //source filename = item.key
            //target filename = item.value
            Dictionary<string, string> attachmentList = _dataDal.voiceMailAttaList;

            // Used when both versions are below 10: both backups keep files flat under the root as
            // "<backup>/<key>" and list them in an mbdb file.
            LogMessager.WriteInfo("-----Step-----:TransferVoiceMailAttachement method.Merge VoiceMail copy attachement files");
            if (attachmentList == null || attachmentList.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            // Both mbdb files are read in full. targetBackup is edited in memory and written back
            // as a whole at the end of this method.
            List<MBFileRecord> sourceBackup = mbdb.ReadMBDB(_sourceBackupPath);

            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<MBFileRecord> targetBackup = mbdb.ReadMBDB(_currentBackupPath);

            if (sourceBackup == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (targetBackup == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            foreach (var item in attachmentList)
            {
                //Get recovery voicemail file info from source mbdb 
                List<MBFileRecord> sourceFileInfoList = sourceBackup.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _voiceMailDomainName);
                // Matching uses a substring test on Path plus an exact domain match. A map key
                // that occurs in several paths therefore selects all of those records, and each
                // one is copied.
                if (sourceFileInfoList == null || sourceFileInfoList.Count == 0)
                {
                    continue;
                }

                foreach (var sourceFileInfo in sourceFileInfoList)
                {
                    if (sourceFileInfo != null)
                    {
                        string sourceDiskFilePath = Path.Combine(_sourceBackupPath, sourceFileInfo.key);


                        //Voicemail clone to target
                        string targetPath = sourceFileInfo.Path.Replace(item.Key, item.Value);
                        // The target path replaces every occurrence of the map key in the source
                        // path with the map value. For example, key "Voicemail/5." and value
                        // "Voicemail/9." turn "Library/Voicemail/5.amr" into
                        // "Library/Voicemail/9.amr", and the new record's key is derived from that
                        // new path.
                        MBFileRecord targetFileInfo = CreateMBFileRecordObject(sourceFileInfo, targetPath);
                        string targetDiskFilePath = Path.Combine(_currentBackupPath, targetFileInfo.key);

                        // If a file already exists at the target, this record is skipped entirely:
                        // no record is added and nothing is overwritten.
                        if (!File.Exists(targetDiskFilePath))
                        {
                            // The record is added only if none with the same Path and Domain
                            // exists. It is added before the copy, so it stays in the list even if
                            // the copy then fails.
                            if (targetBackup.Find(t => t.Path == targetFileInfo.Path && t.Domain == targetFileInfo.Domain) == null)
                            {
                                //insert source file info to targetbackup
                                targetBackup.Add(targetFileInfo);
                            }

                            // A nonzero result is an error code. Only disk full leaves the inner
                            // loop, and it does so only for the current map entry; the outer loop
                            // still goes on with the next entry, and other errors are ignored.
                            int resultCopy = Tools.TryCopyFile(sourceDiskFilePath, targetDiskFilePath);
                            if (resultCopy != 0)
                            {
                                //if disk full,stop copying this item
                                if (resultCopy == (int)Errors.kErrorDiskFull)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Selects every HomeDomain record whose path contains "Voicemail", including both
            // existing and newly added ones. They are removed and then re-added in path order, so
            // they end up grouped at the end of the list.
            var backupItemObjList = targetBackup.FindAll(t => t.Domain == _voiceMailDomainName && t.Path.Contains("Voicemail")).OrderBy(s => s.Path).ToList();

            for (int i = 0; i < backupItemObjList.Count; i++)
            {
                targetBackup.Remove(backupItemObjList[i]);
            }

            try
            {
                foreach (var item in backupItemObjList)
                {
                    string fileFullName = Path.Combine(_currentBackupPath, item.key);

                    // The hash is recomputed only for records whose file exists in the current
                    // backup; the others keep the hash copied from their source record.
                    if (File.Exists(fileFullName))
                    {
                        //hash
                        string resultHash = mbdb.UpdateMBDBContentFileInfo(fileFullName, item);
                        if (item.DataHash != resultHash)
                        {
                            item.DataHash = resultHash;
                        }
                    }

                    // Checking by key keeps at most one record per key when re-adding.
                    if (targetBackup.Find(t => t.key == item.key) == null)
                    {
                        targetBackup.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here is only logged, and the mbdb write below still runs.
                LogMessager.WriteInfo("Transfer voiceMail attachment failed.Message:" + ex.ToString());
            }

            //insert mbdb
            WriteNewBackupItemMbdbFiles(targetBackup, _currentBackupPath);
        }

        /// <summary>
        /// Transfer voiceMail attachment from low iOS version to high version.
        /// </summary>
        private void TransferAttachmentLowToHight()
        {
            //Dictionary<key(source voicemail item path), value(target voicemail item path)>
            //source filename = item.key
            //target filename = item.value
            Dictionary<string, string> attachmentList = _dataDal.voiceMailAttaList;

            // Source is the older flat mbdb layout, with files at "<source>/<key>". The target
            // keeps files in two-character subfolders and has its records inserted through the
            // data-access object rather than rewritten.
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentLowToHight method.Merge voiceMail copy attachement files");
            if (attachmentList == null || attachmentList.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            List<MBFileRecord> sourceBackup = null;
            List<MBFileRecord> targetBackup = null;

            try
            {
                LogMessager.WriteInfo("Get sourcebackup mbdb file.");
                sourceBackup = mbdb.ReadMBDB(_sourceBackupPath);

                // Builds the target's HomeDomain records from its manifest so that paths already
                // present can be detected. Any exception from either read ends the transfer before
                // any file is copied.
                targetBackup = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _voiceMailDomainName);
            }
            catch (Exception ex)
            {

                LogMessager.WriteInfo("get MBFileRecord object exception." + ex.Message);
                return;
            }

            // Collects the new records across all map entries, because the list is created once
            // before the loop.
            List<MBFileRecord> neededBackupItemRecordList = new List<MBFileRecord>();

            if (sourceBackup == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceBackup.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            foreach (var item in attachmentList)
            {
                //Get recovery file info from source mbdb 
                List<MBFileRecord> sourceFileInfoList = sourceBackup.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _voiceMailDomainName);
                if (sourceFileInfoList == null || sourceFileInfoList.Count == 0)
                {
                    continue;
                }

                foreach (var sourceFileInfo in sourceFileInfoList)
                {
                    if (sourceFileInfo != null)
                    {
                        //file disk path  of source backup item
                        string sourceDiskFilePath = Path.Combine(_sourceBackupPath, sourceFileInfo.key);


                        //Voicemail clone to target
                        string targetPath = sourceFileInfo.Path.Replace(item.Key, item.Value);
                        MBFileRecord targetFileInfo = CreateMBFileRecordObject(sourceFileInfo, targetPath);
                        // Target files go into a subfolder named by the first two characters of
                        // the new key, as the newer layout expects.
                        string targetDiskFilePath = Path.Combine(Path.Combine(_currentBackupPath, targetFileInfo.key.Substring(0, 2)), targetFileInfo.key);

                        if (!File.Exists(targetDiskFilePath))
                        {
                            // A record is queued only if the target has no record with the same
                            // Path and Domain and no queued record already has the same key.
                            if (targetBackup.Find(t => t.Path == targetFileInfo.Path && t.Domain == targetFileInfo.Domain) == null
                                && neededBackupItemRecordList.Find(mbob => mbob.key == targetFileInfo.key) == null)
                            {
                                neededBackupItemRecordList.Add(targetFileInfo);

                            }

                            int resultCopy = Tools.TryCopyFile(sourceDiskFilePath, targetDiskFilePath);
                            if (resultCopy != 0)
                            {
                                //if disk full,stop copying this item
                                if (resultCopy == (int)Errors.kErrorDiskFull)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                //insert
                try
                {
                    // This insert runs once per map entry that matched something, each time
                    // passing the whole accumulated list, and a failure is only logged before the
                    // next entry.
                    _dataDal.InsertManifestDB(_currentBackupPath, neededBackupItemRecordList);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Transfer Voicemail attachment failed.Message:" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Transfer voiceMail attachment from high iOS version to low version.
        /// </summary>
        private void TransferAttachmentHightToLow()
        {
            //Dictionary<key(source voicemail item path), value(target voicemail item path)>
            //source filename = item.key
            //target filename = item.value
            Dictionary<string, string> attachmentList = _dataDal.voiceMailAttaList;

            // Source uses two-character subfolders and a manifest database, while the target is a
            // flat mbdb. After copying, the target list is rewritten in the same way as in
            // TransferVoiceMailAttachement.
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToLow method.Merge Voicemail copy attachement files");
            if (attachmentList == null || attachmentList.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<MBFileRecord> targetBackup = mbdb.ReadMBDB(_currentBackupPath);

            if (targetBackup == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> sourceBackup = null;
            // Only the source's HomeDomain records are built, which matches the domain filter used
            // for the lookups below.
            sourceBackup = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _voiceMailDomainName);

            if (sourceBackup == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceBackup.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            if (sourceBackup != null && sourceBackup.Count > 0)
            {
                foreach (var item in attachmentList)
                {
                    //Get recovery voicemail file info from source mbdb 
                    List<MBFileRecord> sourceFileInfoList = sourceBackup.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _voiceMailDomainName);
                    if (sourceFileInfoList == null || sourceFileInfoList.Count == 0)
                    {
                        continue;
                    }

                    foreach (var sourceFileInfo in sourceFileInfoList)
                    {
                        if (sourceFileInfo != null)
                        {
                            //file disk path  of source backup item
                            string sourceDiskFilePath = Path.Combine(Path.Combine(_sourceBackupPath, sourceFileInfo.key.Substring(0, 2)), sourceFileInfo.key);


                            //Voicemail clone to target
                            string targetPath = sourceFileInfo.Path.Replace(item.Key, item.Value);
                            MBFileRecord targetFileInfo = CreateMBFileRecordObject(sourceFileInfo, targetPath);
                            // Target files sit directly under the current backup root because that
                            // backup uses the flat layout.
                            string targetDiskFilePath = Path.Combine(_currentBackupPath, targetFileInfo.key);

                            if (!File.Exists(targetDiskFilePath))
                            {
                                // The same Path and Domain check as the other transfers keeps
                                // duplicate records out of the rewritten mbdb.
                                if (targetBackup.Find(t => t.Path == targetFileInfo.Path && t.Domain == targetFileInfo.Domain) == null)
                                {
                                    //insert source file info to targetbackup
                                    targetBackup.Add(targetFileInfo);
                                }

                                // Disk full stops the remaining records for this map entry only;
                                // other error codes are ignored.
                                int resultCopy = Tools.TryCopyFile(sourceDiskFilePath, targetDiskFilePath);
                                if (resultCopy != 0)
                                {
                                    //if disk full,stop copying this item
                                    if (resultCopy == (int)Errors.kErrorDiskFull)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

            }

            //remove Voicemail items and add them again with refreshed hash.
            var backupItemObjList = targetBackup.FindAll(t => t.Domain == _voiceMailDomainName && t.Path.Contains("Voicemail")).OrderBy(s => s.Path).ToList();

            // Removing and re-adding the records places every voicemail record at the end of the
            // list, sorted by path.
            for (int i = 0; i < backupItemObjList.Count; i++)
            {
                targetBackup.Remove(backupItemObjList[i]);
            }

            try
            {
                foreach (var item in backupItemObjList)
                {
                    string fileFullName = Path.Combine(_currentBackupPath, item.key);

                    // Only files that are present get a refreshed DataHash; a record whose copy
                    // failed keeps its source hash.
                    if (File.Exists(fileFullName))
                    {
                        //hash
                        string resultHash = mbdb.UpdateMBDBContentFileInfo(fileFullName, item);
                        if (item.DataHash != resultHash)
                        {
                            item.DataHash = resultHash;
                        }
                    }

                    if (targetBackup.Find(t => t.key == item.key) == null)
                    {
                        targetBackup.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer Voicemail attachment failed.Message:" + ex.ToString());
            }

            //insert mbdb
            WriteNewBackupItemMbdbFiles(targetBackup, _currentBackupPath);
        }

        /// <summary>
        /// Transfer voicemail attachment from high version to high iOS version.
        /// </summary>
        private void TransferAttachmentHightToHight()
        {
            //Dictionary<key(source voicemail item path), value(target voicemail item path)>
            //source filename = item.key
            //target filename = item.value
            Dictionary<string, string> attachmentList = _dataDal.voiceMailAttaList;

            // Both backups use the two-character subfolder layout with manifest databases. New
            // records are gathered first and inserted in a single InsertManifestDB call at the
            // end.
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToHight method.Merge Voicemail copy attachement files");
            if (attachmentList == null || attachmentList.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            // Only the target's HomeDomain records are loaded; they serve for the duplicate-path
            // checks here and in the directory step.
            List<MBFileRecord> targetBackup = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _voiceMailDomainName);

            List<MBFileRecord> neededBackupItemRecordList = new List<MBFileRecord>();

            if (targetBackup == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> sourceBackup = null;
            sourceBackup = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _voiceMailDomainName);

            if (sourceBackup == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }

            if (sourceBackup.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            foreach (var item in attachmentList)
            {
                //Get recovery file info from source mbdb 
                List<MBFileRecord> sourceFileInfoList = sourceBackup.FindAll(p => p.Path.Contains(item.Key) && p.Domain == _voiceMailDomainName);
                if (sourceFileInfoList == null || sourceFileInfoList.Count == 0)
                {
                    continue;
                }

                foreach (var sourceFileInfo in sourceFileInfoList)
                {
                    if (sourceFileInfo != null)
                    {
                        //file disk path  of source backup item
                        string sourceDiskFilePath = Path.Combine(Path.Combine(_sourceBackupPath, sourceFileInfo.key.Substring(0, 2)), sourceFileInfo.key);

                        //Voicemail clone to target
                        string targetPath = sourceFileInfo.Path.Replace(item.Key, item.Value);
                        MBFileRecord targetFileInfo = CreateMBFileRecordObject(sourceFileInfo, targetPath);
                        // Both the source and target disk paths use the two-character subfolder of
                        // their own key.
                        string targetDiskFilePath = Path.Combine(Path.Combine(_currentBackupPath, targetFileInfo.key.Substring(0, 2)), targetFileInfo.key);

                        if (!File.Exists(targetDiskFilePath))
                        {
                            // This checks only against existing target records; unlike LowToHight,
                            // keys already queued are not checked.
                            if (targetBackup.Find(t => t.Path == targetFileInfo.Path && t.Domain == targetFileInfo.Domain) == null)
                            {
                                neededBackupItemRecordList.Add(targetFileInfo);
                            }

                            int resultCopy = Tools.TryCopyFile(sourceDiskFilePath, targetDiskFilePath);
                            if (resultCopy != 0)
                            {
                                //if disk full,stop copying this item
                                if (resultCopy == (int)Errors.kErrorDiskFull)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            #region insert new item record to mbdb.

            //insert
            try
            {
                // When nothing new was queued, the manifest is left untouched.
                if (neededBackupItemRecordList.Count > 0)
                {

                    #region insert voicemail directory to mbdb (If a directory not inserted the item file can not show.)

                    List<string> neededPath = new List<string>();
                    try
                    {
                        foreach (var item in neededBackupItemRecordList)
                        {
                            GetUniquePath(neededPath, item.Path, false);
                        }

                        // Directory records are added only when neededPath has at least as many
                        // entries as there are queued records. Each path not already queued and
                        // not already present in the target's HomeDomain records is looked up by
                        // path alone in the source records and queued if found.
                        if (neededBackupItemRecordList.Count <= neededPath.Count)
                        {
                            var neededInodeMax = neededBackupItemRecordList.Max(p => p.inode);

                            foreach (var item in neededPath)
                            {
                                if (!neededBackupItemRecordList.Any(p => p.Path == item))
                                {
                                    LogMessager.WriteDebug("Missed Path:" + item);

                                    if (targetBackup.Any(p => p.Path == item && p.Domain == _voiceMailDomainName))
                                    {
                                        LogMessager.WriteDebug("But Target Already Contains Path:" + item);
                                        continue;
                                    }

                                    MBFileRecord mbFileRecord = sourceBackup.Find(p => p.Path == item);

                                    if (mbFileRecord != null)
                                    {
                                        LogMessager.WriteInfo("Finaly Find Dir Item :" + item);

                                        neededBackupItemRecordList.Add(mbFileRecord);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception while gathering directories ends the method, so none of the
                        // queued records are inserted, even though their files were already
                        // copied.
                        LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                        return;
                    }
                    #endregion

                    // One insert carries both the file records and any directory records found
                    // above.
                    _dataDal.InsertManifestDB(_currentBackupPath, neededBackupItemRecordList);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer voicemail attachment failed.Message:" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Create source file object for addeding to target mbdb file 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private MBFileRecord CreateMBFileRecordObject(MBFileRecord source, string path)
        {
            // Builds the target record as a field-by-field copy of the source record. Only the
            // path fields and the key are recomputed; everything else, including the inode, times,
            // mode and DataHash, is carried over unchanged.
            MBFileRecord mbFileRecord = new MBFileRecord();
            mbFileRecord.Domain = source.Domain;
            mbFileRecord.DomainBytes = source.DomainBytes;
            mbFileRecord.DomainByte1 = source.DomainByte1;

            mbFileRecord.Path = path;
            mbFileRecord.PathBytes = System.Text.Encoding.UTF8.GetBytes(path);
            // The byte length is cast to a byte, so a path longer than 255 UTF-8 bytes wraps, for
            // example 300 gives 44.
            mbFileRecord.PathByte1 = (byte)mbFileRecord.PathBytes.Length;

            string filename = string.Format("{0}-{1}", mbFileRecord.Domain, mbFileRecord.Path);

            // The key is derived from "Domain-Path", for example
            // "HomeDomain-Library/Voicemail/9.amr", and lower-cased. The transfers use it both as
            // the file name on disk and to pick the two-character subfolder.
            mbFileRecord.key = _dataDal.CreateManifestFileKey(filename).ToLower();

            mbFileRecord.AlwaysByte0 = source.AlwaysByte0;
            mbFileRecord.AlwaysByte1 = source.AlwaysByte1;
            mbFileRecord.AlwaysBytes = source.AlwaysBytes;

            mbFileRecord.LinkByte0 = source.LinkByte0;
            mbFileRecord.LinkByte1 = source.LinkByte1;

            mbFileRecord.propertybyte = source.propertybyte;

            mbFileRecord.Properties = source.Properties;
            mbFileRecord.PropertyCount = source.PropertyCount;
            mbFileRecord.aTimeSpan = source.aTimeSpan;
            mbFileRecord.aTime = source.aTime;
            mbFileRecord.bTimeSpan = source.bTimeSpan;
            mbFileRecord.bTime = source.bTime;
            mbFileRecord.cTimeSpan = source.cTimeSpan;
            mbFileRecord.cTime = source.cTime;
            mbFileRecord.UserId = source.UserId;
            mbFileRecord.GroupId = source.GroupId;
            mbFileRecord.Mode = source.Mode;
            mbFileRecord.flag = source.flag;
            mbFileRecord.FileLength = source.FileLength;
            mbFileRecord.inode = source.inode;
            mbFileRecord.data = source.data;
            // The source hash is carried over as is. The flat-layout transfers overwrite it after
            // the copy if the copied file's hash differs.
            mbFileRecord.DataHash = source.DataHash;

            return mbFileRecord;
        }

        /// <summary>
        /// Does nothing and always returns false; records are merged only through
        /// MergeInsertDataToDataBase.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            return false;
        }
    }
}
