/*
 * Exports or merges recovered contacts according to the RecoveryFormat given at construction.
 * StartRecoveryData picks the path. The two device formats hand the contact data layer and the
 * backup paths to ContactDeviceRecovery and take the success count from the data layer. VCF and
 * CSV gather the selected live and deleted contacts and write them through ContactVCFRecovery or
 * ContactCSVRecovery, using save paths from the shared RecoveryCaches instance. The export loops
 * report progress after each contact, honour suspend and skip through the base class, and push
 * each contact to Outlook when IsSync2Outlook is set.
 */
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using RecoveryBLL.RecoveryData.Contact;
using RecoveryBLL.Utility;
using ToolsBag.Tool;
using RecoveryBLL.RecoveryData.Outlook;
namespace RecoveryBLL.RecoveryData
{
    public class ContactRecovery:RecoveryBase
    {
        /// <summary>
        /// A new OutlookSync replaces this for every contact synced, so it only holds the last one
        /// used.
        /// </summary>
        OutlookSync OlSync;

        private bool _isSync2Outlook;
        public bool IsSync2Outlook
        {
            get { return _isSync2Outlook; }
            set { _isSync2Outlook = value; }
        }

        private RecoveryFormat _recoveryFormat = RecoveryFormat.VCF;

        public ContactRecovery(AbstractData abstractData,RecoveryFormat recoveryFormat)
            :base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery Contact--------");
            // This is reset for every format, while SuccessCount is not reset here; the export
            // methods add to whatever value it already holds.
            CurrCount = 0;
            bool ret = false;
            //Contact:for Device
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                // Merging needs both the source backup and the current backup; the deleted-data
                // format below checks only the current one.
                if (string.IsNullOrEmpty(SourceBackupPath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CurrentBackupPath))
                {
                    return false;
                }
                ContactDataDAL contactDataDal = (ContactDataDAL)RecoverDataDal;
                ContactDeviceRecovery cDevRecovery = new ContactDeviceRecovery(contactDataDal, SourceBackupPath, CurrentBackupPath);
                ret = cDevRecovery.MergeInsertDataToDataBase();
                // The data layer tallies the outcome, and repeated records count as successes
                // alongside inserted live and deleted ones.
                SuccessCount = contactDataDal.SuccessCount + contactDataDal.DelSuccessCount + contactDataDal.RepeatCount;

                LogMessager.WriteInfo("insert Contact data complete! result:" + ret);
            }
            else
                //Deleted Contact:for Device
                if (_recoveryFormat == RecoveryFormat.DDTDevice)
                {
                   
                    if (string.IsNullOrEmpty(CurrentBackupPath))
                    {
                        return false;
                    }

                    ContactDataDAL contactModel = (ContactDataDAL)RecoverDataDal;
                    ContactDeviceRecovery cDevRecovery = new ContactDeviceRecovery(contactModel, SourceBackupPath, CurrentBackupPath);
                    ret = cDevRecovery.InsertDeletedDataToDataBase();
                    SuccessCount = contactModel.SuccessCount + contactModel.DelSuccessCount + contactModel.RepeatCount;

                    LogMessager.WriteInfo("insert deleted Contact data complete! result:" + ret);

                }
                else
                {
                    if (string.IsNullOrEmpty(SourceBackupPath))
                    {
                        LogMessager.WriteInfo("Recover contact, source backup path is empty.");
                        return false;
                    }

                    // The export folder is prepared on the shared RecoveryCaches instance before
                    // any save path is asked of it; if that fails, the recovery ends with false.
                    RecoveryCaches caches = RecoveryCaches.CreateInstence();
                    bool isMakedFlag = caches.CreateRecoverExportPath(RecoveryDataEnum.Contact);
                    if (!isMakedFlag)
                    {
                        LogMessager.WriteInfo("Recover contact, create folder failed.");
                        return false;
                    }

                    List<ContactModel> contactList = GetRecoverContactData();
                    if (contactList == null || contactList.Count == 0)
                    {
                        LogMessager.WriteInfo("Recovery contact data is null.");
                        return false;
                    }

                    // TotalCount is the number of selected contacts, live and deleted together,
                    // and is the denominator of every progress report and failure count.
                    TotalCount = contactList.Count;
                    // Only VCF and CSV produce files here; any other format leaves ret false and
                    // writes nothing.
                    switch (_recoveryFormat)
                    {
                        case RecoveryFormat.VCF:
                            ret = CreateVcfMethod(contactList);
                            break;
                        case RecoveryFormat.CSV:
                            ret = CreateCsvMethod(contactList);
                            break;
                        default:
                            break;
                    }

                    LogMessager.WriteInfo("-------Recovery contact end--------");

                }

