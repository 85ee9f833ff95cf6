/*
 * Copies voice memo files from a caller-supplied list into a voice memo export folder. The work is
 * done by StartRecoveryPhotos, while StartRecoveryData always returns false. Progress and results
 * go through the inherited counters, and the loop stops when IsSkip is set.
 */
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.VoiceMemo
{
    public class VoiceMemoRecovery : RecoveryBase
    {
        public VoiceMemoRecovery(AbstractData abstractData)
            : base(abstractData)
        {
        }

        public override bool StartRecoveryData()
        {
            return false;
        }

        /// <summary>
        /// Returns false for an empty or null list or when the folder cannot be made. Otherwise it
        /// returns true, even after stopping on a full disk.
        /// </summary>
        public bool StartRecoveryPhotos(List<VoiceMemoModel> memosList) 
        {
            LogMessager.WriteInfo("-------Start Recovery Voice Memos--------");
            if (memosList == null || memosList.Count == 0)
            { 
                return false;
            }

            CurrCount = 0;
            // TotalCount counts only entries with a non-empty RealPath, while the loop below tries
            // every entry.
            TotalCount = memosList.FindAll(p => { return !string.IsNullOrEmpty(p.RealPath); }).Count();

            var caches = RecoveryCaches.CreateInstence();

            if (!caches.CreateRecoverExportPath(RecoveryDataEnum.VoiceMemo))
                return false;

            foreach (VoiceMemoModel video in memosList)
            {
                CheckSuspendThread();

                if (IsSkip)
                    break;

                string name = Tools.CorrectFileName(video.Name);
                string key = Tools.TryGetFileNameWithoutExtension(name);
                if (string.IsNullOrEmpty(key))
                {
                    key = name;
                }
                // The base name comes from Name, but the extension comes from Path.
                string type = Tools.TryGetExtension(video.Path);

                string exportPath = caches.CommonSaveFilePath(key,type,true);

                int value = Tools.TryCopyFile(video.RealPath, exportPath);
                if (value == 0)
                {
                    SuccessCount += 1;
                }
                else if (value == (int)Errors.kErrorDiskFull)
                {
                    IsSkip = true;
                    OnDiskSpaceException();
                    break;
                }

                CurrCount++;
                OnRecoveryCountProgress();
            }
            // FailureCount compares against the RealPath-based TotalCount, not the list length.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;

            return true;
        }

        public override void CleanCachesData()
        {
        }
    }
}
