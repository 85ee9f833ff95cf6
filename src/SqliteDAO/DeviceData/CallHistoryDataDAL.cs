/*
 * Merges call records into a working copy of a backup's CallHistory.storedata. Recovered calls are
 * copied from the source by Z_PK, and those whose ZUNIQUE_ID is already present count as repeats.
 * Deleted calls are written as new ZCALLRECORD rows.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class CallHistoryDataDAL : AbstractData
    {
        public List<CallHistoryModel> AddCallHistoryItems { get; set; }
        public List<CallHistoryModel> CallHistoryDelItemList { get; set; }

        public string callContactDBKeyName;

        public CallHistoryDataDAL()
        {
        }

        public CallHistoryDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/CallHistoryDB/CallHistory.storedata")
        {
            // This is the same SHA-1 key that ContactDataDAL's constructor gives its dbKeyName,
            // since it hashes the same domain and path.
            callContactDBKeyName = CreateManifestFileKey("HomeDomain-Library/AddressBook/AddressBook.sqlitedb");
        }

        public void InsertRecoverData(List<int> rowIdList)
        {
            InsertRecoverRows("ZCALLRECORD", "Z_PK", "ZUNIQUE_ID", rowIdList);
        }

        public void InsertRecovertDeletedData(List<CallHistoryModel> deletedList)
        {
            // Z_PK is not set here; the new row's key comes from the database on insert.
            InsertDeletedRows("ZCALLRECORD", deletedList, call => new Dictionary<string, object>
            {
                { "ZADDRESS", call.Address },
                { "ZNAME", call.Name },
                { "ZDATE", call.Date },
                { "ZDURATION", call.Duration },
                { "ZUNIQUE_ID", Guid.NewGuid().ToString().ToUpper() },
            });
        }
    }
}
