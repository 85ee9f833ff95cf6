/*
 * Turns one recovered Kik chat (a KikChatModel and its message list) into an HTML page held as a
 * list of string lines. CreateWDataContent resets the shared line list and appends the head with
 * inline CSS and the opening body. It then renders each message in list order as an optional time
 * line plus a table-drawn bubble holding text, an image, a video placeholder or a voice-note
 * label, and finally closes the page. Image and video attachments are first written into an
 * Attachment folder under the recovery cache's save path, from the model's bytes, a straight copy
 * of the source file, or image bytes pulled out of a plist. Every builder method appends to the
 * same _smsbuilderList field, so they only work after CreateWDataContent has created it and
 * between its head and end steps.
 */
using System;
using System.Collections.Generic;
using ToolsBag.Tool;
using System.IO;
using System.Net;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using ToolsBag.SysLog;
using RecoveryBLL.Utility;
using ToolsBag.Plist;

namespace RecoveryBLL.RecoveryData.App
{
    class KikHTMLRecovery : DetailBaseRecovery
    {
        /// <summary>
        /// Always set to "Messages" by CreateWDataContent; written unencoded into both the title
        /// tag and the top banner.
        /// </summary>
        string pageTitle = "";
        /// <summary>
        /// Chat name from GetWFileName, HTML-encoded when it becomes the page heading.
        /// </summary>
        string smsName = "";
        string smsTime = "";

        /// <summary>
        /// Accumulator for the page, one HTML fragment per entry; every Create and Generate method
        /// appends here, so one instance cannot build two pages at once.
        /// </summary>
        List<string> _smsbuilderList;
        /// <summary>
        /// Six-byte signature buffer filled by InitiByteData and compared with a file's first six
        /// bytes in CheckFileIsPhoto.
        /// </summary>
        byte[] fileByte = new byte[6];

        /// <summary>
        /// Names the output after the chat's ZNAME passed through Tools.CorrectFileName;
        /// CreateWDataContent reuses the same value as the page heading.
        /// </summary>
        public string GetWFileName(KikChatModel model)
        {
            return Tools.CorrectFileName(model.ZNAME);
        }

