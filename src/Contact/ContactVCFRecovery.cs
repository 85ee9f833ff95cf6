using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.Contact
{
    class ContactVCFRecovery : DetailBaseRecovery
    {
        private const string Issue = "Contacts: vCard and CSV export, sync to Outlook, and the example";

        public override string GetFileName(DataBaseModel model)
        {
            throw new NotImplementedException(Issue);
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            throw new NotImplementedException(Issue);
        }
    }
}
