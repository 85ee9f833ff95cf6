/*
 * Writes selected call history rows back into backup databases, then updates the backup manifest
 * entries for the call and contact databases. MergeInsertDataToDataBase inserts the selected live
 * rows (by RowId) and the selected deleted rows from the data layer's AddCallHistoryItems.
 * UpdateManifest then copies the data layer's database file into the current backup and updates
 * both the source and the current manifests. InsertDeletedDataToDataBase instead inserts the
 * selected rows of CallHistoryDelItemList and, through UpdateTargetManifest, touches only the
 * current backup. Both entry points load the source version into the data layer before inserting,
 * and they return false after logging on missing inputs and on exceptions caught in their insert
 * and manifest steps.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using IOFile = System.IO.File;
using System.IO;

namespace RecoveryBLL.RecoveryData.CallHistory
{
    /// <summary>
    /// Call history item recovery.
    /// </summary>
    public class CallHistoryDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// CallHistory recovery operator implement.
        /// </summary>
        private CallHistoryDataDAL _dataDal;

        /// <summary>
        /// Backup path.
        /// </summary>
        private string _sourceBackupPath = "";

        /// <summary>
        /// Current backup path.
        /// </summary>
        private string _currentBackupPath = "";

        /// <summary>
        /// Leaves both backup paths empty, so MergeInsertDataToDataBase and
        /// InsertDeletedDataToDataBase return false at their path checks with this instance; the
        /// three Get methods still work.
        /// </summary>
        public CallHistoryDeviceRecovery(CallHistoryDataDAL callDataDal)
        {
            this._dataDal = callDataDal;
        }

        /// <summary>
        /// Both paths are backup root folders. The database key names from the data layer are
        /// combined with them, either directly or under a two-character subfolder.
        /// </summary>
        public CallHistoryDeviceRecovery(CallHistoryDataDAL callDataDal, string sourceBackupPath, string currentBackupPath)
        {
            this._dataDal = callDataDal;
            this._sourceBackupPath = sourceBackupPath;
            this._currentBackupPath = currentBackupPath;
        }

        /// <summary>
        /// With like method get a list of Call History.
        /// </summary>
        public List<int> GetRecoverDeviceData()
        {
            // Returns null when there is no data layer, but an empty list when AddCallHistoryItems
            // is null or nothing matches.
            if (this._dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }

            List<int> result = new List<int>();
            if (null != this._dataDal.AddCallHistoryItems)
            {
                // Only rows that are selected and not flagged as deleted are kept. For items with
                // RowId 5 (selected, live), 6 (selected, deleted) and 7 (unselected), the result
                // is [5].
                List<CallHistoryModel> callList = this._dataDal.AddCallHistoryItems.FindAll(n => n.IsSelected && !(n.IsDeleteData));
                if (null != callList)
                {
                    foreach (CallHistoryModel call in callList)
                    {
                        result.Add(call.RowId);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get need recovery device data.
        /// </summary>
        public List<CallHistoryModel> GetRecoverDeletedDeviceData()
        {
            if (this._dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }

            List<CallHistoryModel> result = new List<CallHistoryModel>();
            if (null != this._dataDal.AddCallHistoryItems)
            {
                // This is the complement of GetRecoverDeviceData among selected rows. With the
                // same items 5, 6 and 7 it returns only the model for 6, as a whole model rather
                // than a RowId.
                List<CallHistoryModel> callList = this._dataDal.AddCallHistoryItems.FindAll(n => n.IsSelected && n.IsDeleteData);
                if (null != callList)
                {
                    foreach (CallHistoryModel call in callList)
                    {
                        result.Add(call);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get current deleted data.
        /// </summary>
        public List<CallHistoryModel> GetCurrentDeletedData()
        {
            if (this._dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }

            List<CallHistoryModel> result = null;
            // Unlike the two methods above, this returns null rather than an empty list when
            // CallHistoryDelItemList is null, so callers must check for null.
            if (null != this._dataDal.CallHistoryDelItemList)
            {
                result = this._dataDal.CallHistoryDelItemList.FindAll(n => n.IsSelected);
            }
            return result;
        }

        public override bool MergeInsertDataToDataBase()
        {
            if (this._dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return false;
            }
            // Both paths are needed, because UpdateManifest rewrites files and manifests in the
            // source and the current backup.
            if (string.IsNullOrEmpty(this._sourceBackupPath) || string.IsNullOrEmpty(this._currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            var infoHelper = ToolsBag.Tool.InfoHelpSingle.CreateInstence();
            // The data layer's source version must be set before inserting. When IsiCloud9Backup
            // is true, only the version is copied into _sourceVersion; otherwise
            // GetSourceBackupInfo reads the source backup with that version.
            if (!infoHelper.IsiCloud9Backup)
            {
                this._dataDal.GetSourceBackupInfo(infoHelper.BackupiOSVersion, this._sourceBackupPath);
            }
            else
            {
                this._dataDal._sourceVersion = infoHelper.BackupiOSVersion;
            }

            // Common rows go in before deleted rows. A failure in either is logged and returns
            // false, with the current backup left as it was.
            try
            {
                // InsertRecoverData receives only RowIds, while the deleted rows below go to
                // InsertRecovertDeletedData as whole models.
                var data = this.GetRecoverDeviceData();
                if (data != null && data.Count > 0)
                {
                    LogMessager.WriteInfo("Ready common data insert to call count:" + data.Count.ToString());

                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData start");
                    this._dataDal.InsertRecoverData(data);
                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData finished");

                }
                else
                {
                    LogMessager.WriteInfo("Get recovery Call is null.");
                }

                var deleted_data = this.GetRecoverDeletedDeviceData();
                if (deleted_data != null && deleted_data.Count > 0)
                {
                    LogMessager.WriteInfo("Ready deleted data insert to call count:" + deleted_data.Count.ToString());

                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData delete data start");
                    this._dataDal.InsertRecovertDeletedData(deleted_data);
                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData delete data finished");

                }
                else
                {
                    LogMessager.WriteInfo("Get recovery delete call is null.");
                }

            }
            catch (Exception ex)
            {
                // Logs the full exception text and returns false before any manifest is updated,
                // even if the first insert already ran.
                LogMessager.WriteInfo("Insert call data Failed. Message:" + ex.ToString());
                return false;
            }
            // Runs only after both inserts finish without throwing, and its result becomes the
            // method's result.
            return this.UpdateManifest();
        }

        //update source manifest.
        private bool UpdateManifest()
        {
            ToolsBag.Tool.InfoHelpSingle infoHelper = ToolsBag.Tool.InfoHelpSingle.CreateInstence();
            try
            {
                // An empty current path skips all work and still returns true.
                if (!string.IsNullOrEmpty(this._currentBackupPath))
                {
                    string dbCurrentFilePath = "";
                    string currentItemSecondPath = "";
                    // For isOverTenVersion the file lives in a subfolder named by the first two
                    // characters of its key, so key ab12cd under current path C resolves to
                    // C/ab/ab12cd; otherwise it sits at C/ab12cd. Substring throws for a key
                    // shorter than two characters, which the catch turns into false.
                    if (this._dataDal.isOverTenVersion)
                    {
                        string itemSecondPath = this._dataDal.dbKeyName.Substring(0, 2);
                        currentItemSecondPath = Path.Combine(this._currentBackupPath, itemSecondPath);
                        dbCurrentFilePath = Path.Combine(currentItemSecondPath, this._dataDal.dbKeyName);
                    }
                    else
                    {
                        currentItemSecondPath = this._currentBackupPath;
                        dbCurrentFilePath = Path.Combine(this._currentBackupPath, this._dataDal.dbKeyName);
                    }

                    //Update current DB file in current folder(copy mode)
                    if (System.IO.File.Exists(this._dataDal.dbPath))
                    {
                        // The current copy is replaced only when TryDeleteFile returns true,
                        // because FileInfo.CopyTo without overwrite throws if the target still
                        // exists. If dbPath is missing, the current file is left as it is.
                        FileInfo dbSourceFile = new FileInfo(this._dataDal.dbPath);
                        if (ToolsBag.Tool.Tools.TryDeleteFile(dbCurrentFilePath))
                        {
                            dbSourceFile.CopyTo(dbCurrentFilePath);
                        }
                    }

                    //Update source MBDB
                    string sourceItemPath = "";
                    // The source side chooses its layout from the backup's iOS major version, not
                    // from the isOverTenVersion flag used for the current side.
                    if (infoHelper.BackupiOSVersion.Major >= 10)
                    {
                        string keyFolder = this._dataDal.dbKeyName.Substring(0, 2);
                        sourceItemPath = Path.Combine(this._sourceBackupPath, keyFolder);
                    }
                    else
                    {
                        sourceItemPath = this._sourceBackupPath;
                    }
                    // Called on the source call and contact database files before their manifest
                    // entries are recomputed.
                    CheckDBIsOpen(Path.Combine(sourceItemPath, this._dataDal.dbKeyName));
                    CheckDBIsOpen(Path.Combine(sourceItemPath, this._dataDal.callContactDBKeyName));

                    if (infoHelper.BackupiOSVersion.Major >= 10)
                    {
                        long dbFileSize;
                        byte[] checkSum;
                        UpdateManifestDBFile(sourceItemPath, this._dataDal.dbKeyName, out dbFileSize, out checkSum);
                        // For the 10+ layout, the size and checksum of the source backup's file
                        // are written into the source backup's manifest.
                        this._dataDal.UpdateManifestDB(this._sourceBackupPath, this._dataDal.dbKeyName, dbFileSize, checkSum);

                        //update source manifest.
                        long contactDBFileSize;
                        byte[] contactCheckSum;
                        string contactKeyFolder = this._dataDal.callContactDBKeyName.Substring(0, 2);
                        // The contact database entry is hashed from the source backup's subfolder,
                        // as the call database above is.
                        string contactItemPath = Path.Combine(this._sourceBackupPath, contactKeyFolder);
                        UpdateManifestDBFile(contactItemPath, this._dataDal.callContactDBKeyName, out contactDBFileSize,
                            out contactCheckSum);
                        this._dataDal.UpdateManifestDB(this._sourceBackupPath, this._dataDal.callContactDBKeyName,
                            contactDBFileSize,
                            contactCheckSum);
                    }
                    else
                    {
                        // Below version 10, the source entries are updated through
                        // UpdateTargetBackupItemMBDBFile, both from the flat source folder.
                        this.UpdateTargetBackupItemMBDBFile(sourceItemPath, this._dataDal.dbKeyName);
                        this.UpdateTargetBackupItemMBDBFile(sourceItemPath, this._dataDal.callContactDBKeyName);
                    }

                    //update current manifest.
                    if (this._dataDal.isOverTenVersion)
                    {
                        // The current backup's manifest is updated for both keys, each from its
                        // own two-character subfolder of the current path, mirroring the source
                        // update above.
                        long dbFileSize;
                        byte[] checkSum;
                        UpdateManifestDBFile(currentItemSecondPath, this._dataDal.dbKeyName, out dbFileSize,
                            out checkSum);
                        this._dataDal.UpdateManifestDB(this._currentBackupPath, this._dataDal.dbKeyName, dbFileSize,
                            checkSum);

                        long contactDBFileSize;
                        byte[] contactCheckSum;
                        string contactKeyFolder = this._dataDal.callContactDBKeyName.Substring(0, 2);
                        string contactItemPath = Path.Combine(this._currentBackupPath, contactKeyFolder);
                        UpdateManifestDBFile(contactItemPath, this._dataDal.callContactDBKeyName, out contactDBFileSize,
                            out contactCheckSum);
                        this._dataDal.UpdateManifestDB(
                            this._currentBackupPath, this._dataDal.callContactDBKeyName, contactDBFileSize, contactCheckSum);
                    }
                    else
                    {
                        // Below version 10 both entries use currentItemSecondPath, which in this
                        // branch equals the current backup root.
                        this.UpdateTargetBackupItemMBDBFile(currentItemSecondPath, this._dataDal.dbKeyName);
                        //update current manifest MBDB file.
                        this.UpdateTargetBackupItemMBDBFile(currentItemSecondPath, this._dataDal.callContactDBKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from path building, copying or manifest writing is logged with its
                // message only and turns into false. Steps completed before the exception stay in
                // place.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.Message);
                return false;
            }
            return true;
        }

        #region Insert delete data

        /// <summary>
        /// Insert delete data.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            if (this._dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return false;
            }
            // Only the current path is checked here, since UpdateTargetManifest writes only to the
            // current backup; the source path is still passed to GetSourceBackupInfo.
            if (string.IsNullOrEmpty(this._currentBackupPath))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // Unlike the merge path, the source info is always read here, and a false result stops
            // the method before anything is inserted.
            ToolsBag.Tool.InfoHelpSingle infoHelper = InfoHelpSingle.CreateInstence();

            //Get source backup information.
            if (!this._dataDal.GetSourceBackupInfo(infoHelper.BackupiOSVersion, this._sourceBackupPath))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Get source backup info failed.");
                return false;
            }

            try
            {
                // Takes the selected rows from CallHistoryDelItemList, not from
                // AddCallHistoryItems. A null or empty result inserts nothing but still goes on to
                // the manifest update.
                var deleted_data = this.GetCurrentDeletedData();
                if (deleted_data != null && deleted_data.Count > 0)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Ready deleted data insert to call count:" + deleted_data.Count.ToString());

                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Insert CallHistoryData delete data start");
                    this._dataDal.InsertRecovertDeletedData(deleted_data);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Insert CallHistoryData delete data finished");

                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery delete call is null.");
                }

            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Insert call data Failed. Message:" + ex.ToString());
                return false;
            }

            // The source manifest is not touched on this path, only the current backup's.
            return this.UpdateTargetManifest();
        }

        //update target manifest.
        private bool UpdateTargetManifest()
        {
            try
            {
                if (!string.IsNullOrEmpty(this._currentBackupPath))
                {
                    string dbCurrentFilePath = "";
                    string currentItemSecondPath = "";
                    // Uses the same path choice as UpdateManifest: a two-character key subfolder
                    // for isOverTenVersion, and the backup root otherwise.
                    if (this._dataDal.isOverTenVersion)
                    {
                        string itemSecondPath = this._dataDal.dbKeyName.Substring(0, 2);
                        currentItemSecondPath = Path.Combine(this._currentBackupPath, itemSecondPath);
                        dbCurrentFilePath = Path.Combine(currentItemSecondPath, this._dataDal.dbKeyName);
                    }
                    else
                    {
                        currentItemSecondPath = this._currentBackupPath;
                        dbCurrentFilePath = Path.Combine(this._currentBackupPath, this._dataDal.dbKeyName);
                    }

                    //Update current DB file in current folder(copy mode)
                    if (System.IO.File.Exists(this._dataDal.dbPath))
                    {
                        FileInfo dbSourceFile = new FileInfo(this._dataDal.dbPath);
                        if (ToolsBag.Tool.Tools.TryDeleteFile(dbCurrentFilePath))
                        {
                            dbSourceFile.CopyTo(dbCurrentFilePath);
                        }
                    }

                    // Runs after the copy, so the size and checksum are taken once the current
                    // file has been replaced.
                    if (this._dataDal.isOverTenVersion)
                    {
                        long dbFileSize;
                        byte[] checkSum;
                        UpdateManifestDBFile(currentItemSecondPath, this._dataDal.dbKeyName, out dbFileSize,
                            out checkSum);
                        this._dataDal.UpdateManifestDB(this._currentBackupPath, this._dataDal.dbKeyName, dbFileSize,
                            checkSum);

                        long contactDBFileSize;
                        byte[] contactCheckSum;
                        string contactKeyFolder = this._dataDal.callContactDBKeyName.Substring(0, 2);
                        string contactItemPath = Path.Combine(this._currentBackupPath, contactKeyFolder);
                        UpdateManifestDBFile(contactItemPath, this._dataDal.callContactDBKeyName, out contactDBFileSize,
                            out contactCheckSum);
                        this._dataDal.UpdateManifestDB(
                            this._currentBackupPath, this._dataDal.callContactDBKeyName, contactDBFileSize, contactCheckSum);
                    }
                    else
                    {
                        this.UpdateTargetBackupItemMBDBFile(currentItemSecondPath, this._dataDal.dbKeyName);
                        // In this branch currentItemSecondPath equals _currentBackupPath, so both
                        // entries come from the backup root.
                        this.UpdateTargetBackupItemMBDBFile(this._currentBackupPath, this._dataDal.callContactDBKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the exception message, unlike the insert failure path, which logs the
                // full exception text.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.Message);
                return false;
            }
            return true;
        }
        #endregion
    }
}
