/*
 * Recovers selected SMS threads. Device formats merge them into, or insert deleted ones into,
 * another backup through MessageDeviceRecovery. Any other format exports each thread to its own
 * text or HTML file. Before an export, attachment files of the selected messages are copied out by
 * RecoveryMessageAttachment, which calls StartRecoveryAttachment. The caches object from
 * RecoveryCaches.CreateInstence holds the export folder that these methods share. The inherited
 * CurrCount, SuccessCount, TotalCount and IsSkip are shared by every loop here, and any loop stops
 * when IsSkip is set, for example after a full disk.
 */
using ICSharpCode.SharpZipLib.Zip;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using RecoveryBLL.RecoveryData.Message;
using RecoveryBLL.Utility;

namespace RecoveryBLL.RecoveryData
{
    public class SMSRecovery : RecoveryBase
    {
        /// <summary>
        /// Defaults to TEXT but is always replaced by the constructor argument.
        /// </summary>
        private RecoveryFormat _recoveryFormat = RecoveryFormat.TEXT;

        public SMSRecovery(AbstractData abstractData,RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery SMS--------");
            CurrCount = 0;
            bool result = false;

            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;

                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (SMSDataDAL)RecoverDataDal;
                MessageDeviceRecovery deviceRec = new MessageDeviceRecovery(dal,SourceBackupPath,CurrentBackupPath);
                result = deviceRec.MergeInsertDataToDataBase();

                // Counts inserted, deleted and repeated rows as successes. TotalCount stays unset
                // here.
                SuccessCount = dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert Sms data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (SMSDataDAL)RecoverDataDal;
                MessageDeviceRecovery deviceRec = new MessageDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.InsertDeletedDataToDataBase();

                SuccessCount=dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert deleted Sms data complete! result:" + result);
            }
            else
            {
                var caches = RecoveryCaches.CreateInstence();
                if (!caches.CreateRecoverExportPath(RecoveryDataEnum.Message))
                    return false;

                int msgTotalCount = 0;
                // msgTotalCount counts selected messages, not threads. When the DAL is null, the
                // list is null and the count stays 0, so the run stops just below.
                List<SMSChatModel> smsList = GetRecoverSMSData(ref msgTotalCount);

                if (msgTotalCount == 0)
                {
                    LogMessager.WriteInfo("Recovery sms data is null.");
                    return false;
                }

                TotalCount = msgTotalCount;

                // When IsSkip is already set, attachments are not copied, and the export loops
                // below break on their first pass.
                if (!IsSkip)
                {
                    RecoveryMessageAttachment(smsList);

                    // Called again because StartRecoveryAttachment pointed the same caches object
                    // at the attachment folder. This puts the message export folder back before
                    // the files are written.
                    caches.CreateRecoverExportPath(RecoveryDataEnum.Message);
                }
                
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        result = this.CreateHtmlMethod(smsList); break;
                    case RecoveryFormat.TEXT:
                        result = this.CreateTextMethod(smsList); break;
                    default:
                        break;
                }

