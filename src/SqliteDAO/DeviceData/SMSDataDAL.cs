using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class SMSDataDAL : AbstractData
    {
        public List<SMSChatModel> SMSItemList { get; set; }
    }
}
