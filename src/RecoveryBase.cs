/*
 * Holds the state every recovery shares: the data layer, the counters behind progress and results,
 * the backup paths, and the skip and suspend flags with the wait handle that pauses a worker.
 * Subclasses implement StartRecoveryData, call CheckSuspendThread and check IsSkip in their loops,
 * and raise progress and disk space events through the On methods.
 */
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RecoveryBLL.RecoveryData
{
    public abstract class RecoveryBase
    {
        //set culture
        public string Culture { get; set; }

        protected AbstractData RecoverDataDal;
        public double TotalCount;  
        protected double CurrCount;

        public int SuccessCount { get; set; }
        public int FailureCount { get; set; }

        protected long TotalSize;
        protected long CurrSize;

        public string SourceBackupPath { get; set; }
        public string CurrentBackupPath { get; set; }

        public bool IsSkip = false;
        public bool IsStop = false;
        public bool IsSuspend = false;

        public delegate void IODiskExceptionHandler();


        public delegate void RecoveryProgressHandler(double progress);
        public event RecoveryProgressHandler RecoveryProgressEvent;


        public event IODiskExceptionHandler IODiskExceptionEvent;

        /// <summary>
        /// An AutoResetEvent lets one Set release one waiting WaitOne and then closes again. A Set
        /// made while no thread waits stays pending, so the next wait returns at once.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);


        public RecoveryBase(AbstractData abstractData)
        {
            RecoverDataDal = abstractData;
        }


        public abstract bool StartRecoveryData();

        public abstract void CleanCachesData();

        public void ResetThread()
        {
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }

        /// <summary>
        /// Blocks the worker only while IsSuspend is true, until ResetThread signals the wait
        /// handle.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (IsSuspend && autoReset != null)
            {
                autoReset.WaitOne();
            }
        }

        public void OnRecoveryCountProgress()
        {
            // The percentage of items handled, rounded to two places: CurrCount 3 of TotalCount 8
            // gives 37.5. Both are doubles, so a TotalCount of 0 yields NaN or infinity instead of
            // throwing.
            double progress = Math.Round((CurrCount / TotalCount) *100,2);
            if (RecoveryProgressEvent != null)
            {
                RecoveryProgressEvent(progress);
            }
        }

        public void OnRecoverySizeProgress()
        {
            // Works like the count progress but by size: 512 of 2048 bytes gives 25.
            double progress = ((double)CurrSize / TotalSize) * 100;
            progress = Math.Round(progress, 2);
            if (RecoveryProgressEvent != null)
            {
                RecoveryProgressEvent(progress);
            }
        }

        /// <summary>
        /// Writes the lines of every item into one file of the current export folder: page turns
        /// the items' lines into the file's lines. A full disk raises OnDiskSpaceException.
        /// </summary>
        protected bool SaveItemsToOneFile<T>(List<T> items, Func<T, IEnumerable<string>> itemLines,
            Func<List<string>, List<string>> page, string fileName, string extension)
        {
            List<string> lines = new List<string>();
            int count = 0;
            foreach (T item in items)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                IEnumerable<string> itemData = itemLines(item);
                if (itemData != null)
                {
                    lines.AddRange(itemData);
                }
                count++;
                CurrCount++;
                OnRecoveryCountProgress();
            }
            string savePath = RecoveryCaches.CreateInstence().CommonSaveFilePath(fileName, extension, true);
            // The page function sees all gathered lines and returns the file's lines. A missing
            // save path gets a nonzero code, so it is handled like a failed save.
            int ret = string.IsNullOrEmpty(savePath) ? -10 : RecoveryHelp.CommonSaveDataToFile(savePath, page(lines));
            if (ret == 0)
            {
                // Only items gathered before a skip count as saved: with 5 in total and a skip
                // after 2, starting from SuccessCount 0, this gives SuccessCount 2 and
                // FailureCount 3.
                SuccessCount += count;
            }
            else if (ret == (int)ToolsBag.Tool.Errors.kErrorDiskFull)
            {
                IsSkip = true;
                OnDiskSpaceException();
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        public void OnDiskSpaceException()
        {
            if (IODiskExceptionEvent != null)
            {
                IODiskExceptionEvent();
            }
        }
    }
}
