/*
 * Writes each Line chat of a given list to its own text file under the Line export folder.
 * StartRecoveryLineData takes the chats as an argument and does not read RecoverDataDal, while the
 * StartRecoveryData override just reports failure. Progress advances once per chat, but success is
 * counted per message. A disk-full result from a save stops the loop, zeroes the success count and
 * raises the disk-space event.
 */
using System.Collections.Generic;
using System.Linq;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model.AppDataModel;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData.App
{
    /// <summary>
    /// Exports Line chats as one text file per chat.
    /// </summary>
    public class LineRecovery : RecoveryBase
    {
        public LineRecovery(AbstractData abstractData)
            : base(abstractData)
        {
        }

        /// <summary>
        /// Returns false on null or empty input or if the export folder can't be created.
        /// </summary>
        public bool StartRecoveryLineData(List<LineChatModel> messageList)
        {
            LogMessager.WriteInfo("-------Start Recovery Line Message--------");
            if (messageList == null || messageList.Count() == 0)
            {
                return false;
            }
            // The counters restart on each run, and only after the input check passes.
            CurrCount = 0;
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            if (!recoveryCaches.CreateRecoverExportPath(RecoveryDataEnum.Line))
            {
                return false;
            }
            TotalCount = messageList.Count();
            LineTXTRecovery lineTXTRecovery = new LineTXTRecovery();
            lineTXTRecovery.Culture = Culture;
            foreach (LineChatModel chatModel in messageList)
            {
                // The skip flag is checked before each chat, so a skip stops the export between
                // files rather than midway through one.
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string lineFileName = lineTXTRecovery.GetLineFileName(chatModel);
                if (string.IsNullOrEmpty(lineFileName))
                {
                    lineFileName = "Unknown";
                }
                // Progress is raised before the file is built, so chats whose file later fails
                // still advance CurrCount.
                CurrCount++;
                OnRecoveryCountProgress();
                string filePath = recoveryCaches.CommonSaveFilePath(lineFileName, ".txt", true);
                List<string> contentList = lineTXTRecovery.CreateWDataContent(chatModel);
                if (string.IsNullOrEmpty(filePath) || contentList == null)
                {
                    LogMessager.WriteInfo("create Line file failed.");
                    continue;
                }
                int saveResult = RecoveryHelp.CommonSaveDataToFile(filePath, contentList, false);
                // A full disk discards the whole tally: SuccessCount becomes 0 even if earlier
                // chats were written, and IsSkip stays set afterwards.
                if (saveResult == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
                {
                    SuccessCount = 0;
                    IsSkip = true;
                    OnDiskSpaceException();
                    break;
                }
                if (saveResult == 0)
                {
                    // Success is counted in messages, not chats: two saved chats holding 3 and 5
                    // messages give 8.
                    SuccessCount += chatModel.MsgModelList.Count;
                }
            }
            // Returns true once the folder exists, even if every single save failed.
            return true;
        }

        /// <summary>
        /// Line chats are exported only through StartRecoveryLineData, so the common entry point
        /// does nothing.
        /// </summary>
        public override bool StartRecoveryData()
        {
            return false;
        }

        public override void CleanCachesData()
        {
        }
    }
}
