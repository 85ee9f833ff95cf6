using System;
using SqliteDAO.DeviceData;

namespace RecoveryBLL.RecoveryData.Reminder
{
    class ReminderDeviceRecovery : RecoveryDeviceBase
    {
        private const string Issue = "Merge into a backup: call history, calendar, reminders, bookmarks and voicemail";

        public ReminderDeviceRecovery(ReminderDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
        }

        public override bool MergeInsertDataToDataBase()
        {
            throw new NotImplementedException(Issue);
        }

        public override bool InsertDeletedDataToDataBase()
        {
            throw new NotImplementedException(Issue);
        }
    }
}
