using System;
using SqliteDAO.DeviceData;

namespace RecoveryBLL.RecoveryData.Contact
{
    class ContactDeviceRecovery : RecoveryDeviceBase
    {
        private const string Issue = "Merge into a backup: contacts and messages";

        public ContactDeviceRecovery(ContactDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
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
