/*
 * Recovers selected bookmark records into an iOS backup, then refreshes that backup's file index
 * so it lists the changed bookmark database. MergeInsertDataToDataBase loads source-backup info
 * into the shared BookmarkDataDAL and inserts the selected live and deleted records through it. It
 * then calls UpdateManifest, which copies the DAL's working database into the current backup and
 * updates the index of both the source and current backups. InsertDeletedDataToDataBase is a
 * narrower path: it writes only the DAL's separate deleted-item list and then calls
 * UpdateTargetManifest, which touches the current backup alone. Both paths return false on a null
 * DAL, a missing path or any caught exception.
 */
#region Using Directives
using System;
using System.IO;
using System.Collections.Generic;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;
using RecoveryBLL.Interface;
#endregion
namespace RecoveryBLL.RecoveryData.Bookmark
{
    public class BookmarkDeviceRecovery : RecoveryDeviceBase
    {
        #region // Properties
        /// <summary>
        /// Data container object.
        /// </summary>
        private SqliteDAO.DeviceData.BookmarkDataDAL _dataDal = null;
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
        public BookmarkDeviceRecovery(SqliteDAO.DeviceData.BookmarkDataDAL dataDal)
        {
            // With only the DAL set, both backup paths stay empty. MergeInsertDataToDataBase and
            // InsertDeletedDataToDataBase therefore return false at their path checks, and this
            // instance can only serve the Get methods.
            _dataDal = dataDal;
        }
        /// <summary>
        /// Construct method.
        /// </summary>
        /// <param name="dataDal">The device data container object.</param>
        /// <param name="sourceBackupPath">The source backup path.</param>
        /// <param name="currentBackupPath">The current backup path.</param>
        public BookmarkDeviceRecovery(SqliteDAO.DeviceData.BookmarkDataDAL dataDal,
            string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            // The source path is needed only by the merge path, which also updates this backup's
            // index. The deleted-data path needs just the current backup path.
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }
        #endregion
        #region
        /// <summary>
        /// Get Recover data.
        /// </summary>
        /// <returns>Collection of recovery data.</returns>
        public List<BookmarkModel> GetRecoverDeviceData()
        {
            // Every public method starts with this guard; here the result is null rather than an
            // empty list.
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }

