/*
 * Restores selected calls in one of three ways, chosen by the format. CTDevice merges the source
 * backup's selection into the current backup, and DDTDevice inserts only the deleted calls; both
 * use CallHistoryDeviceRecovery and then read merged, deleted and repeated counts from the DAL.
 * HTML and TEXT gather the selected calls from both lists and write them into one file with
 * SaveItemsToOneFile. For HTML, each call becomes one table row, and the page is assembled around
 * all the rows.
 */
using System.Collections.Generic;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData.CallHistory
{
    /// <summary>
    /// Recovers selected calls either into device backup databases (CTDevice, DDTDevice) or as one
    /// exported HTML or text file.
    /// </summary>
    public class CallHistoryRecovery : RecoveryBase
    {
        private RecoveryFormat _recoveryFormat;

        public CallHistoryRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns null when no data source is set; otherwise the selected calls, with those from
        /// the added list first and the deleted ones after.
        /// </summary>
        private List<CallHistoryModel> GetRecoverCallHistoryData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }

            List<CallHistoryModel> callList = new List<CallHistoryModel>();
            CallHistoryDataDAL dal = (CallHistoryDataDAL)RecoverDataDal;
            if (dal.AddCallHistoryItems != null)
            {
                callList.AddRange(dal.AddCallHistoryItems.FindAll(n => n.IsSelected));
            }
            if (dal.CallHistoryDelItemList != null)
            {
                callList.AddRange(dal.CallHistoryDelItemList.FindAll(n => n.IsSelected));
            }
            return callList;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery CallHistory--------");
            CurrCount = 0;
            bool result = false;

            // Merging requires both backup paths and returns false before any DAL work if either
            // is empty.
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;

                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (CallHistoryDataDAL)RecoverDataDal;
                CallHistoryDeviceRecovery deviceRec = new CallHistoryDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.MergeInsertDataToDataBase();
                // The sum is taken from the DAL after the merge, so it includes deleted and
                // repeated rows as well as merged ones.
                SuccessCount = dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert call history data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                // Only the current backup path is checked, since no source rows are merged.
                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (CallHistoryDataDAL)RecoverDataDal;
                CallHistoryDeviceRecovery deviceRec = new CallHistoryDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.InsertDeletedDataToDataBase();
                SuccessCount = dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert deleted call history data complete! result:" + result);
            }
            else
            {
                // The export path needs no backup path at all; it only needs the export folder to
                // be created.
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.CallHistory))
                    return false;

                List<CallHistoryModel> callList = GetRecoverCallHistoryData();
                if (callList == null || callList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery CallHistory data is null.");
                    return false;
                }
                TotalCount = callList.Count;

                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        CallHistoryHTMLRecovery htmlRecovery = new CallHistoryHTMLRecovery();
                        htmlRecovery.Culture = Culture;
                        // Each call yields a single HTML row string; the lambda then wraps every
                        // row in one table between the head, the titled body opening and the
                        // closing markup.
                        result = SaveItemsToOneFile(callList, call => new[] { htmlRecovery.CreateCallContentHtml(call) }, rows =>
                        {
                            List<string> page = htmlRecovery.GenerateHeadHtml();
                            page.AddRange(htmlRecovery.GenerateBodyHtml(htmlRecovery.GetRecoveryItemName()));
                            page.AddRange(htmlRecovery.GenerateHtmlTable(rows));
                            page.AddRange(htmlRecovery.GenerateEndHtml());
                            return page;
                        }, htmlRecovery.GetRecoveryItemName(), ".html");
                        break;
                    case RecoveryFormat.TEXT:
                        CallHistoryTXTRecovery txtRecovery = new CallHistoryTXTRecovery();
                        txtRecovery.Culture = Culture;
                        // Text output is written as produced, with no header or wrapper.
                        result = SaveItemsToOneFile(callList, txtRecovery.CreateDataContent, lines => lines, txtRecovery.GetRecoveryItemName(), ".txt");
                        break;
                    default:
                        // Other formats leave the result false, even though the folder was
                        // created.
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery CallHistory End--------");
            return result;
        }

        public override void CleanCachesData()
        {
        }
    }
}
