/*
 * Recovers selected calendar records into an iOS backup, then refreshes the backup's file index
 * for the changed calendar database. The full merge reads source-backup details into the shared
 * CalendarDataDAL. It then passes the DAL the row IDs of selected live items and the selected
 * deleted-flag items. Finally it copies the DAL's working database into the current backup and
 * updates the indexes of both the source and current backups. A second entry point writes only the
 * DAL's own deleted-item list and updates the current backup alone. Each entry point logs and
 * returns false on a null DAL, a missing path or a caught exception.
 */
#region Using Directives
using System;
using System.IO;
using System.Collections.Generic;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;
#endregion
namespace RecoveryBLL.RecoveryData.Calendar
{
    /// <summary>
    /// Calendar recovery for device.
    /// </summary>
    public  class CalendarDeviceRecovery : RecoveryDeviceBase
    {
        #region
        /// <summary>
        /// Data container object.
        /// </summary>
        private SqliteDAO.DeviceData.CalendarDataDAL _dataDal = null;
        /// <summary>
        /// Source backup path.
        /// </summary>
        private string _sourceBackupPath = "";
        /// <summary>
        /// The current backup path.
        /// </summary>
        private string _currentBackupPath = "";
        #endregion
        #region // Construct.
        /// <summary>
        /// Construct method.
        /// </summary>
        /// <param name="dataDal">Device Data conatiner.</param>
        public CalendarDeviceRecovery(SqliteDAO.DeviceData.CalendarDataDAL dataDal)
        {
            // Only the DAL is set here, so both paths stay empty and each database-writing method
            // returns false at its path check.
            _dataDal = dataDal;
        }
        /// <summary>
        /// Construct method.
        /// </summary>
        /// <param name="dataDal">The device data container object.</param>
        /// <param name="sourceBackupPath">The source backup path.</param>
        /// <param name="currentBackupPath">The current backup path.</param>
        public CalendarDeviceRecovery(SqliteDAO.DeviceData.CalendarDataDAL dataDal, 
            string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            // The source path is required by MergeInsertDataToDataBase alone;
            // InsertDeletedDataToDataBase checks just the current path.
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }
        #endregion
        #region
        /// <summary>
        /// Get Recover data.
        /// </summary>
        /// <returns>Collection of recovery data.</returns>
        public List<int> GetRecoverDeviceData()
        {
            // A null DAL gives null here, whereas a missing add list below gives an empty list.
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return null;
            }

            // Returns row IDs rather than models, because InsertRecoverData takes IDs; selected
            // live items are identified to the DAL by RowID.
            List<int> list = new List<int>();
            if (_dataDal.AddCalendarItemList != null)
            {
                // Selected items without the deleted flag. The flagged ones go to
                // GetRecoverDeletedDeviceData, so each selected item is handled once.
                List<CalendarModel> recoveryList = 
                    _dataDal.AddCalendarItemList.FindAll(n => n.IsSelected && !n.IsDeleteData);
                if (recoveryList != null)
                {
                    foreach (CalendarModel model in recoveryList)
                    {
                        list.Add(model.RowID);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Get Recover Deleted Data.
        /// </summary>
        /// <returns>Deleted Data to be recovery.</returns>
        public List<CalendarModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return null;
            }
            // Whole models are collected here because InsertRecovertDeletedData receives the
            // records themselves, not their IDs.
            List<CalendarModel> list = new List<CalendarModel>();
            if (_dataDal.AddCalendarItemList != null)
            {
                List<CalendarModel> recoveryList =
                    _dataDal.AddCalendarItemList.FindAll(n => n.IsSelected && n.IsDeleteData);
                if (recoveryList != null)
                {
                    foreach (CalendarModel model in recoveryList)
                    {
                        list.Add(model);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Get current new deleted data.
        /// </summary>
        /// <returns>New deleted data.</returns>
        public List<CalendarModel> GetCurrentDeletedData()
        {
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return null;
            }
            // Null when the DAL has no deleted-item list; otherwise the selected entries, possibly
            // none. This list is separate from the add list filtered by the two methods above.
            List<CalendarModel> recoveryList = null;
            if (_dataDal.CalendarDelItemList != null)
            {
                recoveryList =
                    _dataDal.CalendarDelItemList.FindAll(n => n.IsSelected);
            }
            return recoveryList;
        }
        /// <summary>
        /// Merge insert data to Data Base.
        /// </summary>
        /// <returns>Is merge data to database successful.</returns>
        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }
            // Both paths are needed: the source path feeds GetSourceBackupInfo and the source-side
            // index update in UpdateManifest.
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // Version info must be on the DAL before inserting. It is read from the source backup
            // unless IsiCloud9Backup is set, in which case only the singleton's version is
            // assigned.
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            if (!infoHelp.IsiCloud9Backup)
            {
                _dataDal.GetSourceBackupInfo(infoHelp.BackupiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = infoHelp.BackupiOSVersion;
            }

            // An insert failure is logged and returns false, with the current backup left as it
            // was.
            try
            {
                // Live row IDs are inserted first. An exception there skips the deleted-item
                // insert and the manifest step entirely.
                List<int> list = GetRecoverDeviceData();
                if (list != null && list.Count > 0)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Ready common data insert to calendar count:" + list.Count.ToString());
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData start");
                    _dataDal.InsertRecoverData(list);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery calendar is null.");
                }
                // No deleted items is a normal outcome: it is only logged, and the manifest update
                // still runs.
                List<CalendarModel> deletedList = GetRecoverDeletedDeviceData();
                if (deletedList != null && deletedList.Count > 0)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Ready deleted data insert to calendar count:" + deletedList.Count.ToString());
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedList);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData delete data finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery delete calendarData is null.");
                }

            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Insert calendar data Failed. Message:" + ex.ToString());
                return false;
            }
            // The overall result is the manifest step's result, even when both inserts succeeded.
            return UpdateManifest();
        }
        /// <summary>
        /// Update ManifestDB or MBDB.
        /// </summary>
        private bool UpdateManifest()
        {
            // Updates the current backup with a copy of the working database and its index entry,
            // then updates the source backup's index for its own file. Any exception, such as
            // Substring failing on a key shorter than two characters, is logged and turns into
            // false.
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            try
            {
                // An empty current path makes this a no-op that returns true; the merge entry
                // point has already rejected that case.
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string targetDataBasePath = "";
                    string targetBackupPath = "";
                    // With isOverTenVersion set, the file lives in a subfolder named by the key's
                    // first two characters. For example, key "abcdef" under root R gives
                    // R\ab\abcdef; without the flag it is R\abcdef.
                    if (_dataDal.isOverTenVersion)
                    {
                        string subPath = _dataDal.dbKeyName.Substring(0, 2);
                        targetBackupPath = Path.Combine(_currentBackupPath, subPath);
                        targetDataBasePath = Path.Combine(targetBackupPath, _dataDal.dbKeyName);
                    }
                    else
                    {
                        targetBackupPath = _currentBackupPath;
                        targetDataBasePath = Path.Combine(
                            _currentBackupPath, _dataDal.dbKeyName);
                    }

                    // FileInfo.CopyTo without overwrite throws if the destination exists, hence
                    // the delete first. When TryDeleteFile reports failure, the existing target is
                    // kept and the copy is skipped. A missing working database skips the copy, but
                    // the index steps still run.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        FileInfo info = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(targetDataBasePath))
                        {
                            info.CopyTo(targetDataBasePath);
                        }
                    }

                    // Set database path.
                    string targetDBPath = "";
                    // The source backup's layout comes from the singleton's iOS version (major 10
                    // or above means the subfolder), not from the DAL flag used for the current
                    // backup.
                    if (infoHelp.BackupiOSVersion.Major >= 10)
                    {
                        string subPath = _dataDal.dbKeyName.Substring(0, 2);
                        targetDBPath = Path.Combine(_sourceBackupPath, subPath);
                    }
                    else
                    {
                        targetDBPath = _sourceBackupPath;
                    }

                    // Called on the source database file before its backup's index is rewritten.
                    CheckDBIsOpen(Path.Combine(targetDBPath, _dataDal.dbKeyName));
                    if (infoHelp.BackupiOSVersion.Major >= 10)
                    {
                        long size;
                        byte[] fileName;
                        // The size and name value reported through the out parameters are handed
                        // unchanged to the DAL, which records them in the index of the backup at
                        // _sourceBackupPath.
                        UpdateManifestDBFile(targetDBPath, _dataDal.dbKeyName, out size, out fileName);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, size, fileName);
                    }
                    else
                    {
                        // Before major version 10 the index is an MBDB file, updated here for this
                        // key.
                        UpdateTargetBackupItemMBDBFile(targetDBPath, _dataDal.dbKeyName);
                    }

