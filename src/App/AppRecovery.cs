/*
 * Copies the files of a list of apps into per-app export folders and counts successes, failures
 * and progress. StartRecoveryAppData creates the export root for the chosen kind of data. It then
 * walks each app and each of its files and builds a target path. It copies each file either from
 * local disk or, when the path is not on local disk and a device is set, from the device through
 * TryCopyFileFromDevice. A disk-full result from either copy sets IsSkip and raises the disk-space
 * event, which ends both loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.CallBackEvents;
using RecoveryBLL.Utility;
using System.IO;
using ToolsBag.SysLog;
using DeviceConnector;
using ToolsBag.Tool;
namespace RecoveryBLL.RecoveryData.App
{
	/// <summary>
	/// APP recovery
	/// </summary>
	public class AppRecovery : RecoveryBase
	{
		/// <summary>
		/// Device connection used by TryCopyFileFromDevice; it must be assigned before
		/// StartRecoveryAppData for device paths to be fetched.
		/// </summary>
		public iPhone iphone;
		public AppRecovery(AbstractData abstractData)
			: base(abstractData)
		{
			
		}

		/// <summary>
		/// Recovery App data
		/// </summary>
		/// <param name="itemList"></param>
		/// <param name="recoveryEnum"></param>
		/// <returns></returns>
		public bool StartRecoveryAppData(List<AppModel> itemList, RecoveryDataEnum recoveryEnum)
		{
			LogMessager.WriteInfo(string.Format("-------Start Recovery App (count: {0})--------", itemList?.Count));
			// A null or empty list fails before counters are reset or the export folder is
			// created.
			if (itemList == null || itemList.Count == 0) 
			{
				return false;
			}
			CurrCount = 0;
			// Progress is counted in files, not apps: apps with 2, 3 and 5 files give TotalCount
			// 10.
			TotalCount = itemList.Sum(p => p.FilesList.Count);

			RecoveryCaches caches = RecoveryCaches.CreateInstence();

			if (!caches.CreateRecoverExportPath(recoveryEnum))
			{
				LogMessager.WriteInfo(string.Format("create folder of <{0}> failed.", recoveryEnum));
				return false;
			}

			foreach (AppModel model in itemList)
			{
				CheckSuspendThread();
				// A disk-full break in the inner loop sets IsSkip, so this check also stops the
				// outer loop.
				if (IsSkip)
				{
					break;
				}
				if (string.IsNullOrEmpty(model.AppName))
				{
					model.AppName = "Unknown";
				}
				string AppExportPath = caches.CommonSaveFilePath(model.AppName, "", false);
				if (!Directory.Exists(AppExportPath))
				{
					Directory.CreateDirectory(AppExportPath);
				}
				foreach (AppFileModel file in model.FilesList)
				{
					if (string.IsNullOrEmpty(file.FileName))
					{
						file.FileName = Guid.NewGuid().ToString("N");
					}
					string filename = Tools.CorrectFileName(file.FileName);
					// A name that corrects to empty is skipped without being copied or advancing
					// CurrCount, so it ends up in FailureCount.
					if (string.IsNullOrEmpty(filename)) continue;
					CheckSuspendThread();
					if (IsSkip)
					{
						break;
					}
					string name_WithoutEx = Tools.TryGetFileNameWithoutExtension(filename);
					string ex = Tools.TryGetExtension(file.FileName);
					if (recoveryEnum == RecoveryDataEnum.AppPhotos)
					{
						if (string.IsNullOrEmpty(ex))
						{
							ex = ".jpg";
						}
						else
						{
							ex = ex.ToLower();
							// Photos keep only known image extensions: ".PNG" becomes ".png",
							// while ".heic" or no extension becomes ".jpg".
							if (ex != ".jpg" && ex != ".gif" && ex!=".png" && ex.ToLower() != ".bmp" && ex.ToLower()!=".tiff")
							{
								ex = ".jpg";
							}
						}
					}
					string target = caches.CreatFilePath(AppExportPath, name_WithoutEx, ex, true);
					string source = file.FilePath;
					if (!string.IsNullOrEmpty(source))
					{
						// Local files are copied directly; only paths absent on this machine are
						// pulled from the device, and without a device they go to the local copy
						// as well.
						if (!File.Exists(source) && iphone != null)
						{
							int ret = TryCopyFileFromDevice(source, target);
							if (ret != 0)
							{
								LogMessager.WriteInfo(string.Format("export <{0}> from device failed: {1}", source, ret));
								if (ret == (int)ErrorCode.ERROR_DISK_FULL)
								{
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
							int ret = Tools.TryCopyFile(source, target);
							if (ret != 0)
							{
								LogMessager.WriteInfo(string.Format("export <{0}> to pc failed: {1}", source, ret));
								if (ret == (int)ErrorCode.ERROR_DISK_FULL)
								{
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
						CurrCount++;
						OnRecoveryCountProgress();
					}
				} 
			}
			// Everything not copied counts as a failure, skips included: 10 files with 7 successes
			// give FailureCount 3. The method still returns true when stopped early.
			FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
			return true;
		}

		private int TryCopyFileFromDevice(string sourcePath, string targetPath)
		{
			// Stays a copy failure when the item is missing on the device, since the try block is
			// never reached.
			int error_code = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
			if (iphone == null)
			{
				return (int)ErrorCode.ERROR_REQUEST_INVALID_DEVICE;
			}
			// A path missing on the device returns ERROR_COPY_FILE_FAILED, and the caller counts it
			// as a failure.
			if (iphone.ItemExists(sourcePath))
			{
				try
				{
					// An existing target is removed first; a failed delete is only logged and the
					// device copy still runs.
					if (File.Exists(targetPath))
					{
						try
						{
							File.Delete(targetPath);
						}
						catch (Exception ex)
						{
							LogMessager.WriteInfo(ex.Message);
						}
					}
					iphone.CopyFileFromDevice(sourcePath, targetPath);
					error_code = (int)ErrorCode.ERROR_SUCCESS;
				}
				catch (IOException ex)
				{
					// Only a disk-full HResult maps to ERROR_DISK_FULL, the one code that makes
					// the caller stop the whole run.
					if (ex.HResultPublic() == (uint)Win32MSG.ERROR_DISK_FULL)
					{
						error_code = (int)ErrorCode.ERROR_DISK_FULL;
					}
					else
					{
						error_code = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
					}
					LogMessager.WriteInfo("TryCopyFile IoException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
				}
				catch (Exception ex)
				{
					error_code = (int)ErrorCode.ERROR_COPY_FILE_FAILED;
					LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
					LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
					LogMessager.WriteInfo("Message:" + ex.Message);
				}
			}
			return error_code;
		}

        /// <summary>
        /// App data is recovered through StartRecoveryAppData; the generic entry point only reports
        /// false.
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
