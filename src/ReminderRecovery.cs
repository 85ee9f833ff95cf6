/*
 * Recovers reminder entries in one of two ways. For device formats, the entries are written into
 * another device backup through ReminderDeviceRecovery. Otherwise, the selected entries are
 * exported as text or CSV files. The class reuses CalendarRecovery for the file writers and the
 * shared counters. StartRecoveryData is the entry point, and GetRecoverReminderData supplies the
 * rows for the export branch.
 */
using RecoveryBLL.RecoveryData.Reminder;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System.Collections.Generic;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData
{
    public class ReminderRecovery : CalendarRecovery
    {
        /// <summary>
        /// Kept here as well as handed to the base constructor, so StartRecoveryData can pick its
        /// branch from it.
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        public ReminderRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData, recoveryFormat)
        {
            this._recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns null only when no DAL is set. Otherwise it returns a list, possibly empty, with
        /// matching normal items first and matching deleted items after them.
        /// </summary>
        private List<CalendarModel> GetRecoverReminderData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("ReminderDataDAL is null.");
                return null;
            }

            List<CalendarModel> reminderList = new List<CalendarModel>();

            // The cast assumes the DAL given to this class is a ReminderDataDAL. Any other type
            // makes the cast throw.
            ReminderDataDAL dal = (ReminderDataDAL)RecoverDataDal;
            if (dal.ReminderItemList!=null)
            {
                // A row must be both selected and flagged as a reminder. Selected calendar entries
                // that are not reminders are left out.
                List<CalendarModel> normalList = dal.ReminderItemList.FindAll(n => { return n.IsSelected && n.IsReminder; });
                if (normalList!=null)
                {
                    reminderList.AddRange(normalList);
                }
            }

            if (dal.ReminderDelItemList != null)
            {
                // Deleted rows pass the same filter, so both lists are exported together in one
                // run.
                List<CalendarModel> delList = dal.ReminderDelItemList.FindAll(n => { return n.IsSelected && n.IsReminder; });
                if (delList != null)
                {
                    reminderList.AddRange(delList);
                }
            }
            return reminderList;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery Reminder--------");
            CurrCount = 0;
            bool result = false;

            // CTDevice merges into the current backup and needs both paths. DDTDevice inserts
            // deleted rows and checks only CurrentBackupPath.
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;

                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (ReminderDataDAL)RecoverDataDal;
                ReminderDeviceRecovery deviceRec = new ReminderDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.MergeInsertDataToDataBase();

                // Repeated rows count as successes together with inserted and deleted ones.
                // TotalCount is not set in the device branches.
                SuccessCount=dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert reminder data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (ReminderDataDAL)RecoverDataDal;
                ReminderDeviceRecovery deviceRec = new ReminderDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.InsertDeletedDataToDataBase();

                SuccessCount=dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert deleted reminder data complete! result:" + result);
            }
            else
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;

                // The export folder is created before the data is read, so it exists even when the
                // run then stops for having no rows.
                var caches = RecoveryCaches.CreateInstence();
                if (!caches.CreateRecoverExportPath(RecoveryDataEnum.Reminder))
                    return false;


                List<CalendarModel> reminderList = GetRecoverReminderData();

                if (reminderList == null || reminderList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery Reminder data is null.");
                    return false;
                }
                TotalCount = reminderList.Count;

                // Only TEXT and CSV write files. Any other format falls through with result still
                // false.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.TEXT:
                        result = this.CreateTxtMethod(reminderList, false);
                        break;
                    case RecoveryFormat.CSV:
                        result = this.CreateCsvMethod(reminderList, false);
                        break;
                    default:
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery Reminder End--------");

            return result;
        }

        public override void CleanCachesData()
        {
        }
    }
}