                    // Index update for the current backup, using the folder where the copy was
                    // just placed.
                    if (_dataDal.isOverTenVersion)
                    {
                        long size;
                        byte[] fileName;
                        UpdateManifestDBFile(targetBackupPath, _dataDal.dbKeyName, out size, out fileName);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, size, fileName);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(targetBackupPath, _dataDal.dbKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Is calendar data recovery successful.
        /// </summary>
        /// <returns>ture: successful; false: failed.</returns>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }
            // Only the current path matters here because the source backup is never touched on
            // this path.
            if (string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            try
            {
                // Uses the DAL's own deleted-item list. Unlike the merge path, no
                // GetSourceBackupInfo step runs first.
                List<CalendarModel> deletedList = GetCurrentDeletedData();
                if (deletedList != null && deletedList.Count > 0)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Ready deleted data insert to calendar count:" + deletedList.Count.ToString());
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Insert calendarData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedList);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Insert calendarData delete data finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery delete calendarData is null.");
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Insert calendar data Failed. Message:" + ex.ToString());
                return false;
            }
            // Called after the insert, so the index always matches the file in the target.
            return UpdateTargetManifest();
        }
        /// <summary>
        /// Update target manifestDB or MBDB.
        /// </summary>
        private bool UpdateTargetManifest()
        {
            // The current-backup half of UpdateManifest: same layout choice, same delete-then-copy
            // and same index update. It has no source-backup index step and no CheckDBIsOpen call.
            try
            {
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string targetDataBasePath = "";
                    string targetBackupPath = "";
                    if (_dataDal.isOverTenVersion)
                    {
                        string subPath = _dataDal.dbKeyName.Substring(0, 2);
                        targetBackupPath = Path.Combine(_currentBackupPath, subPath);
                        targetDataBasePath = Path.Combine(targetBackupPath, _dataDal.dbKeyName);
                    }
                    else
                    {
                        targetBackupPath = _currentBackupPath;
                        targetDataBasePath = Path.Combine(
                            _currentBackupPath, _dataDal.dbKeyName);
                    }

                    if (File.Exists(_dataDal.dbPath))
                    {
                        FileInfo info = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(targetDataBasePath))
                        {
                            info.CopyTo(targetDataBasePath);
                        }
                    }

                    if (_dataDal.isOverTenVersion)
                    {
                        long size;
                        byte[] fileName;
                        UpdateManifestDBFile(targetBackupPath, _dataDal.dbKeyName, out size, out fileName);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, size, fileName);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(targetBackupPath, _dataDal.dbKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.Message);
                return false;
            }
            return true;
        }
        #endregion
    }
}