            // Stays null when the DAL has no add list; otherwise FindAll returns a list, possibly
            // empty. That is why MergeInsertDataToDataBase tests both null and Count.
            List<BookmarkModel> recoveryList = null;
            if (_dataDal.AddBookmarkItemList != null)
            {
                // Picks items the user selected that are not flagged as deleted data.
                // GetRecoverDeletedDeviceData takes the selected items that are flagged from the
                // same list, so each selected item lands in exactly one of the two results.
                recoveryList =
                    _dataDal.AddBookmarkItemList.FindAll(n => n.IsSelected && !n.IsDeleteData);
            }
            return recoveryList;
        }
        /// <summary>
        /// Gets the new deleted data.
        /// </summary>
        /// <returns>New delete data need recovery.</returns>
        public List<BookmarkModel> GetCurrentDeletedData()
        {
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }
            List<BookmarkModel> recoveryList = null;
            // Reads the DAL's separate deleted-item list, not the add list, so these items are not
            // the ones GetRecoverDeletedDeviceData returns. Only the selection flag filters them.
            if (_dataDal.BookmarkDelItemList != null)
            {
                recoveryList =
                    _dataDal.BookmarkDelItemList.FindAll(n => n.IsSelected);
            }
            return recoveryList;
        }
        /// <summary>
        /// Get Recover Deleted Data.
        /// </summary>
        /// <returns>Deleted Data to be recovery.</returns>
        public List<BookmarkModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }
            // Unlike the other two getters, a missing add list yields an empty list here rather
            // than null.
            List<BookmarkModel> list = new List<BookmarkModel>();
            if (_dataDal.AddBookmarkItemList != null)
            {
                List<BookmarkModel> recoveryList =
                    _dataDal.AddBookmarkItemList.FindAll(n => n.IsSelected && n.IsDeleteData);
                if (recoveryList != null)
                {
                    foreach (BookmarkModel model in recoveryList)
                    {
                        list.Add(model);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Merge insert data to Data Base.
        /// </summary>
        /// <returns>Is merge data to database successful.</returns>
        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return false;
            }
            // Both paths are required: the source path feeds GetSourceBackupInfo and the
            // source-side index update in UpdateManifest.
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // Source version info must be on the DAL before the inserts run. For a backup without
            // IsiCloud9Backup set, it is read from the source backup itself. Otherwise only the
            // version held by the shared info singleton is assigned.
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
                // Live records are inserted before deleted ones. If the first insert throws, the
                // second is skipped and the catch returns before any manifest work.
                List<BookmarkModel> list = GetRecoverDeviceData();
                if (list != null && list.Count > 0)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Ready common data insert to bookmark count:" + list.Count.ToString());
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge BookmarkData start");
                    _dataDal.InsertRecoverData(list);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge BookmarkData finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery Bookmarks is null.");
                }
                
                // An empty result here is not an error: it is logged and the method still goes on
                // to the manifest update.
                List<BookmarkModel> deletedList = GetRecoverDeletedDeviceData();
                if (deletedList != null && deletedList.Count > 0)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Ready deleted data insert to bookmark count:" + deletedList.Count.ToString());
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge BookmarkData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedList);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Merge BookmarkData delete data finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery delete bookmark is null.");
                }

            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Insert bookmarks data Failed. Message:" + ex.ToString());
                return false;
            }
            // The merge reports the manifest step's result, so inserts that succeeded still yield
            // false if the index update fails.
            return UpdateManifest();
        }
        /// <summary>
        /// Update ManifestDB or MBDB.
        /// </summary>
        private bool UpdateManifest()
        {
            // Updates two backups in turn. The current backup gets a fresh copy of the DAL's
            // working database plus an index entry, and the source backup gets an index entry for
            // its own database file. Any exception is logged and returns false; this includes the
            // one Substring throws for a key shorter than two characters.
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            try
            {
                // An empty current path skips all work and still returns true;
                // MergeInsertDataToDataBase has already rejected that case before calling here.
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string targetDataBasePath = "";
                    string targetBackupPath = "";
                    // When isOverTenVersion is set, files sit in a subfolder named by the key's
                    // first two characters. For example, key "abcdef" under root R gives folder
                    // R\ab and file R\ab\abcdef. Otherwise the file sits directly under R.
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

                    // The target is deleted first because FileInfo.CopyTo without the overwrite
                    // flag throws when the destination exists. If TryDeleteFile reports failure,
                    // the copy is skipped and the old target file stays. If the working database
                    // is missing, nothing is copied, but the index steps below still run.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        FileInfo info = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(targetDataBasePath))
                        {
                            info.CopyTo(targetDataBasePath);
                        }
                    }

                    string targetDBPath = "";
                    // The source side picks its layout from the backup iOS version in the shared
                    // singleton, where major 10 or above means the two-character subfolder. It
                    // does not use the DAL's isOverTenVersion flag, which governs the current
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

                    // Runs on the source database path before that backup's index is rewritten.
                    CheckDBIsOpen(Path.Combine(targetDBPath, _dataDal.dbKeyName));
                    if (infoHelp.BackupiOSVersion.Major >= 10)
                    {
                        long size;
                        byte[] fileName;
                        // The helper reports the file's size and a name value through out
                        // parameters. Both go unchanged to the DAL, which writes them into the
                        // index of the backup rooted at _sourceBackupPath.
                        UpdateManifestDBFile(targetDBPath, _dataDal.dbKeyName, out size, out fileName);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, size, fileName);
                    }
                    else
                    {
                        // Older layouts keep their index in an MBDB file instead, which is updated
                        // for this key directly.
                        UpdateTargetBackupItemMBDBFile(targetDBPath, _dataDal.dbKeyName);
                    }


                    // Same index update for the current backup. It uses the folder computed at the
                    // top, so the entry describes the copy just made.
                    if (_dataDal.isOverTenVersion)
                    {
                        long size;
                        byte[] fileName;
                        UpdateManifestDBFile(targetBackupPath, _dataDal.dbKeyName, out size, out fileName);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, size, fileName);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(
                            targetBackupPath, _dataDal.dbKeyName);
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
        /// Insert Delete Data To DataBase
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return false;
            }
            // Only the current backup path is checked, since this path never reads or updates the
            // source backup.
            if (string.IsNullOrEmpty(_currentBackupPath))
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            try
            {
                // Takes items from the DAL's deleted-item list. Unlike the merge path, no
                // GetSourceBackupInfo step runs before inserting.
                List<BookmarkModel> deletedList = GetCurrentDeletedData();
                if (deletedList != null && deletedList.Count > 0)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Ready deleted data insert to bookmark count:" + deletedList.Count.ToString());
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Insert BookmarkData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedList);
                    ToolsBag.SysLog.LogMessager.WriteInfo("----Step----:Insert BookmarkData delete data finished");
                }
                else
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get recovery delete bookmark is null.");
                }
            }
            catch (Exception ex)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Insert bookmarks data Failed. Message:" + ex.ToString());
                return false;
            }
            // Called after the insert, so the index matches the file in the target.
            return UpdateTargetManifest();
        }
        /// <summary>
        /// Update target manifestDB or MBDB.
        /// </summary>
        private bool UpdateTargetManifest()
        {
            // Repeats the current-backup half of UpdateManifest: same path layout, same
            // delete-then-copy of the working database and same index update. It has no
            // source-backup step and no CheckDBIsOpen call.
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
                        UpdateTargetBackupItemMBDBFile(
                            targetBackupPath, _dataDal.dbKeyName);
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
