using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class ReminderDataDAL : AbstractData
    {
        public List<CalendarModel> ReminderItemList { get; set; }
        public List<CalendarModel> ReminderDelItemList { get; set; }
    }
}
