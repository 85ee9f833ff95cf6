/*
 * Writes chosen messages into the current backup's sms.db through SMSDataDAL. A merge loads the
 * source backup info, inserts the selected non-deleted messages by row id, then passes the
 * selected chats for the deleted-data insert, and updates the current backup only if neither
 * insert threw. The deleted-only path skips the source backup and ordinary messages. SelectedChats
 * rebuilds the chat list on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Message
{
    /// <summary>
    /// Merges the selected messages of a source backup, with the selected deleted messages, into the
    /// current backup's sms.db, or inserts only the selected deleted messages there.
    /// </summary>
    class MessageDeviceRecovery : RecoveryDeviceBase
    {
        private SMSDataDAL _dataDal;
        private string _sourceBackupPath;
        private string _currentBackupPath;

        public MessageDeviceRecovery(SMSDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }

        private List<SMSChatModel> SelectedChats()
        {
            // Chats without a message list are dropped, so the SelectMany that follows never sees
            // a null list.
            return (_dataDal.SMSItemList ?? new List<SMSChatModel>()).FindAll(c => c.IsSelected && c.MsgModelList != null);
        }

        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null || string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("SMSDataDAL or a backup path is null.");
                return false;
            }
            _dataDal.GetSourceBackupInfo(InfoHelpSingle.CreateInstence().BackupiOSVersion, _sourceBackupPath);
            try
            {
                // Only selected messages not flagged as deleted are sent here, by RowId; messages
                // flagged as deleted go through the whole-chat call below.
                List<int> list = SelectedChats().SelectMany(c => c.MsgModelList).Where(m => m.IsSelected && !m.IsDeleteData).Select(m => m.RowId).ToList();
                LogMessager.WriteInfo("Ready common data insert to message count:" + list.Count);
                _dataDal.InsertRecoverData(list);
                // Runs after the ordinary insert and inside the same try block, so an exception in
                // either call skips the backup update.
                _dataDal.InsertRecovertDeletedData(SelectedChats());
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert message data Failed. Message:" + ex.ToString());
                return false;
            }
            return UpdateCurrentBackupDatabase(_dataDal, _currentBackupPath);
        }

        /// <summary>
        /// Needs only the current backup path; no source backup info is loaded.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null || string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("SMSDataDAL or the current backup path is null.");
                return false;
            }
            try
            {
                _dataDal.InsertRecovertDeletedData(SelectedChats());
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert deleted message data Failed. Message:" + ex.ToString());
                return false;
            }
            return UpdateCurrentBackupDatabase(_dataDal, _currentBackupPath);
        }
    }
}