                // Counts are in messages. For example, threads with 2, 5 and 1 selected messages
                // give TotalCount 8. If the 5-message file fails to save, SuccessCount is 3 and
                // FailureCount is 5.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
                LogMessager.WriteInfo("-------Recovery sms end--------");
            }
            
           
            // The merge's or the export's result.
            return result;
        }

        /// <summary>
        /// 恢复短信附件
        /// </summary>
        /// <param name="smsList"></param>
        private void RecoveryMessageAttachment(List<SMSChatModel> smsList)
        {
            // Gathers every attachment detail from every selected message of every thread into one
            // flat list. An empty or null input leaves the list null, so nothing is copied.
            List<AttachDetailModel> smsAttachList = null;
            if (smsList != null && smsList.Count > 0)
            {
                smsAttachList = new List<AttachDetailModel>();

                foreach (SMSChatModel smsModel in smsList)
                {
                    List<MessageModel> msgList = smsModel.MsgModelList;
                    if (msgList != null && msgList.Count > 0)
                    {
                        foreach (MessageModel item in msgList)
                        {
                            List<AttachmentModel> attachItemList = item.AttachmentList;
                            if (attachItemList != null && attachItemList.Count > 0)
                            {
                                foreach (AttachmentModel ami in attachItemList)
                                {
                                    if (ami.AttachDetailList != null && ami.AttachDetailList.Count > 0)
                                    {
                                        smsAttachList.AddRange(ami.AttachDetailList);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            if (smsAttachList!=null && smsAttachList.Count>0)
            {
                // isCount is false, so attachment copies leave SuccessCount, TotalCount and
                // FailureCount to the message export.
                StartRecoveryAttachment(smsAttachList, true, false);
            }
        }

        /// <summary>
        /// Copies each attachment's backup file to a unique path in the attachment export folder.
        /// Returns false only when the list is empty or the folder cannot be made. It still returns
        /// true after stopping early on a full disk.
        /// </summary>
        public bool StartRecoveryAttachment(List<AttachDetailModel> smsAttachList, bool isInSMS,bool isCount)
        {
            if (smsAttachList == null || smsAttachList.Count == 0)
                return false;

            var caches = RecoveryCaches.CreateInstence();
            if (!caches.CreateSMSAttachExportPath(RecoveryDataEnum.MessageAttach, isInSMS))
                return false;

            // Resets the shared progress counter, which the later export loops then keep
            // incrementing.
            CurrCount = 0;

            foreach (AttachDetailModel ami in smsAttachList)
            {
                CheckSuspendThread();

                if (IsSkip)
                    break;

                string fileName = Tools.CorrectFileName(ami.FileName);
                string name = Tools.TryGetFileNameWithoutExtension(fileName);
                string type = Tools.TryGetExtension(fileName);
                if(string.IsNullOrEmpty(name))
                {
                    // A name that yields no base name keeps the whole corrected file name.
                    name = fileName;
                }

                string exportPath = caches.CommonSaveFilePath(name, type, true);
                int cpResult = Tools.TryCopyFile(ami.BackUpFilePath, exportPath);

                // 0 means the copy worked, and the new location is stored on the attachment entry.
                // Other non-zero results except disk-full are just not counted.
                if (cpResult == 0)
                {
                    ami.AttachExportFilePath = exportPath;
                    if(isCount)
                        SuccessCount += 1;
                }
                else if (cpResult == (int)Errors.kErrorDiskFull)
                {
                    // A full disk ends this loop. Setting IsSkip also makes the caller skip the
                    // message export loops.
                    IsSkip = true;
                    OnDiskSpaceException();
                    break;
                }
                CurrCount++;
                OnRecoveryCountProgress();
            }

            if (isCount)
            {
                // Used only when attachments are recovered as their own run. For example, 6
                // attachments with 4 copied give FailureCount 2.
                TotalCount  = smsAttachList.Count;
                FailureCount = (int)TotalCount - SuccessCount;
            }

            return true;
        }

        /// <summary>
        /// 获取短信数据
        /// </summary>
        /// <returns></returns>
        private List<SMSChatModel> GetRecoverSMSData(ref int msgTotalCount)
        {
            // Keeps threads whose IsSelected is not false, then keeps only the messages flagged
            // selected in each thread.
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("SMSDataDal is null.");
                return null;
            }

            List<SMSChatModel> smsChatLList = new List<SMSChatModel>();

            SMSDataDAL dal = (SMSDataDAL)RecoverDataDal;
            if (dal.SMSItemList!=null)
            {
                List<SMSChatModel> normalList = dal.SMSItemList.FindAll(n =>
                {
                    return n.IsSelected != false; 
                });
                if (normalList != null && normalList.Count > 0)
                {
                    foreach (SMSChatModel smschat in normalList)
                    {
                        // Replaces the thread's own MsgModelList with the filtered list, so the
                        // DAL's thread objects keep only their selected messages afterwards.
                        List<MessageModel> msgList = smschat.MsgModelList.FindAll(m => { return m.IsSelected == true; });
                        if (msgList != null && msgList.Count>0)
                        {
                            // A thread with no selected message is not exported.
                            smschat.MsgModelList = msgList;
                            smsChatLList.Add(smschat);

                            msgTotalCount += msgList.Count;
                        }
                    }
                }
            }

            return smsChatLList;
        }

        /// <summary>
        /// Writes one .txt file per thread, with its name from MessageTXTRecovery and "Unknown"
        /// when that is empty. SuccessCount grows by the thread's message count for each file
        /// saved.
        /// </summary>
        private bool CreateTextMethod(List<SMSChatModel> smsList)
        {
            MessageTXTRecovery txtRec = new MessageTXTRecovery();
            string fileExt = ".txt";

            txtRec.Culture = Culture;

            var caches = RecoveryCaches.CreateInstence();
            foreach (SMSChatModel smsModel in smsList)
            {
                CheckSuspendThread();

                if (IsSkip)
                    break;

                var fileName = txtRec.GetFileName(smsModel);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }

                // Progress moves once per thread, before the file is written. So a thread skipped
                // for an empty path or missing content still advances it.
                CurrCount += 1;
                OnRecoveryCountProgress();

                string savePath = caches.CommonSaveFilePath(fileName,fileExt,true);
                if (string.IsNullOrEmpty(savePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                List<string> txtContentList = txtRec.CreateDataContent(smsModel);
                if (txtContentList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                int retVal = RecoveryHelp.CommonSaveDataToFile(savePath, txtContentList, false);
                if (retVal!=0)
                {
                    if (retVal==(int)Errors.kErrorDiskFull)
                    {
                        // A full disk zeroes SuccessCount, so the caller's FailureCount becomes
                        // the whole TotalCount.
                        SuccessCount = 0;
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    else
                    {
                        LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                    }
                }
                else
                {
                    // The list here is the filtered one from GetRecoverSMSData, so only selected
                    // messages are counted.
                    int messageCout = smsModel.MsgModelList != null ? smsModel.MsgModelList.Count:0;
                    SuccessCount += messageCout;
                }
                txtContentList.Clear();
                txtContentList = null;
            }

            return true;
        }

        /// <summary>
        /// Same flow as CreateTextMethod, with MessageHTMLRecovery content and .html files. The
        /// template images are copied first.
        /// </summary>
        private bool CreateHtmlMethod(List<SMSChatModel> smsList) 
        {
            CopyHtmlTempleteImage();

            MessageHTMLRecovery htmlRec = new MessageHTMLRecovery();
            string fileExt = ".html";

            htmlRec.Culture = Culture;

            var caches = RecoveryCaches.CreateInstence();
            foreach (SMSChatModel smsModel in smsList)
            {
                CheckSuspendThread();

                if (IsSkip)
                    break;

                var fileName = htmlRec.GetFileName(smsModel);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }
                CurrCount+=1;
                OnRecoveryCountProgress();
                string savePath = caches.CommonSaveFilePath(fileName, fileExt, true);
                if (string.IsNullOrEmpty(savePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> htmlContentList = htmlRec.CreateDataContent(smsModel);
                if (htmlContentList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                int retVal = RecoveryHelp.CommonSaveDataToFile(savePath, htmlContentList, false);
                if (retVal!=0)
                {
                    if (retVal==(int)Errors.kErrorDiskFull)
                    {
                        SuccessCount = 0;
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                }
                else
                {
                   int messageCout = smsModel.MsgModelList != null ? smsModel.MsgModelList.Count  :0;
                   SuccessCount+=messageCout;
                }
                htmlContentList.Clear();
                htmlContentList = null;
            }
            return true;
        }

        /// <summary>
        /// 拷贝html模板图片
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            // Copies the files of the application's htmltemp/message/img folder into an img folder
            // under the export root, replacing existing files of the same name. If htmltemp or
            // message is missing, the second Directory.Exists check fails and nothing is copied.
            var caches = RecoveryCaches.CreateInstence();
            string templatePath = Path.Combine(Tools.GetStartupPath(),"htmltemp");
            if (Directory.Exists(templatePath))
            {
                templatePath = Path.Combine(templatePath,"message");
            }
            if (!string.IsNullOrEmpty(templatePath)&& Directory.Exists(templatePath))
            {
                templatePath = Path.Combine(templatePath,"img");
                string toPath =Path.Combine(caches.SaveRecoveryPath, "img");
                if (!Directory.Exists(toPath))
                {
                    Directory.CreateDirectory(toPath);
                }
                string[] imgList = Directory.GetFiles(templatePath);
                string toFile = "";
                string imgFilename = "";
                foreach (string file in imgList)
                {
                    imgFilename = Path.GetFileName(file);
                    toFile = Path.Combine(toPath, imgFilename);
                    if (File.Exists(toFile))
                    {
                        // Deleted first so the copy below writes a fresh file. CopyTo with
                        // overwrite set to true would also replace it.
                        File.Delete(toFile);
                    }
                    if(File.Exists(file))
                    {
                        FileInfo fInfo = new FileInfo(file);
                        fInfo.CopyTo(toFile, true);
                    }
                }
            }
        }

        public override void CleanCachesData()
        {
        }
    }
}
