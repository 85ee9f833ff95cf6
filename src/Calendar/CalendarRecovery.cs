using System;
using System.Collections.Generic;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData
{
    public class CalendarRecovery : RecoveryBase
    {
        private const string Issue = "Calendar, reminders, call history, bookmarks and Safari history: export";

        public CalendarRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
        }

        public override bool StartRecoveryData()
        {
            throw new NotImplementedException(Issue);
        }

        protected bool CreateTxtMethod(List<CalendarModel> calendarList, bool isCalendar)
        {
            throw new NotImplementedException(Issue);
        }

        protected bool CreateCsvMethod(List<CalendarModel> calendarList, bool isCalendar)
        {
            throw new NotImplementedException(Issue);
        }

        public override void CleanCachesData()
        {
        }
    }
}