            return ret;
        }

        /// <summary>
        /// Builds the export list from the data layer: selected live contacts first, then selected
        /// deleted ones, skipping either list when it is null. It returns null only when no data
        /// layer is set, and an empty list when nothing is selected.
        /// </summary>
        private List<ContactModel> GetRecoverContactData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("ContactDataDal is null.");
                return null;
            }


            List<ContactModel> contacList = new List<ContactModel>();
            ContactDataDAL contactDAL = (ContactDataDAL)RecoverDataDal;
            if (contactDAL.ContactItemList != null)
            {
                List<ContactModel> contactItemList = contactDAL.ContactItemList.FindAll(n => n.IsSelected);
                if (contactItemList != null)
                {
                    contacList.AddRange(contactItemList);
                }
            }

            if (contactDAL.ContactDelItemList != null)
            {
                List<ContactModel> contactDelItemList = contactDAL.ContactDelItemList.FindAll(n => n.IsSelected);
                if (contactDelItemList != null)
                {
                    contacList.AddRange(contactDelItemList);
                }
            }

            return contacList;
        }

        /// <summary>
        /// create csv file
        /// </summary>
        private bool CreateCsvMethod(List<ContactModel> contactList)
        {
            // All contacts go into one CSV file whose path is reserved before the loop; the header
            // line comes first, then each contact's rows in list order.
            ContactCSVRecovery contactCSV = new ContactCSVRecovery();
            string fileExtendFormat = ".csv";

            contactCSV.Culture = this.Culture;
            string commonSavePath = RecoveryCaches.CreateInstence().CommonSaveFilePath("Contact", fileExtendFormat, true);
            if (string.IsNullOrEmpty(commonSavePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> dataList = new List<string>();
            string tempTitle = contactCSV.CreateCSVFileHeadData();
            dataList.Add(tempTitle);

            foreach (ContactModel contactItem in contactList)
            {
                // Blocks here while the run is suspended; a skip request stops the loop, but the
                // rows gathered so far are still saved below.
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }

                List<string> isSucced = contactCSV.CreateDataContent(contactItem);
                if (isSucced != null && isSucced.Count > 0)
                {
                    dataList.AddRange(isSucced);
                }

                // A contact is pushed to Outlook even when it produced no CSV rows.
                if (IsSync2Outlook)
                {
                    OlSync = new OutlookSync();
                    OlSync.Sync2Outlook(contactItem);
                }

                CurrCount++;
                OnRecoveryCountProgress();
                // Each contact is counted as a success before the file is written; the save result
                // below corrects the counts.
                SuccessCount += 1;
            }

            if (dataList == null || dataList.Count == 0)
            {
                LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                return false;
            }

            // A nonzero result marks every contact as failed: with 10 contacts, FailureCount
            // becomes 10 and SuccessCount 0. A full disk also raises the disk space event.
            int ret = RecoveryHelp.CommonSaveDataToFile(commonSavePath, dataList);
            if (ret != 0)
            {
                if (ret == (int)Errors.kErrorDiskFull)
                {
                    OnDiskSpaceException();
                }
                FailureCount = Convert.ToInt32(TotalCount);
                SuccessCount = 0;
                LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
            }
            else
            {
                // Contacts not reached because of a skip count as failures: with 10 selected and a
                // skip after 4, starting from SuccessCount 0, this gives SuccessCount 4 and
                // FailureCount 6.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }

            dataList.Clear();
            dataList = null;

            // The result is true once the save has been attempted, whatever its outcome; callers
            // read SuccessCount and FailureCount for the real result.
            return true;
        }

        /// <summary>
        /// create vcf file
        /// </summary>
        private bool CreateVcfMethod(List<ContactModel> contactList)
        {
            ContactVCFRecovery contactVCF = new ContactVCFRecovery();
            string fileExtendFormat = ".vcf";

            contactVCF.Culture = this.Culture;

            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();

            foreach (ContactModel contactItem in contactList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }

                string cName = contactVCF.GetFileName(contactItem);
                if (string.IsNullOrEmpty(cName))
                {
                    cName = "Unknown";
                }
                // Progress advances before the path and content checks, so contacts dropped by the
                // continue statements below still move the progress value.
                CurrCount++;
                OnRecoveryCountProgress();

                string commonSavePath = recoveryCaches.CommonSaveFilePath(cName, fileExtendFormat, true);
                if (string.IsNullOrEmpty(commonSavePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                // A null result drops the contact without counting it as a success; an empty list
                // is still passed on to be saved.
                List<string> dataList = contactVCF.CreateDataContent(contactItem);
                if (dataList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }

                // Outlook sync happens only for contacts whose content was built, and before the
                // file save, so a contact can reach Outlook even when its file fails to save.
                if (IsSync2Outlook)
                {
                    OlSync = new OutlookSync();
                    OlSync.Sync2Outlook(contactItem);
                }

                // A full disk raises the event and ends the loop without setting IsSkip; other
                // save errors are logged and the loop moves on to the next contact.
                int ret = RecoveryHelp.CommonSaveDataToFile(commonSavePath, dataList, false);
                if (ret != 0)
                {
                    if (ret == (int)Errors.kErrorDiskFull)
                    {
                        OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                }
                else
                {
                    SuccessCount += 1;
                }

                dataList.Clear();
                dataList = null;

            }

            // Every contact that was not saved counts as a failure: 5 contacts with one path
            // failure and one save error, starting from SuccessCount 0, give SuccessCount 3 and
            // FailureCount 2.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        public override void CleanCachesData()
        {
        }
    }
}
