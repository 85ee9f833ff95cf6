/*
 * Exports recovered Kik chats and attachments into the recovery export folder.
 * StartRecoveryLineData prepares the folder, sets TotalCount to the number of chats, and then
 * hands off to CreateTextMethod (through KikTXTRecovery) or CreateHtmlMethod (through
 * KikHTMLRecovery plus copied template images). Each of those writes one file per chat and adds
 * each saved chat's message count to SuccessCount. StartRecoveryAttachment writes each attachment
 * from its in-memory bytes or from its local file. A local file that matches the six-byte header
 * in fileByte, or is 16 bytes or shorter, is read with PListReadWrite, so that image bytes can be
 * pulled out or, for video, a URI can be downloaded. All loops share the base counters and IsSkip,
 * and a disk-full result sets IsSkip, raises OnDiskSpaceException and stops the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using RecoveryBLL.Interface;
using RecoveryBLL.Utility;
using SqliteDAO;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using ToolsBag.Plist;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.App
{
    /// <summary>
    /// Both export loops are driven by the RecoveryBase counters, CheckSuspendThread and IsSkip;
    /// the base StartRecoveryData entry point does no Kik work.
    /// </summary>
    public class KikRecovery : RecoveryBase
    {
        /// <summary>
        /// Chooses between CreateHtmlMethod and CreateTextMethod in StartRecoveryLineData and names
        /// the format in log lines; it is set once, in the constructor.
        /// </summary>
        private RecoveryFormat _recoveryFormat = RecoveryFormat.TEXT;
        /// <summary>
        /// Six-byte header pattern that CheckFileIsPhoto compares file heads against; InitiByteData
        /// refills it on every check.
        /// </summary>
        private byte[] fileByte = new byte[6];

        public KikRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat) :
			base(abstractData)
        {
			_recoveryFormat = recoveryFormat;
		}

		/// <summary>
		/// Returns false for a null or empty list, when the export folder can't be created, or for
		/// a format other than HTML or TEXT. Otherwise it returns the format method's result, which
		/// is true even when that loop stopped early. TotalCount counts chats here, while
		/// SuccessCount is increased by message counts.
		/// </summary>
		public bool StartRecoveryLineData(List<KikChatModel> messageList)
		{
			bool result = false;
			LogMessager.WriteInfo("-------Start Recovery Kik Message--------");
			if (messageList == null || messageList.Count() == 0)
			{
				return result;
			}
			// Only CurrCount is reset here; SuccessCount keeps whatever value it already had when
			// the format method starts adding to it.
			base.CurrCount = 0;
			// The export folder is prepared before any chat is written; a failure returns false
			// and leaves TotalCount unchanged.
			if (!RecoveryBLL.Utility.RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Kik))
			{
				return false;
			}
			int count = messageList.Count();
			base.TotalCount = count;
			switch (_recoveryFormat)
			{
			   case RecoveryFormat.HTML:
			   {
				   result = CreateHtmlMethod(messageList);
				   break;
			   }
			   case RecoveryFormat.TEXT:
			   {
				   result = CreateTextMethod(messageList);
				   break;
			   }
		   }
            return result;
        }
		
		
		
        /// <summary>
        /// Writes each attachment into the Kik attachment export folder, and isInSMS is passed on
        /// when that folder is created. Returns false for a null or empty list or when the folder
        /// can't be created, and true otherwise, even after a disk-full stop. In this method
        /// CurrCount, TotalCount and SuccessCount all count attachments.
        /// </summary>
        public bool StartRecoveryAttachment(List<KikAttachModel> smsAttachList, bool isInSMS)
        {
            if (smsAttachList == null || smsAttachList.Count == 0)
            {
                return false;
            }
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            if (!recoveryCaches.CreateKikAttachExportPath(RecoveryDataEnum.KikAttach, isInSMS))
            {
                return false;
            }
            base.TotalCount = smsAttachList.Count();
            base.CurrCount = 0;
            base.SuccessCount = 0;
            foreach (KikAttachModel kikModel in smsAttachList)
            {
                // Lets the base pause this thread between items, then checks IsSkip, so a cancel
                // or an earlier disk-full stop ends the loop before the next file.
                base.CheckSuspendThread();
                if (base.IsSkip)
                {
                    break;
                }
                // The attachment title, passed through CorrectFileName, supplies both the base
                // name and the extension; a title with no usable base name is used whole as the
                // base name.
                var fileName = kikModel.AttachTitle.CorrectFileName();
                var fileWithoutExno = fileName.TryGetFileNameWithoutExtension();
                if (string.IsNullOrEmpty(fileWithoutExno))
                    fileWithoutExno = fileName;

                var exno = fileName.TryGetExtension();

                string saveFilePath = recoveryCaches.CommonSaveFilePath(fileWithoutExno, exno, true);
                string sourceFilePath = kikModel.AttachLocalPath;

                int copyResult = 0;

                // Type 6 is saved as an image with .jpg appended to the built path. In-memory
                // AttachByte takes precedence over the local file, which otherwise goes through
                // TryCopyFileToAttachment.
                if (kikModel.AttachType == 6)
                {
                    saveFilePath += ".jpg";
                    // FileMode.Create replaces any earlier file at this path. A write failure is
                    // turned into an error code by Tools.ErrorCodeOf, and the disk-full check
                    // below compares that code against kErrorDiskFull.
                    if (kikModel.AttachByte != null)
                    {
                        try
                        {
                            using (System.IO.FileStream outfileStream = new System.IO.FileStream(saveFilePath, System.IO.FileMode.Create))
                            {
                                outfileStream.Write(kikModel.AttachByte, 0, kikModel.AttachByte.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            copyResult = Tools.ErrorCodeOf(ex);
                        }
                    }
                    else
                    {
                        copyResult = TryCopyFileToAttachment(sourceFilePath, saveFilePath);
                    }                    
                }
                else if (kikModel.AttachType == 7)
                {
                    // Type 7 keeps the title's own extension. Without AttachByte, the local file
                    // goes through TryCopyVideosFileToAttachment, which may download the video
                    // itself.
                    if (kikModel.AttachByte != null)
                    {
                        try
                        {
                            using (System.IO.FileStream outfileStream = new System.IO.FileStream(saveFilePath, System.IO.FileMode.Create))
                            {
                                outfileStream.Write(kikModel.AttachByte, 0, kikModel.AttachByte.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            copyResult = Tools.ErrorCodeOf(ex);
                        }
                    }
                    else
                    {
                        copyResult = TryCopyVideosFileToAttachment(sourceFilePath, saveFilePath);
                    }
                }

                // Only -39 ends the loop. -10 and other codes fall through: the item is counted in
                // CurrCount but not in SuccessCount.
                if (copyResult != 0)
                {
                    if (copyResult == (int)Errors.kErrorDiskFull)
                    {
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                }

                // Every item that reaches this point advances CurrCount and raises a progress
                // event, whether or not it was written.
                CurrCount++;
                if (copyResult == 0)
                {
                    SuccessCount++;
                }
                this.OnRecoveryCountProgress();
            }
            return true;
        }
        /// <summary>
        /// Returns 0 on success, -39 when the IOException code is 112, and -10 for a missing
        /// source or any other failure.
        /// </summary>
        int TryCopyFileToAttachment(string sourcePath, string targetPath)
        {
            // 0 stays the result only if no exception occurs and the source exists at the end.
            int result = 0;
            try
            {
                // The target is removed first because File.Copy without an overwrite flag throws
                // when the target already exists.
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }
                if (File.Exists(sourcePath))
                {
                    // A file longer than 16 bytes whose head doesn't match fileByte is copied
                    // unchanged. A matching or short file is parsed by GetPlistPhotoData, and the
                    // extracted bytes are written instead.
                    if(CheckFileIsPhoto(sourcePath))
                    {
                        File.Copy(sourcePath, targetPath);
                    }
                    else
                    {
                        using (System.IO.FileStream outfileStream = new System.IO.FileStream(targetPath, System.IO.FileMode.Create))
                        {
                            // If the file can't be read, bytes is null and Write throws. The outer
                            // catch turns that into -10, and an empty target file is left behind.
                            byte[] bytes = GetPlistPhotoData(sourcePath);
                            outfileStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                // Success is judged by whether the source exists, not by the target; a missing
                // source yields -10 and leaves the target deleted.
                result = File.Exists(sourcePath) ? 0 : -10;
            }
            catch (IOException ex)
            {
				// Only a full disk maps to kErrorDiskFull, which the caller treats as fatal for
				// the whole loop; other IO errors become -10 and the loop goes on.
				if (ex.HResultPublic() == (uint)Win32MSG.ERROR_DISK_FULL)
				{
					result = (int)Errors.kErrorDiskFull;
				}
				else
				{
					result = -10;
				}
                LogMessager.WriteInfo("TryCopyFile IoException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                result = -10;
                LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
                LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                LogMessager.WriteInfo("Message:" + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Same return codes as TryCopyFileToAttachment, but for video attachments, where a parsed
        /// source can also trigger a download straight into targetPath.
        /// </summary>
        int TryCopyVideosFileToAttachment(string sourcePath, string targetPath)
        {
            int result = 0;
            try
            {
                // Deleting the target also matters for the download, because
                // DonwloadPhotoToLoaction opens the path with FileMode.CreateNew, which fails if
                // the file exists.
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }
                if (File.Exists(sourcePath))
                {
					if (CheckFileIsPhoto(sourcePath))
					{
						File.Copy(sourcePath, targetPath);
					}
					else
					{
                        // GetPlistVideoData downloads the video itself to targetPath when it can,
                        // and then gives null; otherwise the preview or raw bytes are written there.
                        byte[] bytes = GetPlistVideoData(sourcePath, targetPath);
                        // Writes when bytes were returned, or when nothing reached targetPath.
                        // After a successful download, bytes is null and the file exists, so the
                        // downloaded file is kept as it is.
                        if (bytes != null || !File.Exists(targetPath))
                        {
                            using (System.IO.FileStream outfileStream = new System.IO.FileStream(targetPath, System.IO.FileMode.Create))
                            {
                                outfileStream.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                }
                result = File.Exists(sourcePath) ? 0 : -10;
            }
            catch (IOException ex)
            {
				if (ex.HResultPublic() == (uint)Win32MSG.ERROR_DISK_FULL)
				{
					result = (int)Errors.kErrorDiskFull;
				}
				else
				{
					result = -10;
				}
                LogMessager.WriteInfo("TryCopyFile IoException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                result = -10;
                LogMessager.WriteInfo(string.Format("copy source [{0}] to [{1}] failed.", sourcePath, targetPath));
                LogMessager.WriteInfo("StackTrace:" + ex.StackTrace);
                LogMessager.WriteInfo("Message:" + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Refills fileByte with the fixed six-byte pattern; CheckFileIsPhoto calls it at the start
        /// of each check.
        /// </summary>
        private void InitiByteData()
        {
            fileByte[0] = 0x62;
            fileByte[1] = 0x70;
            fileByte[2] = 0x6c;
            fileByte[3] = 0x69;
            fileByte[4] = 0x73;
            fileByte[5] = 0x74;
        }

        /// <summary>
        /// Returns true only when the file is longer than 16 bytes and its first six bytes don't
        /// match fileByte. A match, a file of 16 bytes or less, or any error while opening or
        /// reading returns false, which sends the file down the parsing path.
        /// </summary>
        private bool CheckFileIsPhoto(string path)
        {
            bool returnvalue = false;

            InitiByteData();
            try
            {
                bool isRead = true;
                byte[] headByte = null;
                using (FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    if(stream.Length > 16)
                    {
                        using (System.IO.BinaryReader r = new System.IO.BinaryReader(stream))
                        {
                            headByte = r.ReadBytes(6);
                        }
                    }
                    else
                    {
                        isRead = false;
                    }
                }

                if (isRead)
                {
                    // BitConverter.ToString renders both six-byte arrays as dash-separated hex
                    // strings of equal length, so IndexOf finds a match only when the two heads
                    // are identical.
                    string fileHeadStr = BitConverter.ToString(headByte);
                    string headStr = BitConverter.ToString(fileByte);
                    if (fileHeadStr.IndexOf(headStr) >= 0)
                    {
                        returnvalue = false;
                    }
                    else
                    {
                        returnvalue = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }
            return returnvalue;
        }

        /// <summary>
        /// Reads the whole file, parses it with PListReadWrite, and searches the top-level "image"
        /// list. Each entry whose last enumerated key is "value" and holds a byte[] replaces the
        /// result, so the last such entry wins. If no entry matches, the raw file bytes are
        /// returned; an empty path, a missing file or a failed read returns null.
        /// </summary>
        private byte[] GetPlistPhotoData(string plistPath)
        {
            byte[] bytes = null;
            object plistObject = null;
            Dictionary<string, object> dic = null;
            if (string.IsNullOrEmpty(plistPath))
            {
                return null;
            }
            if(File.Exists(plistPath))
            {
                try
                {
                    FileStream filestream = new System.IO.FileStream(plistPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    BinaryReader br = new System.IO.BinaryReader(filestream);
                    // The whole file is read in one call; these raw bytes remain the result if no
                    // image entry is found.
                    bytes = br.ReadBytes((int)filestream.Length);
                    br.Close();
                    filestream.Close();
                }
                catch (System.Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.INFORM);
                }
                if (bytes != null)
                {
                    try
                    {
                        plistObject = PListReadWrite.readPlist(bytes);
                    }
                    catch (System.Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.INFORM);
                    }
                }
                if(plistObject != null && plistObject is Dictionary<string, object>)
                {
                    dic = (plistObject as Dictionary<string, object>);
                    if(dic != null)
                    {
                        if(dic.ContainsKey("image"))
                        {
                            object imageobj = dic["image"];
                            if(imageobj != null && imageobj is List<object>)
                            {
                                List<object> dicimagelist = dic["image"] as List<object>;
                                if(dicimagelist != null && dicimagelist.Count > 0)
                                {
                                    foreach(object entryObj in dicimagelist)
                                    {
                                        Dictionary<string, object> entry = entryObj as Dictionary<string, object>;
                                        if(entry != null)
                                        {
                                            // This depends on dictionary enumeration order: only
                                            // an entry whose last key is "value" counts, and the
                                            // value is then read back by that key.
                                            if(entry.Last().Key == "value")
                                            {
                                                try
                                                {
                                                    if (entry.Last().Value is byte[])
                                                    {
                                                        bytes = (byte[])entry["value"];
                                                    }
                                                }
                                                catch { }
                                            }
                                        }    
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return bytes;
        }
        /// <summary>
        /// Returns the byte[] of the last "image" entry named "preview", or the raw file bytes if
        /// there is none. It also downloads the last "uri" value straight to targetPath, and
        /// returns null when that download succeeds.
        /// </summary>
        private byte[] GetPlistVideoData(string plistPath, string targetPath)
        {
            byte[] bytes = null;
            object plistObject = null;
            Dictionary<string, object> dic = null;
            if (string.IsNullOrEmpty(plistPath))
            {
                return null;
            }
            if (File.Exists(plistPath))
            {
                try
                {
                    FileStream filestream = new System.IO.FileStream(plistPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    BinaryReader br = new System.IO.BinaryReader(filestream);
                    // The raw file bytes are the fallback result if neither a preview nor a
                    // download is found.
                    bytes = br.ReadBytes((int)filestream.Length);
                    br.Close();
                    filestream.Close();
                }
                catch (System.Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.INFORM);
                }
                if (bytes != null)
                {
                    try
                    {
                        plistObject = PListReadWrite.readPlist(bytes);
                    }
                    catch (System.Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.INFORM);
                    }
                }
                if (plistObject != null && plistObject is Dictionary<string, object>)
                {
                    dic = (plistObject as Dictionary<string, object>);
                    if (dic != null)
                    {
                        if (dic.ContainsKey("image"))
                        {
                            object imageobj = dic["image"];
                            if (imageobj != null && imageobj is List<object>)
                            {
                                List<object> dicimagelist = dic["image"] as List<object>;
                                if (dicimagelist != null && dicimagelist.Count > 0)
                                {
                                    foreach (object entryObj in dicimagelist)
                                    {
                                        Dictionary<string, object> entry = entryObj as Dictionary<string, object>;
                                        // Unlike the photo path, entries are matched by name: each
                                        // one named "preview" with a byte[] value replaces the
                                        // result, so the last one wins. An entry with "value" but
                                        // no "name" throws KeyNotFoundException, which the empty
                                        // catch skips.
                                        if (entry != null && entry.ContainsKey("value"))
                                        {
                                            try
                                            {
                                                if (entry["name"].ToString() == "preview" && entry["value"] is byte[])
                                                {
                                                    bytes = (byte[])entry["value"];
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                        // The "uri" check runs after the preview search, so a successful download
                        // overrides any preview bytes already found.
                        if (dic.ContainsKey("uri"))
                        {
                            object urlobj = dic["uri"];
                            if (urlobj != null && urlobj is List<object>)
                            {
                                List<object> dicimagelist = dic["uri"] as List<object>;
                                if (dicimagelist != null && dicimagelist.Count > 0)
                                {
                                    // Only the last entry of the "uri" list is tried, and its
                                    // value converted with ToString is used as the download
                                    // address.
                                    Dictionary<string, object> entry = dicimagelist.Last() as Dictionary<string, object>;
                                    if (entry != null && entry.ContainsKey("value"))
                                    {
                                        try
                                        {
                                            var url = entry["value"].ToString();
                                            // The caller writes the preview or raw bytes over a
                                            // failed download.
                                            if (DonwloadPhotoToLoaction(targetPath, url))
                                            {
                                                bytes = null;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return bytes;
        }
        /// <summary>
        /// Streams the response from downloadURL into a new file at localPath in reads of 30 KB,
        /// and returns true once the stream ends. Returns false for an empty URL without touching
        /// the disk, or when the request or a read fails. The file is opened with CreateNew before
        /// the request and outside the try, so an existing file makes this throw to the caller. A
        /// failed download leaves an empty or partial file behind.
        /// </summary>
        public bool DonwloadPhotoToLoaction(string localPath, string downloadURL)
        {
            if (string.IsNullOrEmpty(downloadURL))
            {
                return false;
            }
            bool isSuccess = false;
            System.IO.FileStream fs = new System.IO.FileStream(localPath, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite);
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
            try
            {
                HttpWebRequest req = WebRequest.Create(new Uri(downloadURL)) as HttpWebRequest;

                int buflen = 30 * 1024;
                byte[] totalbyte = new byte[buflen];
                int totalcount = 0;
                System.IO.Stream resstream = req.GetResponse().GetResponseStream();

                int len = resstream.Read(totalbyte, 0, buflen);
                while (len > 0)
                {
                    // Both branches write exactly len bytes, since len equals buflen in the first
                    // branch.
                    if (len == totalbyte.Length)
                    {
                        bw.Write(totalbyte, 0, buflen);
                    }
                    else
                    {
                        bw.Write(totalbyte, 0, len);
                    }
                    totalcount += len;
                    len = resstream.Read(totalbyte, 0, buflen);
                }
                resstream.Close();
                req.Abort();
                req = null;
                isSuccess = true;
            }
            catch (Exception e)
            {
                isSuccess = false;
                LogMessager.WriteInfo("Post data json to icloud Exception7:" + e.Message);
            }
            finally
            {
                // The finally closes the writer and the file on success and on failure, so the
                // caller can reopen targetPath right afterwards.
                if (bw != null)
                {
                    bw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Writes one .txt file per chat through KikTXTRecovery, named from the chat's ZNAME or
        /// "Unknown". Chats with no path or no content are logged and skipped, and other save
        /// failures are logged while the loop goes on. Each successful save adds that chat's
        /// message count, so two chats with 3 and 5 messages add 8 to SuccessCount while CurrCount
        /// reaches 2. Returns true in every case.
        /// </summary>
        private bool CreateTextMethod(List<KikChatModel> smsList)
        {
            KikTXTRecovery txtRecovery = new KikTXTRecovery();
            string fileExtension = ".txt";
            txtRecovery.Culture = Culture;
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            foreach (KikChatModel smsModel in smsList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string kikFileName = txtRecovery.GetKikFileName(smsModel);
                if (string.IsNullOrEmpty(kikFileName))
                {
                    kikFileName = "Unknown";
                }
                // Progress advances before the file is written, so a chat that fails or is skipped
                // below is still counted in CurrCount.
                CurrCount++;
                OnRecoveryCountProgress();
                string filePath = recoveryCaches.CommonSaveFilePath(kikFileName, fileExtension, true);
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> contentList = txtRecovery.CreateWDataContent(smsModel);
                if (contentList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                int saveResult = RecoveryHelp.CommonSaveDataToFile(filePath, contentList, false);
                if (saveResult != 0)
                {
                    if (saveResult == (int)Errors.kErrorDiskFull)
                    {
                        // On a full disk the message total is set to zero rather than left
                        // partial, and IsSkip stops this loop at once.
                        SuccessCount = 0;
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                }
                else
                {
                    int messageCount = ((smsModel.MsgModelList != null) ? smsModel.MsgModelList.Count : 0);
                    SuccessCount += messageCount;
                }
                contentList.Clear();
                contentList = null;
            }
            return true;
        }
        /// <summary>
        /// Same loop and counting as CreateTextMethod, but the template images are copied into the
        /// export folder first, and each chat becomes an .html file built by KikHTMLRecovery.
        /// </summary>
        private bool CreateHtmlMethod(List<KikChatModel> smsList)
        {
            CopyHtmlTempleteImage();
            KikHTMLRecovery htmlRecovery = new KikHTMLRecovery();
            string fileExtension = ".html";
            htmlRecovery.Culture = Culture;
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            foreach (KikChatModel smsModel in smsList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string wFileName = htmlRecovery.GetWFileName(smsModel);
                if (string.IsNullOrEmpty(wFileName))
                {
                    wFileName = "Unknown";
                }
                CurrCount++;
                OnRecoveryCountProgress();
                string filePath = recoveryCaches.CommonSaveFilePath(wFileName, fileExtension, true);
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> contentList = htmlRecovery.CreateWDataContent(smsModel);
                if (contentList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                int saveResult = RecoveryHelp.CommonSaveDataToFile(filePath, contentList, false);
                if (saveResult != 0)
                {
                    if (saveResult == (int)Errors.kErrorDiskFull)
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
                    int messageCount = ((smsModel.MsgModelList != null) ? smsModel.MsgModelList.Count : 0);
                    SuccessCount += messageCount;
                }
                contentList.Clear();
                contentList = null;
            }
            return true;
        }
        /// <summary>
        /// Copies every file from htmltemp/message/img under the startup folder into an img folder
        /// under SaveRecoveryPath, replacing earlier copies. If htmltemp or its message folder is
        /// missing, nothing is copied.
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            string templatePath = Path.Combine(Tools.GetStartupPath(), "htmltemp");
            // When htmltemp is missing, templatePath keeps pointing at it, so the next
            // Directory.Exists check fails and the copy is skipped.
            if (Directory.Exists(templatePath))
            {
                templatePath = Path.Combine(templatePath, "message");
            }
            if (!string.IsNullOrEmpty(templatePath) && Directory.Exists(templatePath))
            {
                templatePath = Path.Combine(templatePath, "img");
                string imageSavePath = Path.Combine(recoveryCaches.SaveRecoveryPath, "img");
                if (!Directory.Exists(imageSavePath))
                {
                    Directory.CreateDirectory(imageSavePath);
                }
                string[] files = Directory.GetFiles(templatePath);
                string destFileName = "";
                string fileName = "";
                foreach (string sourceFile in files)
                {
                    fileName = Path.GetFileName(sourceFile);
                    destFileName = Path.Combine(imageSavePath, fileName);
                    if (File.Exists(destFileName))
                    {
                        File.Delete(destFileName);
                    }
                    if (File.Exists(sourceFile))
                    {
                        FileInfo fileInfo = new FileInfo(sourceFile);
                        fileInfo.CopyTo(destFileName, true);
                    }
                }
            }
        }

	    /// <summary>
	    /// Returns false without doing any work; Kik exports run through StartRecoveryLineData and
	    /// StartRecoveryAttachment.
	    /// </summary>
	    public override bool StartRecoveryData()
	    {
		    return false;
	    }

	    /// <summary>
	    /// This class keeps no cache of its own to clear.
	    /// </summary>
	    public override void CleanCachesData()
	    {
	    }
	}
}
