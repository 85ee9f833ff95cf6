/*
 * Recovers voicemail recordings. CTDevice merges them into another backup through
 * VoiceMailDeviceRecovery. Every other format, DDTDevice included, copies each selected
 * recording's file into a voicemail export folder. GetRecoverVoiceMailData supplies the selected
 * rows for the copy branch. The inherited counters track progress, and the loop stops when IsSkip
 * is set, for example on a full disk.
 */
using ToolsBag.SysLog;
using RecoveryBLL.RecoveryData.VoiceMail;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData
{
    public class VoiceMailRecovery : RecoveryBase
    {
        private RecoveryFormat _recoveryFormat;

        public VoiceMailRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns null only when no DAL is set. Otherwise it returns the selected voicemails, or
        /// an empty list.
        /// </summary>
        private List<VoiceMailModel> GetRecoverVoiceMailData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("VoiceMailDataDAL is null.");
                return null;
            }

            List<VoiceMailModel> list = new List<VoiceMailModel>();

            VoiceMailDataDAL dal = (VoiceMailDataDAL)RecoverDataDal;
            if (dal.VoiceMailList!=null)
            {
                LogMessager.WriteInfo("Voice mail total count:"+dal.VoiceMailList.Count.ToString());

                List<VoiceMailModel> normalList = dal.VoiceMailList.FindAll(n => { return n.IsSelected; });
                if (normalList!=null)
                {
                    list.AddRange(normalList);
                }
                else
                {
                    LogMessager.WriteInfo("Voice mail get selected item is empty.");
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the merge result for CTDevice. For the copy branch, it returns false only when
        /// nothing is selected or the folder cannot be made, and true otherwise, even after
        /// stopping on a full disk.
        /// </summary>
        public override bool StartRecoveryData()
         {
            LogMessager.WriteInfo("-------Start Recovery voicemail--------");
            if (_recoveryFormat == RecoveryFormat.CTDevice )
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;

                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                VoiceMailDataDAL dal = (VoiceMailDataDAL)RecoverDataDal;

                VoiceMailDeviceRecovery voiceMailDeviceRec = new VoiceMailDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                bool res = voiceMailDeviceRec.MergeInsertDataToDataBase();

                // Repeated rows count as successes too. CurrCount and TotalCount are not touched
                // in this branch.
                SuccessCount= dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert voicemail data complete! result:"+res);
                return res;

            }
            else {


                var caches = RecoveryCaches.CreateInstence();

                List<VoiceMailModel> voiceMailList = GetRecoverVoiceMailData();

                if (voiceMailList == null || voiceMailList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery voicemail data is null.");
                    return false;
                }

                // The copy branch resets only CurrCount. SuccessCount is left as the base class
                // holds it.
                CurrCount = 0;

                TotalCount = voiceMailList.Count;

                LogMessager.WriteInfo("voice mail recovery count: " + TotalCount.ToString());

                // The folder is created after counting, so it is never made when nothing is
                // selected.
                if (!caches.CreateRecoverExportPath(RecoveryDataEnum.VoiceMail))
                {
                    LogMessager.WriteInfo("create voice mail recovery folder failed.");
                    return false;
                }

                foreach (VoiceMailModel voiceMail in voiceMailList)
                {
                    CheckSuspendThread();

                    if (IsSkip)
                        break;

                    string fileName = Tools.CorrectFileName(voiceMail.FileName);
                    string name = Tools.TryGetFileNameWithoutExtension(fileName);
                    string type = Tools.TryGetExtension(fileName);

                    if (string.IsNullOrEmpty(name))
                    {
                        name = fileName;
                    }

                    string exportPath = caches.CommonSaveFilePath(name, type, true);
                    var result = Tools.TryCopyFile(voiceMail.FilePath, exportPath);
                    // A failed copy is logged. Only a full disk stops the loop, and other failures
                    // just go uncounted.
                    if (result != 0)
                    {
                        LogMessager.WriteInfo("Copy voice mail failed, target path: " + exportPath);
                        if (result == (int)Errors.kErrorDiskFull)
                        {
                            IsSkip = true;
                            OnDiskSpaceException();
                            break;
                        }
                    }
                    else
                    {
                        SuccessCount += 1;
                    }
                    CurrCount += 1;
                    OnRecoveryCountProgress();
                }
                // For example, 10 selected with 7 copied gives FailureCount 3. If the disk fills
                // on the fifth file after 4 successes, FailureCount is 6.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }
            LogMessager.WriteInfo("-------Recovery voicemail end--------");
            return true;
        }

        public override void CleanCachesData()
        {
        }

     }
}
