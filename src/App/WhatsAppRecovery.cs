/*
 * Exports recovered WhatsApp chats and their attachment files into the recovery output folder,
 * reporting progress through counters and events inherited from RecoveryBase. StartRecoveryWData
 * prepares the export path through the RecoveryCaches singleton, then passes the session list to
 * the HTML or text writer chosen at construction. Each writer asks a per-format helper for a file
 * name and content lines, then saves one file per chat session. StartRecoveryAttachment prepares a
 * separate attachment path and copies each attachment's local file there. Both loops pause through
 * CheckSuspendThread and stop on IsSkip, and a full destination disk sets IsSkip and raises
 * OnDiskSpaceException.
 */
using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using RecoveryBLL.Utility.GeneratorReport;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Model.DeviceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.App
{
    /// <summary>
    /// 恢复WhatsApp数据
    /// </summary>
    public class WhatsAppRecovery : RecoveryBase
    {
        /// <summary>
        /// Return code from Tools.TryCopyFile and RecoveryHelp.CommonSaveDataToFile that is treated
        /// as a full destination disk; it stops the whole run, while any other nonzero code only
        /// skips the current item.
        /// </summary>
        private const int DestDiskSpaceNotEnough = -39;
        /// <summary>
        /// Set by the constructor; only HTML and TEXT produce output in StartRecoveryWData, and any
        /// other format makes it return false.
        /// </summary>
        private RecoveryFormat _recoveryFormat = RecoveryFormat.TEXT;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="abstractData"></param>
        /// <param name="recoveryFormat"></param>
        public WhatsAppRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// 启动恢复,返回是否成功
        /// </summary>
        /// <returns></returns>
        public bool StartRecoveryWData(List<ChatSessionModel> messageList)
        {
            bool isSuccess = false;
            LogMessager.WriteInfo("-------Start Recovery WhatsApp Message--------");
            // A null or empty list returns false before any counter or export path is touched.
            if (messageList == null || messageList.Count() == 0)
            {
                return isSuccess;
            }
            // CurrCount restarts for this run, but SuccessCount is not reset here, so the writers
            // add to whatever value it already holds.
            CurrCount = 0;

            //1.创建恢复文件的路径
            if (RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.WhatsApp) == false)
            {
                return false;
            }
            int cacheCount = messageList.Count();
            // TotalCount is the number of chat sessions, matching the one CurrCount step each
            // writer takes per session.
            TotalCount = cacheCount;

            //生成恢复文件
            switch (_recoveryFormat)
            {
                // Formats other than HTML and TEXT match no case, so the method returns false with
                // nothing written.
                case RecoveryFormat.HTML:
                    isSuccess =this.CreateHtmlMethod(messageList);
                    break;
                case RecoveryFormat.TEXT:
                    isSuccess =this.CreateTextMethod(messageList);
                    break;       
            }
            return isSuccess;
        }

        /// <summary>
        /// 恢复附件
        /// </summary>
        /// <param name="smsAttachList"></param>
        /// <param name="isInSMS"></param>
        /// <returns></returns>
        public bool StartRecoveryAttachment(List<WAmessageAttachModel> smsAttachList,bool isInSMS)
        {
            // A null or empty list, or an attachment folder that cannot be created, returns false
            // before any counter is reset.
            if (smsAttachList == null || smsAttachList.Count == 0)
            {
                return false;
            }
            var caches = RecoveryCaches.CreateInstence();
            if (caches.CreateWhatsAppAttachExportPath(RecoveryDataEnum.WhatsAppAttach, isInSMS) == false)
            {
                return false;
            }
            CurrCount = 0;
            SuccessCount = 0;
            // Base time for names of attachments whose title gives no usable name; it advances one
            // second per such attachment so generated names differ, e.g. a start at 14:30:00 gives
            // 143001 and then 143002 as the time part.
            DateTime fileDate = DateTime.Now;
            // Caps missing-source log lines at ten so a long list of absent files does not flood
            // the log; counting stops at the cap.
            int sourceNotExit = 0;
            LogMessager.WriteDebug(string.Format("StartRecoveryAttachment===========smsAttachList.Count :{0}", smsAttachList.Count));
            foreach (WAmessageAttachModel m in smsAttachList)
            {               
                // Entries without a local path are skipped before the pause check and neither
                // advance CurrCount nor raise progress.
                if (string.IsNullOrEmpty(m.RealAttachLocalPath))
                {
                    continue;
                }
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string fileFullPath = m.RealAttachLocalPath;//存储路径
                if (File.Exists(fileFullPath))
                {
                    // The title is cleaned for use as a file name, then split into base name and
                    // extension; the extension is kept even when the base name is replaced by a
                    // timestamp.
                    string name = Tools.CorrectFileName(m.AttachTitle);
                    string fileName = Tools.TryGetFileNameWithoutExtension(name);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileDate = fileDate.AddSeconds(1);
                        fileName = fileDate.ToString("yyyyMMddHHmmss");
                    }
                    string fileExt = Tools.TryGetExtension(name);
                    string destFilePath = caches.CommonSaveFilePath(fileName, fileExt, true);                  
                    int copyRet = Tools.TryCopyFile(fileFullPath, destFilePath);
                    if (copyRet != 0)
                    {
                        if (copyRet == DestDiskSpaceNotEnough)
                        {
                            LogMessager.WriteInfo(string.Format("DiskSpace,Excepotion:{0}", copyRet));
                            // IsSkip stays set after this method returns, so a later
                            // StartRecoveryWData on this instance breaks at its first check;
                            // CurrCount is not advanced for this item.
                            IsSkip = true;
                            OnDiskSpaceException();
                            break;
                        }
                    }
                    else
                    {
                        SuccessCount++;
                    }
                }
                else
                {
                    // A missing source file still advances CurrCount below; only the copy and
                    // SuccessCount are skipped.
                    if (sourceNotExit < 10)
                    {
                        sourceNotExit++;
                        LogMessager.WriteInfo("Source path is not exit.: " + fileFullPath);
                    }
                }
                // Progress advances once per entry that had a local path, whether or not its copy
                // succeeded.
                CurrCount++;
                OnRecoveryCountProgress();
            }
            // True only means the loop ran; how many copies succeeded is read from SuccessCount.
            return true;
        }

        /// <summary>
        /// TXT
        /// </summary>
        /// <param name="smsList"></param>
        /// <returns></returns>
        private bool CreateTextMethod(List<ChatSessionModel> smsList)
        {
            // Each chat session becomes one .txt file named after the chat, or Unknown when that
            // name cleans to empty; the helper gets this recovery's Culture so its strings follow
            // the same locale.
            WhatsAppTXTRecovery txtRecovery = new WhatsAppTXTRecovery();
            string fileExt = ".txt";
            //设置区域
            txtRecovery.Culture = Culture;
            var caches = RecoveryCaches.CreateInstence();
            foreach (ChatSessionModel m in smsList)
            {
                ///若用户选择跳过,则停止生成恢复文件
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }

                string fileName = txtRecovery.GetWFileName(m);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }
                // Progress advances before the path and write steps, so sessions whose path,
                // content or write fails still count toward CurrCount.
                CurrCount++;
                OnRecoveryCountProgress();

                string destFilePath = caches.CommonSaveFilePath(fileName, fileExt, true);
                if (string.IsNullOrEmpty(destFilePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                List<string> txtContentList = txtRecovery.CreateWDataContent(m);
                // Null content means the session or its message list was null; the session is
                // skipped and no file is written.
                if (txtContentList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue; 
                }            

                int writeRet = RecoveryHelp.CommonSaveDataToFile(destFilePath, txtContentList);
                if (writeRet != 0)
                {
                    if (writeRet == DestDiskSpaceNotEnough)
                    {
                        // A full disk discards all earlier successes by resetting SuccessCount to
                        // zero, then ends the loop.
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
                    // SuccessCount counts messages, not files: writing sessions of 5 and 3
                    // messages adds 8.
                    int msgCount = m.MsgModelList != null ? m.MsgModelList.Count : 0;
                    SuccessCount =SuccessCount + msgCount;
                }
                // The lines are cleared after each session so they are not held while the next
                // session is built.
                txtContentList.Clear();
                txtContentList = null;                
            }
            // Returns true even when sessions were skipped or the disk filled; the outcome shows
            // in SuccessCount and IsSkip.
            return true ;
        }

        /// <summary>
        /// HTML
        /// </summary>
        /// <param name="smsList"></param>
        /// <returns></returns>
        private bool CreateHtmlMethod(List<ChatSessionModel> smsList)
        {
            //拷贝
            this.CopyHtmlTempleteImage();

            // Same per-session flow as CreateTextMethod, with WhatsAppHTMLRecovery and .html
            // files; the template images are copied first so an img folder sits beside the pages
            // in the recovery folder.
            WhatsAppHTMLRecovery htmlRecovery = new WhatsAppHTMLRecovery();
            string fileExt = ".html";
            //设置区域
            htmlRecovery.Culture = Culture;
            var caches = RecoveryCaches.CreateInstence();
            foreach (ChatSessionModel m in smsList)
            {
                ///若用户选择跳过,则停止生成恢复文件
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string fileName =  htmlRecovery.GetWFileName(m);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }
                CurrCount++;
                OnRecoveryCountProgress();

                //文件名
                string destFilePath = caches.CommonSaveFilePath(fileName, fileExt, true);
                if (string.IsNullOrEmpty(destFilePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                //恢复的数据
                List<string> txtContentList = htmlRecovery.CreateWDataContent(m);
                if (txtContentList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue; 
                }
                //保存
                int writeRet = RecoveryHelp.CommonSaveDataToFile(destFilePath, txtContentList);
                if (writeRet != 0)
                {
                    if (writeRet == DestDiskSpaceNotEnough)
                    {
                        // As in the text writer, a full disk resets SuccessCount to zero and ends
                        // the loop.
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
                    int msgCount = m.MsgModelList !=null ?m.MsgModelList.Count : 0;
                    SuccessCount =SuccessCount + msgCount;
                }
                txtContentList.Clear();
                txtContentList = null;                
            }
            
            return true;
        }
        /// <summary>
        /// Copies every file from htmltemp/message/img under the startup folder into an img folder
        /// under caches.SaveRecoveryPath, creating it when needed; if htmltemp or its message
        /// subfolder is absent, nothing is copied.
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            var caches = RecoveryCaches.CreateInstence();
            //拷贝
            string htmlTemplatePath =System.IO.Path.Combine(Tools.GetStartupPath(), "htmltemp");
            if (Directory.Exists(htmlTemplatePath))
            {
                htmlTemplatePath =System.IO.Path.Combine(htmlTemplatePath,"message");
            }
            if (!string.IsNullOrEmpty(htmlTemplatePath))
            {
                if (Directory.Exists(htmlTemplatePath))
                {
                    htmlTemplatePath = System.IO.Path.Combine(htmlTemplatePath, "img");
                    var destTemplateFile = System.IO.Path.Combine(caches.SaveRecoveryPath, "img");
                    if (!Directory.Exists(destTemplateFile))
                    {
                        Directory.CreateDirectory(destTemplateFile);
                    }
                    string[] tempFileNames = Directory.GetFiles(htmlTemplatePath);
                    string destCopyFilename = "";
                    string tempFileName = "";
                    foreach (var fileName in tempFileNames)
                    {
                        tempFileName = Path.GetFileName(fileName);
                        destCopyFilename = System.IO.Path.Combine(destTemplateFile,tempFileName);
                        if (File.Exists(destCopyFilename))
                        {
                            // An existing destination file is deleted before copying, so each run
                            // replaces template images left by an earlier export.
                            File.Delete(destCopyFilename);
                        }
                        if (File.Exists(fileName))
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            fileInfo.CopyTo(destCopyFilename, true);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns false for this type; WhatsApp exports run through StartRecoveryWData and
        /// StartRecoveryAttachment.
        /// </summary>
        public override bool StartRecoveryData()
        {
            return false;
        }

        /// <summary>
        /// Empty because this class keeps no data beyond its format setting.
        /// </summary>
        public override void CleanCachesData()
        {
        }
    }
}
