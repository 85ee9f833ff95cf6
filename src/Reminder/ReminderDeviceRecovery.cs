using RecoveryBLL.RecoveryData.Calendar;
using SqliteDAO.DeviceData;

namespace RecoveryBLL.RecoveryData.Reminder
{
    /// <summary>
    /// Merges reminders into the current backup's Calendar.sqlitedb, as the calendar does.
    /// </summary>
    class ReminderDeviceRecovery : CalendarDeviceRecovery
    {
        public ReminderDeviceRecovery(ReminderDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
            : base(dataDal, sourceBackupPath, currentBackupPath)
        {
        }
    }
}
