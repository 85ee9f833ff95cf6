/*
 * Writes chosen contacts into the current backup's address book data through ContactDataDAL. A
 * merge first loads the source backup info, inserts the selected ordinary contacts by row id and
 * then the selected deleted contacts, and only after both succeed pushes the changes into the
 * current backup. The deleted-only path skips the source backup and the ordinary contacts. Any
 * exception from the inserts is logged and turns into false, with no update of the current backup.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Contact
{
    /// <summary>
    /// Merges the selected contacts of a source backup, with the selected deleted contacts, into the
    /// current backup's address book, or inserts only the selected deleted contacts there.
    /// </summary>
    class ContactDeviceRecovery : RecoveryDeviceBase
    {
        private ContactDataDAL _dataDal;
        private string _sourceBackupPath;
        private string _currentBackupPath;

        public ContactDeviceRecovery(ContactDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }

        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null || string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("ContactDataDAL or a backup path is null.");
                return false;
            }
            // This runs outside the try block, so an exception here is not caught by this method.
            _dataDal.GetSourceBackupInfo(InfoHelpSingle.CreateInstence().BackupiOSVersion, _sourceBackupPath);
            try
            {
                // A null list is treated as empty; only the selected contacts are passed on, and
                // only by RowId.
                List<ContactModel> list = (_dataDal.ContactItemList ?? new List<ContactModel>()).FindAll(n => n.IsSelected);
                LogMessager.WriteInfo("Ready common data insert to contact count:" + list.Count);
                _dataDal.InsertRecoverData(list.ConvertAll(n => n.RowId));
                // Deleted contacts are inserted after the ordinary ones, inside the same try
                // block, so a failure in either returns false.
                InsertDeleted();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert contact data Failed. Message:" + ex.ToString());
                return false;
            }
            // The current backup is updated only when both inserts ran without an exception.
            return UpdateCurrentBackupDatabase(_dataDal, _currentBackupPath);
        }

        private void InsertDeleted()
        {
            List<ContactModel> list = (_dataDal.ContactDelItemList ?? new List<ContactModel>()).FindAll(n => n.IsSelected);
            LogMessager.WriteInfo("Ready deleted data insert to contact count:" + list.Count);
            _dataDal.InsertRecovertDeletedData(list);
        }

        /// <summary>
        /// Needs no source path and does not load the source backup info.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null || string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("ContactDataDAL or the current backup path is null.");
                return false;
            }
            try
            {
                InsertDeleted();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert deleted contact data Failed. Message:" + ex.ToString());
                return false;
            }
            return UpdateCurrentBackupDatabase(_dataDal, _currentBackupPath);
        }
    }
}
