using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class ContactDataDAL : AbstractData
    {
        public List<ContactModel> ContactItemList { get; set; }
        public List<ContactModel> ContactDelItemList { get; set; }
    }
}
