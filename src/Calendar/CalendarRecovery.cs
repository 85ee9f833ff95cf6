/*
 * Restores selected calendar events in one of three ways, chosen by the format given at
 * construction. CTDevice merges the source backup's selection into the current backup, and
 * DDTDevice inserts only deleted items; both go through CalendarDeviceRecovery, and the success
 * total is then read from the DAL. TEXT and CSV collect the selected non-reminder items from both
 * lists and write one file through SaveItemsToOneFile. CreateTxtMethod and CreateCsvMethod are
 * protected and take an isCalendar flag, which changes the file name between Calendar and
 * Reminder.
 */
using System.Collections.Generic;
using RecoveryBLL.RecoveryData.Calendar;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData
{
    /// <summary>
    /// Recovers selected calendar items either into device backup databases (CTDevice, DDTDevice)
    /// or as one exported text or CSV file.
    /// </summary>
    public class CalendarRecovery : RecoveryBase
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        public CalendarRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns null when no data source is set, otherwise the selected calendar items (not
        /// reminders) from both the normal and the deleted lists.
        /// </summary>
        private List<CalendarModel> GetRecoverCalendarData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("CalendarDataDAL is null.");
                return null;
            }

            List<CalendarModel> calendarList = new List<CalendarModel>();
            CalendarDataDAL dal = (CalendarDataDAL)RecoverDataDal;
            if (dal.AddCalendarItemList != null)
            {
                // Reminders are filtered out here even when selected, so only events reach the
                // export.
                calendarList.AddRange(dal.AddCalendarItemList.FindAll(n => n.IsSelected && !n.IsReminder));
            }
            if (dal.CalendarDelItemList != null)
            {
                calendarList.AddRange(dal.CalendarDelItemList.FindAll(n => n.IsSelected && !n.IsReminder));
            }
            return calendarList;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery Calendar--------");
            CurrCount = 0;
            bool result = false;

            // Merging needs both the source and the current backup paths; if either is missing,
            // the method returns before the DAL is touched.
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;

                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (CalendarDataDAL)RecoverDataDal;
                CalendarDeviceRecovery deviceRec = new CalendarDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.MergeInsertDataToDataBase();
                // The DAL keeps its own counters during the insert, so the total is read after the
                // call: 4 merged, 1 deleted and 2 repeats give 7.
                SuccessCount = dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert calendar data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                // Only the current backup is required, because just the deleted items are written.
                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (CalendarDataDAL)RecoverDataDal;
                CalendarDeviceRecovery deviceRec = new CalendarDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.InsertDeletedDataToDataBase();
                SuccessCount = dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert deleted calendar data complete! result:" + result);
            }
            else
            {
                // Unlike the bookmark and call history exports, this file export also requires
                // SourceBackupPath.
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;

                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Calendar))
                    return false;

                // The folder exists before the selection is checked, so an empty selection leaves
                // an empty folder and returns false.
                List<CalendarModel> calendarList = GetRecoverCalendarData();
                if (calendarList == null || calendarList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery Calendar data is null.");
                    return false;
                }
                TotalCount = calendarList.Count;

                switch (_recoveryFormat)
                {
                    case RecoveryFormat.TEXT:
                        // Passing true makes the file take the Calendar name instead of Reminder.
                        result = this.CreateTxtMethod(calendarList, true);
                        break;
                    case RecoveryFormat.CSV:
                        result = this.CreateCsvMethod(calendarList, true);
                        break;
                    // Formats other than TEXT and CSV leave the result false.
                    default:
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery Calendar End--------");
            return result;
        }

        /// <summary>
        /// One text file of all items, named Calendar or Reminder.
        /// </summary>
        protected bool CreateTxtMethod(List<CalendarModel> calendarList, bool isCalendar)
        {
            CalendarTXTRecovery txtRecovery = new CalendarTXTRecovery(isCalendar);
            txtRecovery.Culture = Culture;
            // The identity lambda writes the item lines unchanged, with no header.
            return SaveItemsToOneFile(calendarList, txtRecovery.CreateDataContent, lines => lines, txtRecovery.GetRecoveryItemName(), ".txt");
        }

        /// <summary>
        /// One CSV file of all items with its header, named Calendar or Reminder.
        /// </summary>
        protected bool CreateCsvMethod(List<CalendarModel> calendarList, bool isCalendar)
        {
            CalendarCSVRecovery csvRecovery = new CalendarCSVRecovery(isCalendar);
            csvRecovery.Culture = Culture;
            return SaveItemsToOneFile(calendarList, csvRecovery.CreateDataContent, lines =>
            {
                // The header is inserted at index 0 so it comes before the first row.
                lines.Insert(0, csvRecovery.CreateCSVFileHeadData());
                return lines;
            }, csvRecovery.GetRecoveryItemName(), ".csv");
        }

        public override void CleanCachesData()
        {
        }
    }
}