        /// <summary>
        /// Builds the whole page for one chat and returns its lines in document order; a null
        /// message list makes it return null, discarding the head and body lines already built.
        /// </summary>
        public List<string> CreateWDataContent(KikChatModel model)
        {
            if (model != null)
            {
                // These fields must be set before the head and body are generated, because those
                // methods read them rather than taking parameters.
                pageTitle = "Messages";
                smsName = GetWFileName(model);
                smsTime = model.ZLastMessage.ToString();
                // A fresh list per call keeps lines from a previous chat out of this page.
                _smsbuilderList = new List<string>();
                GenerateMessageHeadHtml();
                GenerateMessageBodyHtml();


                string messageText = "";
                bool isimessage = false;

                List<KikMessageModel> lstMsg = model.MsgModelList;

                if (lstMsg == null) return null;

             
                // messageText is never assigned, so this adds an empty centred .imessage paragraph
                // before the first message.
                _smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", messageText));
                // Any exception while rendering stops the remaining messages, but
                // GenerateMessageEndHtml still runs after the catch, so the returned page is
                // always closed.
                try
                {
                    foreach (var item in lstMsg)
                    {
                        // FormatDate returns "" for a zero timestamp, so strdate is empty in that
                        // case and the time line below is skipped.
                        string strdate = ConvertContent(FormatDate((long)item.ZTimeStamp));
                        if (item.ZTimeStamp != 0)
                        {
                            _smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", strdate));
                        }
                        bool isRead = false;
                        // Sender value 1 selects the left, grey bubble style; any other value
                        // gives the right, green style.
                        if (item.ZSender == 1)
                        {
                            isRead = true;
                        }
                        // filename starts as the time text, so a voice note shows its time as its
                        // caption; image and video branches replace it with the attachment title.
                        string filename = strdate;
                        // Only content type 0 is text and type 4 is an attachment; any other type
                        // adds nothing for that message.
                        if (item.ZContentType == 0)//text
                        {
                            CreateMsgTextHtml(item.MsgText, isimessage, isRead);
                        }
                        else
                        {
                            KikAttachModel attachmentItem = item.MsgAttachment;

                            // Type 4 without an attachment model is skipped silently.
                            if (item.ZContentType == 4 && attachmentItem != null)
                            {
                                // AttachType 6 renders as an image and 7 as a video; every other
                                // attachment type falls through to the voice-note rendering.
                                if (item.MsgAttachment.AttachType == 6)
                                {
                                    filename = attachmentItem.AttachTitle;
                                    CreateKikAttHtml(attachmentItem.AttachLocalPath, attachmentItem.AttachByte, isRead, filename);
                                }
                                else if (item.MsgAttachment.AttachType == 7)
                                {
                                    filename = attachmentItem.AttachTitle;
                                    CreateKikAttVideoHtml(attachmentItem.AttachLocalPath, attachmentItem.AttachByte, isRead, filename);
                                }
                                else
                                {
                                    // The message ZID, not a file path, becomes the label shown
                                    // beside the voice icon.
                                    string fileName = item.ZID;
                                    CreateKikRecordingHtml(isRead, fileName, attachmentItem, filename);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is logged in full; the lines already added for earlier
                    // messages stay in the list.
                    LogMessager.WriteError("create kik failed : " + ex);
                }
                // Closes the two divs opened by GenerateMessageBodyHtml plus body and html.
                GenerateMessageEndHtml();
            }

            return _smsbuilderList;
        }

        /// <summary>
        /// Returns only the time of day of the timestamp as HH:mm:ss, with no date part; zero or
        /// any conversion failure yields an empty string.
        /// </summary>
        private string FormatDate(long date)
        {
            string strDate = "";
            try
            {
                // The long is cast to uint before conversion, so the helper only ever receives a
                // 32-bit value.
                if(date!=0)
                    strDate = CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("HH:mm:ss");
                
            }
            catch (Exception)
            {
            }
            return strDate;
        }

        /// <summary>
        /// Emits a bubble for a video attachment; the video itself is copied into the Attachment
        /// folder, but the link and thumbnail both point to the path
        /// CopyAttachmentVoideToExportFolder returns, which is the placeholder image.
        /// </summary>
        private void CreateKikAttVideoHtml(string filePath, byte[] data, bool isread, string titleVal)
        {
            // No bubble at all is produced when the attachment has no local path.
            if (string.IsNullOrEmpty(filePath))
                return;
            string read = "";
            if (isread)
                read = "left";
            else
                read = "right";

            // An empty return from the copy leaves both href and src empty; unlike the image case
            // there is no fallback to the source path.
            string strP = WebUtility.HtmlEncode(CopyAttachmentVoideToExportFolder(filePath, titleVal, data));
            // Received (left) bubbles keep block_table as the outer class and use the "2" style
            // suffix; sent (right) bubbles use cont_block and the "3" suffix.
            string readcss = "block_table";
            string bgcol = "";
            if (isread)
            {
                read = "left";
                bgcol = "2";
            }
            else
            {
                bgcol = "3";
                readcss = "cont_block";
                read = "right";
            }
            // The bubble is a three-by-three table: a top row of corner cells, a middle row with
            // the content, and a bottom row of corner cells, whose backgrounds come from the CSS
            // classes named with the suffix.
            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", readcss));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", read));
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bgcol));
            // Left bubbles put the right_mid edge cell before the content and a 14px spacer after
            // it; right bubbles swap the two so the edge sits on the outer side.
            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                // The same encoded path serves as the link target and the image source, so
                // clicking opens it in a new tab.
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", bgcol, strP, strP));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", bgcol));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", bgcol, strP, strP));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", bgcol));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", bgcol));
            // Closes the outer div and the two nested block_table divs opened at the start of the
            // bubble.
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Emits a bubble for an image attachment linked to its exported copy; layout and style
        /// suffixes match the video bubble.
        /// </summary>
        private void CreateKikAttHtml(string filePath, byte[] data, bool isread, string titleVal)
        {
            if (string.IsNullOrEmpty(filePath))
                return;
            string read = "";
            if (isread)
                read = "left";
            else
                read = "right";


            // The copy is named from the attachment title and forced to a .jpg extension.
            string imgPath = CopyAttachmentToExportFolder(filePath, titleVal,data);
            // If the export failed, the page falls back to the original source path so the image
            // can still load from where it was recovered.
            if (string.IsNullOrEmpty(imgPath))
                imgPath = filePath;
            // Encoding happens after the fallback so either path is safe to place inside the
            // quoted attributes.
            imgPath = WebUtility.HtmlEncode(imgPath);

            string readcss = "block_table";
            string bgcol = "";
            if (isread)
            {
                read = "left";
                bgcol = "2";
            }
            else
            {
                bgcol = "3";
                readcss = "cont_block";
                read = "right";
            }
            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", readcss));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", read));
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bgcol));
            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", bgcol, imgPath, imgPath));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", bgcol));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", bgcol, imgPath, imgPath));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", bgcol));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", bgcol));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Exports a video attachment into the Attachment folder, then returns the path of
        /// default_image_videos.png in the img folder, or "" when the source file is missing, that
        /// image is absent, or any step throws.
        /// </summary>
        private string CopyAttachmentVoideToExportFolder(string sourcePath, string attTitle, byte[] data)
        {

            string path = "";

            // Folder creation sits outside the try, so a failure there propagates to
            // CreateWDataContent's catch and ends the message loop.
            RecoveryCaches caches = RecoveryCaches.CreateInstence();
            string sourceFolder = Path.Combine(caches.SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(sourceFolder))
            {
                Directory.CreateDirectory(sourceFolder);
            }
            try
            {
                if (!File.Exists(sourcePath))
                {
                    return "";
                }
                // An empty title falls back to the source file's own name, keeping its extension.
                string desFileName = attTitle;
                if (string.IsNullOrEmpty(desFileName))
                    desFileName = Path.GetFileName(sourcePath);
                // The name is split into base name and extension for CreatFilePath, so the
                // exported copy keeps the title's extension.
                path = caches.CreatFilePath(sourceFolder, Path.ChangeExtension(desFileName, null), Path.GetExtension(desFileName));
                // Throws before anything is written if the resolved name escapes the Attachment
                // folder; the catch then returns "".
                EnsureInsideFolder(sourceFolder, path);

                // Bytes held in the model take priority over the file on disk.
                if (data != null)
                {
                    using (FileStream fs = new FileStream(path, FileMode.Create))
                    {
                        fs.Write(data, 0, data.Length);
                    }

                }
                else
                {

                    //判断本地文件是否是二进制的,的需要转换成要求格式
                    if (CheckFileIsPhoto(sourcePath))
                    {
                        // Files that pass CheckFileIsPhoto are copied byte for byte.
                        File.Copy(sourcePath, path);

                    }
                    else
                    {
                        // Everything else is treated as a plist; if GetPlistPhotoData returns
                        // null, Write throws after the file was created, and the catch returns "".
                        using (FileStream fs = new FileStream(path, FileMode.Create))
                        {
                            byte[] photoData = GetPlistPhotoData(sourcePath);
                            fs.Write(photoData, 0, photoData.Length);
                        }
                    }
                }

                // sourceFolder is reused here for the img folder beside the Attachment folder.
                sourceFolder = Path.Combine(caches.SaveRecoveryPath, "img");
                if (!Directory.Exists(sourceFolder))
                {
                    Directory.CreateDirectory(sourceFolder);
                }

                // This path is what the bubble shows, so the page needs the placeholder image
                // shipped in the img folder.
                path = Path.Combine(sourceFolder, "default_image_videos.png");
                if (!File.Exists(path))
                {
                    return "";
                }
            }
            catch
            {
                // Any failure is logged only as info and reported to the caller as an empty path.
                path = "";
                LogMessager.WriteInfo("Copy Kik Attachment is error.");
            }
            return path;
        }


        /// <summary>
        /// Exports an image attachment into the Attachment folder and returns the written path, or
        /// "" when the source is missing, the name escapes the folder, or any step throws.
        /// </summary>
        private string CopyAttachmentToExportFolder(string sourcePath, string attTitle,byte[] data)
        {

            string path = "";
            // The folder is created outside the try, so an I/O error here propagates to the
            // caller's catch.
            string sourceFolder = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(sourceFolder))
            {
                Directory.CreateDirectory(sourceFolder);

            }
            try
            {
                if (!File.Exists(sourcePath))
                {
                    return "";
                }
                string desFileName =attTitle;
                if (string.IsNullOrEmpty(desFileName))
                    desFileName = Path.GetFileName(sourcePath);
                // Unlike the video export, the title is passed whole as the name and ".jpg" is
                // always the extension, whatever format the bytes hold.
                path = RecoveryCaches.CreateInstence().CreatFilePath(sourceFolder, desFileName, ".jpg");
                // Rejects a destination that resolves outside the Attachment folder; the catch
                // turns that into an empty return.
                EnsureInsideFolder(sourceFolder, path);

                //有二进制文件,拷贝成jpg文件
             
                if (data!=null)
                {
                    // FileMode.Create overwrites any existing file at the chosen path.
                    using (FileStream fs = new FileStream(path, FileMode.Create))
                    {
                        fs.Write(data, 0, data.Length);
                    }
                
                }
                else
                {

                    //判断本地文件是否是二进制的,的需要转换成要求格式
                    if (CheckFileIsPhoto(sourcePath))
                    {
                        File.Copy(sourcePath, path);

                    }
                    else
                    {
                        using (FileStream fs = new FileStream(path, FileMode.Create))
                        {
                            // When the plist holds no matching image entry, GetPlistPhotoData
                            // returns the raw file bytes, so the plist itself is written under the
                            // .jpg name.
                            byte[] photoData = GetPlistPhotoData(sourcePath);
                            fs.Write(photoData, 0, photoData.Length);
                        }
                    }
                }
            }
            catch
            {
                // The caller treats "" as a failed copy and falls back to the source path.
                path = "";
                LogMessager.WriteInfo("Copy Kik Attachment is error.");
            }
            return path;
       
        }


        /// <summary>
        /// Throws IOException unless path, once fully resolved, lies under folder; this rejects
        /// names containing ".." or absolute paths.
        /// </summary>
        private static void EnsureInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            // The trailing separator stops a sibling folder whose name merely starts the same,
            // such as Attachment2 next to Attachment, from matching the prefix.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            // Example: folder C:\out\Attachment and path C:\out\Attachment\..\x.jpg resolve to
            // C:\out\Attachment\ and C:\out\x.jpg, so the prefix test fails and the method throws.
            string full = Path.GetFullPath(path);
            // The comparison ignores case, matching file systems where names differ only in case
            // yet refer to the same folder.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Attachment name leads outside the attachment folder.");
        }

        /// <summary>
        /// Emits a voice-note bubble without copying any file: titleVal appears as a caption above
        /// the bubble and fileName beside the voice icon.
        /// </summary>
        private void CreateKikRecordingHtml(bool isread, string fileName, KikAttachModel attachmentItem, string titleVal)
        {
            string read = "";
            string localPath = attachmentItem.AttachLocalPath;
            string readcss = "block_table";
            string bgcol = "";
            if (isread)
            {
                read = "left";
                bgcol = "2";
            }
            else
            {
                bgcol = "3";
                readcss = "cont_block";
                read = "right";
            }
            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", readcss));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            // Only this bubble type adds a caption paragraph, floated to the same side as the
            // bubble.
            _smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", read, titleVal));
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", read));
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bgcol));
            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                // The icon is a relative URL, so it resolves against the folder that holds the
                // saved page.
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/voice.png\" /><span>{1}</span></td>", bgcol, fileName));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", bgcol));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/voice.png\" /><span>{1}</span></td>", bgcol, fileName));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", bgcol));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", bgcol));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Emits one text bubble; every call in this file passes isimessage as false, so only the
        /// "2" and "3" styles occur from here.
        /// </summary>
        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread)
        {
            // The message text is encoded before it is placed into the table cell, so markup in a
            // message is shown as text.
            msgText = WebUtility.HtmlEncode(msgText);
            string read = "";
            string readcss = "block_table";
            string bgcol = "";
            if (isread)
            {
                read = "left";
                bgcol = "2";
            }
            else
            {
                // With isimessage true a sent bubble keeps the block_table outer class and an
                // empty suffix, which selects the unsuffixed blue bg_color and plain corner
                // classes.
                if (isimessage)
                {
                    bgcol = "";
                }
                else
                {
                    bgcol = "3";
                    readcss = "cont_block";
                }

                read = "right";
            }
            // From here the layout is the same three-row table used by the attachment bubbles.
            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", readcss));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", read));
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", bgcol));
            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", bgcol));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", bgcol, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", bgcol));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", bgcol));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", bgcol, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", bgcol));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", bgcol));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", bgcol));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Starts the document and writes all inline CSS; it must run first because every bubble
        /// relies on the classes defined here.
        /// </summary>
        private void GenerateMessageHeadHtml()
        {
            _smsbuilderList.Add("<!DOCTYPE html><html>");
            _smsbuilderList.Add("<head><meta charset=\"utf-8\" />");
            // pageTitle is inserted without encoding.
            _smsbuilderList.Add(string.Format("<title>{0}</title>", pageTitle));
            _smsbuilderList.Add("<style type=\"text/css\">");
            _smsbuilderList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            _smsbuilderList.Add("body{ background: #eee}");
            // Every img, including attachment images, is capped at 320px wide and fixed at 200px
            // high.
            _smsbuilderList.Add("img{border: none;max-width:320px;height:200px;}");
            _smsbuilderList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            _smsbuilderList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            _smsbuilderList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            _smsbuilderList.Add(".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            _smsbuilderList.Add(".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");
            _smsbuilderList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
          
            _smsbuilderList.Add(".right{ float: right;}");
            _smsbuilderList.Add(".left{ float: left;}");
            // The unsuffixed corner and edge classes, used only by the isimessage style, draw the
            // bubble from images in the relative img folder.
            _smsbuilderList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");

            _smsbuilderList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            _smsbuilderList.Add(".block_table tr td{ max-width: 302px;}");

            // The "2" set styles left, received bubbles; its left corners are 22px wide where the
            // other sets use 14px.
            _smsbuilderList.Add(".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            _smsbuilderList.Add(".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            _smsbuilderList.Add(".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            _smsbuilderList.Add(".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");

            _smsbuilderList.Add(".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            _smsbuilderList.Add(".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");

            // Fill colours per suffix: none is blue with white text, "2" is light grey, "3" is
            // green with white text.
            _smsbuilderList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            _smsbuilderList.Add(".bg_color2{ background: #e9e9ed;}");
            _smsbuilderList.Add(".bg_color3{ background: #79eb60; color: #fff;}");

            _smsbuilderList.Add("</style></head>");
        }

        /// <summary>
        /// Opens body plus the wrap and cont divs that GenerateMessageEndHtml closes, and writes
        /// the banner and the encoded chat name heading.
        /// </summary>
        private void GenerateMessageBodyHtml()
        {
            _smsbuilderList.Add("<body>");
            _smsbuilderList.Add("<div class=\"wrap\">");
            _smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", pageTitle));
            _smsbuilderList.Add("<div class=\"cont\">");
            // smsName comes from the chat name and is encoded here, unlike pageTitle.
            _smsbuilderList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(smsName)));
        }

        /// <summary>
        /// The two closing divs balance the wrap and cont divs from GenerateMessageBodyHtml;
        /// bubbles close their own divs.
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</body></html>");
        }
        /// <summary>
        /// Fills fileByte with the fixed six-byte signature; CheckFileIsPhoto calls it on every
        /// check before comparing.
        /// </summary>
        private void InitiByteData()
        {
            fileByte[0] = 0x62;
            fileByte[1] = 0x70;
            fileByte[2] = 0x6C;
            fileByte[3] = 0x69;
            fileByte[4] = 0x73;
            fileByte[5] = 0x74;
        }
        /// <summary>
        /// 检测文件是否不是二进制plist文件
        /// </summary>
        private bool CheckFileIsPhoto(string path)
        {
            // Despite the variable name, true means the first six bytes differ from the signature,
            // so the caller copies the file unchanged; false sends it to GetPlistPhotoData.
            bool isPlist = false;
            InitiByteData();
            try
            {
                bool isRead = true;
                byte[] headByte = null;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // Files of 16 bytes or fewer are never read and give false, as does any open
                    // or read failure caught below.
                    if (fs.Length > 16)
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            headByte = br.ReadBytes(6);

                        }
                    }
                    else
                    {
                        isRead = false;
                    }

                }
                if (isRead)
                {
                    // Both arrays become hyphenated hex strings of equal length, so IndexOf
                    // finding a match means the six bytes are equal.
                    string fileHeadStr = BitConverter.ToString(headByte);
                    string headStr = BitConverter.ToString(fileByte);
                    if (fileHeadStr.IndexOf(headStr) >= 0)
                    {
                        isPlist = false;
                    }
                    else
                    {
                        isPlist = true;
                    }
                }

            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Message:{0},stack:{1}", ex.Message, ex.StackTrace));
            }

            // Example: a 10-byte file skips the read, isRead is false and the result is false.
            return isPlist;
        }

        /// <summary>
        /// Returns the bytes of the last byte[] "value" found in the dictionaries of the root
        /// dictionary's "image" list; if parsing fails or no such entry exists, it returns the
        /// file's raw bytes, and null for an empty path, a missing file or a read failure.
        /// </summary>
        private byte[] GetPlistPhotoData(string plistPath)
        {
            byte[] imageBytes = null;
            object plistObject = null;
            Dictionary<string, Object> ctables = null;


            // A null or empty path returns null, which the caller then passes to Write.
            if (string.IsNullOrEmpty(plistPath))
            {
                return null;
            }

            if (File.Exists(plistPath))
            {

                try
                {
                    using (FileStream fs = new FileStream(plistPath, FileMode.Open, FileAccess.Read))
                    {
                        BinaryReader br = new BinaryReader(fs);
                        // The whole file is read into memory, so this is also the fallback return
                        // value.
                        imageBytes = br.ReadBytes((int)fs.Length);
                        br.Close();
                        fs.Close();
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                }



                // Parsing is attempted only if the read succeeded; a parse failure is logged and
                // leaves the raw bytes as the result.
                if (imageBytes != null)
                {
                    try
                    {
                        plistObject = PListReadWrite.readPlist(imageBytes);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                }
                // Any root other than a dictionary, or a missing or non-list "image" entry, leaves
                // the raw file bytes as the result.
                if (plistObject != null)
                {
                    //判断当前根节点是否是字典
                    if (plistObject is Dictionary<string, Object>)
                    {
                        //转意成字典
                        ctables = plistObject as Dictionary<string, Object>;
                        if (ctables != null)
                        {

                            //由于当前获取图片的信息是存储在image,为了统一线判断当前节点下是否有image字段
                            if (ctables.ContainsKey("image"))
                            {

                                object imageobj = ctables["image"];
                                if (imageobj != null)
                                {
                                    //因为存储图片的信息属于List类型 也判断是否是列表 
                                    if (imageobj is List<object>)
                                    {
                                        List<Object> listItems = ctables["image"] as List<Object>;
                                        if (listItems != null)
                                        {
                                            if (listItems.Count > 0)
                                            {
                                                //遍历列表中的元素,如果是字典类型并且包含字典类型的value字段,则使用value来存储图片的二进制信息
                                                foreach (var item in listItems)
                                                {
                                                    // List items that are not dictionaries, or lack
                                                    // "value", are skipped.
                                                    Dictionary<string, object> dic = item as Dictionary<string, object>;

                                                    if (dic != null)
                                                    {
                                                        if (dic.ContainsKey("value"))
                                                        {
                                                            try
                                                            {
                                                                if (dic["value"] is byte[])
                                                                {
                                                                    // Each match overwrites the previous one, so with
                                                                    // several image entries the last one wins.
                                                                    imageBytes = dic["value"] as byte[];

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
                    }
                }

            }

            return imageBytes;
        }

        /// <summary>
        /// Required by DetailBaseRecovery but returns null; names for this export come from
        /// GetWFileName.
        /// </summary>
        public override string GetFileName(SqliteDAO.Model.DataBaseModel model)
        {
            return null;
        }


        /// <summary>
        /// Required by DetailBaseRecovery but returns null; page content for this export comes from
        /// CreateWDataContent.
        /// </summary>
        public override List<string> CreateDataContent(SqliteDAO.Model.DataBaseModel model)
        {
            return null;
        }
    }
}
