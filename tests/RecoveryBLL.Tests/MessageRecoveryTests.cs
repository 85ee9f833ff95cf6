/*
 * Runs the SMS, WhatsApp, Kik and Line recovery classes against in-memory chat models and checks
 * the files they write under the test folder's export directory. Each test creates a disposable
 * TestFolder and uses its File helper to put fake backup files in place. It then calls a Start…
 * method, which must return true when it writes something and false when it has nothing to write.
 * Assertions read the exported pages back to check selection filtering, HTML escaping, attachment
 * copying and renaming, and the success counters. One Kik test also starts a local HttpListener so
 * that URL downloads can be served.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Claunia.PropertyList;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.App;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class MessageRecoveryTests
    {
        /// <summary>
        /// Builds a chat with two selected messages, one text and one attachment, plus one
        /// unselected message. The picture's backup file holds the text "jpeg", so a copied
        /// attachment can be recognised by its content.
        /// </summary>
        private static SMSChatModel Chat(TestFolder folder, string name, bool selected = true)
        {
            // The backup path includes the contact name, so chats built in one folder do not
            // overwrite each other's picture files.
            var picture = new AttachDetailModel { FileName = "pic.jpg", BackUpFilePath = folder.File("backup/" + name, "jpeg") };
            return new SMSChatModel
            {
                IsSelected = selected, ContactName = name, HandleService = "iMessage",
                MsgModelList = new List<MessageModel>
                {
                    new MessageModel { IsSelected = true, MsgDate = 600000000, MsgDateText = "2020-01-05 10:00:00", MsgText = "hello there", IsRead = 1 },
                    new MessageModel { IsSelected = true, MsgDate = 600000100, MsgDateText = "2020-01-05 10:01:40", MsgText = "\uFFFC", IsAttachments = true,
                        AttachmentList = new List<AttachmentModel> { new AttachmentModel { AttachDetailList = new List<AttachDetailModel> { picture } } } },
                    new MessageModel { IsSelected = false, MsgDate = 600000200, MsgDateText = "2020-01-05 10:03:20", MsgText = "not selected" },
                },
            };
        }

        [Fact]
        public void Sms_HtmlCopiesAttachmentsAndTemplateImagesAndCountsMessages()
        {
            using var folder = new TestFolder();
            var noneSelected = Chat(folder, "Cy");
            // This chat is selected but has no selected messages, so the run must not write a page
            // for it.
            noneSelected.MsgModelList.ForEach(m => m.IsSelected = false);
            // Three cases in one run: Ann is fully exported, Bob's chat is unselected, and Cy has
            // no selected messages. Only Ann.html is expected.
            var dal = new SMSDataDAL { SMSItemList = new List<SMSChatModel> { Chat(folder, "Ann"), Chat(folder, "Bob", false), noneSelected } };
            var recovery = new SMSRecovery(dal, RecoveryFormat.HTML);

            Assert.True(recovery.StartRecoveryData());

            // Only Ann.html appears, which shows that both an unselected chat and a selected chat
            // with no selected messages are skipped.
            Assert.Equal(new[] { "Ann.html" }, folder.Exported("Message").Select(Path.GetFileName).ToArray());
            string attachment = Path.Combine(folder.Export, "Message", "MessageAttach", "pic.jpg");
            Assert.Equal("jpeg", File.ReadAllText(attachment));
            string page = File.ReadAllText(Path.Combine(folder.Export, "Message", "Ann.html"));
            // The page must link the copied attachment by its full export path, not by the backup
            // location.
            Assert.Contains(attachment, page);
            Assert.Contains("hello there", page);
            Assert.DoesNotContain("not selected", page);
            // The HTML export also copies the template's PNG images into an img folder, and
            // exactly 18 are expected.
            Assert.Equal(18, Directory.GetFiles(Path.Combine(folder.Export, "Message", "img"), "*.png").Length);
            // Only Ann's two selected messages are counted. Bob and Cy add nothing, and the
            // unselected message is not a failure.
            Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void Sms_HtmlDrawsEveryMessageOnItsSideWithItsOwnAttachments()
        {
            using var folder = new TestFolder();
            // Each picture's backup file holds its own name as content, so every attachment copy
            // can be told apart.
            AttachmentModel Picture(string name) => new AttachmentModel { AttachDetailList = new List<AttachDetailModel>
                { new AttachDetailModel { FileName = name, BackUpFilePath = folder.File("backup/" + name, name) } } };
            // The messages cover the layout cases: an unread received message, an attachment
            // placeholder with no attachment, an unparseable date, a sent message mixing text with
            // one attachment, a sent message with two attachments, and a read received message.
            var chat = new SMSChatModel { IsSelected = true, ContactName = "Ann", HandleService = "SMS", MsgModelList = new List<MessageModel>
            {
                new MessageModel { IsSelected = true, MsgDate = 1, MsgDateText = "2020-01-05 15:00:00", MsgText = "unread hello" },
                new MessageModel { IsSelected = true, MsgDate = 2, MsgDateText = "2020-01-05 15:01:00", MsgText = "\uFFFC" },
                new MessageModel { IsSelected = true, MsgDate = 3, MsgDateText = "not a date", MsgText = "no time" },
                new MessageModel { IsSelected = true, MsgDate = 4, MsgDateText = "2020-01-05 15:02:00", MsgText = "look\uFFFC", IsSent = 1, IsAttachments = true,
                    AttachmentList = new List<AttachmentModel> { Picture("first.jpg") } },
                new MessageModel { IsSelected = true, MsgDate = 5, MsgDateText = "2020-01-05 15:03:00", MsgText = "\uFFFC\uFFFC", IsSent = 1, IsAttachments = true,
                    AttachmentList = new List<AttachmentModel> { Picture("one.jpg"), Picture("two.jpg") } },
                new MessageModel { IsSelected = true, MsgDate = 6, MsgDateText = "2020-01-05 15:04:00", MsgText = "last words", IsRead = 1 },
            } };

            // The run must get through the message whose date text does not parse without
            // returning false.
            Assert.True(new SMSRecovery(new SMSDataDAL { SMSItemList = new List<SMSChatModel> { chat } }, RecoveryFormat.HTML).StartRecoveryData());

            string page = File.ReadAllText(Path.Combine(folder.Export, "Message", "Ann.html"));
            // A received message that is neither sent nor read is drawn in a cell with class
            // bg_color2 and maxwidth 330.
            Assert.Contains("class=\"bg_color2\" maxwidth=\"330\">unread hello</td>", page);
            // The last message must still be rendered, which shows that none of the earlier odd
            // cases stopped the page early.
            Assert.Contains("last words", page);
            // Counts occurrences by splitting: a name that appears twice splits the page into
            // three pieces, giving 3 − 1 = 2. All three names must appear exactly twice, so
            // one.jpg and two.jpg each keep their own references even though they share a message.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { "first.jpg", "one.jpg", "two.jpg" }.Select(name => page.Split("MessageAttach/" + name).Length - 1));
        }

        [Fact]
        public void Sms_TextWritesTheSelectedMessages()
        {
            using var folder = new TestFolder();
            // The text format uses the same chat builder, so the same selection rules apply.
            var recovery = new SMSRecovery(new SMSDataDAL { SMSItemList = new List<SMSChatModel> { Chat(folder, "Ann") } }, RecoveryFormat.TEXT);

            Assert.True(recovery.StartRecoveryData());

            string text = File.ReadAllText(Path.Combine(folder.Export, "Message", "Ann.txt"));
            Assert.Contains("hello there", text);
            Assert.DoesNotContain("not selected", text);
            // None of the chat's messages set IsSent, so the word "Sent" must not appear anywhere
            // in the text output.
            Assert.DoesNotContain("Sent", text);
        }

        private static List<ChatSessionModel> WhatsAppChats()
        {
            return new List<ChatSessionModel>
            {
                new ChatSessionModel { ChatName = "Family", ContactNames = "Mum", MsgModelList = new List<WAMessageModel>
                {
                    new WAMessageModel { MsgDate = 600000000, MsgSentDate = 600000000, MsgText = "dinner at 8", PushName = "Mum" },
                    new WAMessageModel { MsgDate = 600000100, MsgSentDate = 600000100, MsgText = "ok", IsFromMe = 1 },
                } },
            };
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, "Family.html")]
        [InlineData(RecoveryFormat.TEXT, "Family.txt")]
        public void WhatsApp_WritesOneFilePerChat(RecoveryFormat format, string fileName)
        {
            using var folder = new TestFolder();
            // The DAL argument is null, so the chats passed to StartRecoveryWData are the only
            // input.
            var recovery = new WhatsAppRecovery(null, format);

            Assert.True(recovery.StartRecoveryWData(WhatsAppChats()));

            string text = File.ReadAllText(Path.Combine(folder.Export, "WhatsApp", fileName));
            Assert.Contains("dinner at 8", text);
            // The expected time comes from the same 2001-based timestamp helper, so the test does
            // not hard-code a time-zone-dependent clock value.
            Assert.Contains(CommonTool.GetDateTimeFromTimeStamp2001(600000100).ToString("HH:mm:ss"), text);
            // Both messages of the single chat are counted.
            Assert.Equal(2, recovery.SuccessCount);
        }

        [Fact]
        public void WhatsApp_HtmlKeepsVcardsAndAttachmentCopiesInItsAttachmentFolder()
        {
            using var folder = new TestFolder();
            // Two images with the same file name but different device folders. Each backup copy
            // holds its folder name as content, so the colliding copies can be told apart.
            WAMessageModel Photo(string folderName) => new WAMessageModel { MsgDate = 600000200, MessageType = MessageTypeEnum.Image, MsgAttachment = new WAmessageAttachModel
                { RealPath = "/var/mobile/" + folderName + "/photo.jpg", RealAttachLocalPath = folder.File("wa/" + folderName + "/photo.jpg", folderName) } };
            var chat = new ChatSessionModel { ChatName = "Family", MsgModelList = new List<WAMessageModel>
            {
                new WAMessageModel { MsgDate = 600000100, MessageType = MessageTypeEnum.Contact, MsgAttachment = new WAmessageAttachModel { AttachVcardName = "../Ann", AttachVcardString = "BEGIN:VCARD" } },
                Photo("one"),
                Photo("two"),
            } };

            Assert.True(new WhatsAppRecovery(null, RecoveryFormat.HTML).StartRecoveryWData(new List<ChatSessionModel> { chat }));

            string attachments = Path.Combine(folder.Export, "WhatsApp", "Attachment");
            // The "../Ann" name is saved as ".._Ann.vcf" inside the Attachment folder. The next
            // assertion checks that no file escaped into the WhatsApp folder.
            Assert.Equal("BEGIN:VCARD", File.ReadAllText(Path.Combine(attachments, ".._Ann.vcf")));
            Assert.False(File.Exists(Path.Combine(folder.Export, "WhatsApp", "Ann.vcf")));
            Assert.Equal("one", File.ReadAllText(Path.Combine(attachments, "photo.jpg")));
            // The second file with a name that is already taken gets a " (1)" suffix instead of
            // overwriting the first copy.
            Assert.Equal("two", File.ReadAllText(Path.Combine(attachments, "photo (1).jpg")));
            string page = File.ReadAllText(Path.Combine(folder.Export, "WhatsApp", "Family.html"));
            // The page points at the renamed local copy, and the device path of the second photo
            // must not appear at all.
            Assert.Contains(Path.Combine(attachments, "photo (1).jpg"), page);
            Assert.DoesNotContain("/var/mobile/two/photo.jpg", page);
        }

        [Fact]
        public void WhatsApp_AttachmentsAreCopiedIntoTheChatFolder()
        {
            using var folder = new TestFolder();
            var recovery = new WhatsAppRecovery(null, RecoveryFormat.HTML);
            // The second attachment's local path is never created, so its source file is missing.
            var attachments = new List<WAmessageAttachModel>
            {
                new WAmessageAttachModel { AttachTitle = "voice.opus", RealAttachLocalPath = folder.File("wa/1.opus", "opus") },
                new WAmessageAttachModel { AttachTitle = "gone.jpg", RealAttachLocalPath = Path.Combine(folder.Root, "gone.jpg") },
            };

            // The call still returns true. The missing file is skipped while the existing one is
            // copied under its AttachTitle into WhatsAppAttach.
            Assert.True(recovery.StartRecoveryAttachment(attachments, true));

            Assert.Equal("opus", File.ReadAllText(Path.Combine(folder.Export, "WhatsApp", "WhatsAppAttach", "voice.opus")));
            // Only the copied attachment is counted as a success.
            Assert.Equal(1, recovery.SuccessCount);
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, "Kim.html")]
        [InlineData(RecoveryFormat.TEXT, "Kim.txt")]
        public void Kik_WritesOneFilePerChat(RecoveryFormat format, string fileName)
        {
            using var folder = new TestFolder();
            // The chat has one text message and one message of content type 4 carrying a video
            // attachment (type 7).
            var chats = new List<KikChatModel>
            {
                new KikChatModel { ZNAME = "Kim", ZLastMessage = 600000000, MsgModelList = new List<KikMessageModel>
                {
                    new KikMessageModel { ZID = "1", ZTimeStamp = 600000000, ZSender = 1, MsgText = "see you" },
                    new KikMessageModel { ZID = "2", ZContentType = 4, MsgAttachment = new KikAttachModel { AttachType = 7, AttachTitle = "clip.mp4", AttachLocalPath = folder.File("kik/clip", "video") } },
                } },
            };
            var recovery = new KikRecovery(null, format);

            Assert.True(recovery.StartRecoveryLineData(chats));

            string text = File.ReadAllText(Path.Combine(folder.Export, "Kik", fileName));
            Assert.Contains("see you", text);
            // Only the HTML export draws the video as an img tag pointing at the default video
            // placeholder in the Kik img folder. The text export must not contain that tag.
            Assert.Equal(format == RecoveryFormat.HTML, text.Contains("<img src=\"" + Path.Combine(folder.Export, "Kik", "img", "default_image_videos.png") + "\""));
            // Both the text message and the video message count as successes.
            Assert.Equal(2, recovery.SuccessCount);
        }

        [Fact]
        public void Kik_HtmlEscapesTextAndKeepsEveryMessage()
        {
            using var folder = new TestFolder();
            // The chat name and the message text contain HTML special characters. One
            // content-type-4 message has no attachment model at all.
            var chat = new KikChatModel { ZNAME = "Kim & Co", MsgModelList = new List<KikMessageModel>
            {
                new KikMessageModel { MsgText = "<b>see</b>" },
                new KikMessageModel { ZContentType = 4 },
                new KikMessageModel { ZContentType = 4, MsgAttachment = new KikAttachModel
                    { AttachType = 6, AttachTitle = "Tom & Jerry", AttachLocalPath = folder.File("kik/photo", "a plain jpeg file body") } },
                new KikMessageModel { MsgText = "after" },
            } };

            Assert.True(new KikRecovery(null, RecoveryFormat.HTML).StartRecoveryLineData(new List<KikChatModel> { chat }));

            // The page is found with a wildcard, so the test does not depend on how "Kim & Co" is
            // turned into a file name.
            string page = File.ReadAllText(folder.Exported("Kik", "*.html").Single());
            Assert.Contains("<h1>Kim &amp; Co</h1>", page);
            Assert.Contains("&lt;b&gt;see&lt;/b&gt;", page);
            // No raw <b> tag may survive anywhere on the page.
            Assert.DoesNotContain("<b>", page);
            // The message after the attachment-less type-4 message must still be written.
            Assert.Contains("after", page);
            string attachments = Path.Combine(folder.Export, "Kik", "Attachment");
            // A type-6 attachment is saved with ".jpg" added to its title, and the file name keeps
            // the raw ampersand.
            Assert.Equal("a plain jpeg file body", File.ReadAllText(Path.Combine(attachments, "Tom & Jerry.jpg")));
            // Inside the page, the path to that file has its ampersand escaped as &amp;.
            Assert.Contains(Path.Combine(attachments, "Tom &amp; Jerry.jpg"), page);
        }

        /// <summary>
        /// Builds a binary plist whose "image" array holds one dictionary with a name and a data
        /// value. When a uri is given, a "uri" array with one dictionary holding the link as a
        /// string is added as well.
        /// </summary>
        private static byte[] KikPlist(string name, byte[] value, string uri = null)
        {
            var entry = new NSDictionary();
            entry.Add("name", new NSString(name));
            entry.Add("value", new NSData(value));
            var root = new NSDictionary();
            root.Add("image", new NSArray(entry));
            // Without a uri, the plist carries no "uri" key at all.
            if (uri != null)
            {
                var link = new NSDictionary();
                link.Add("value", new NSString(uri));
                root.Add("uri", new NSArray(link));
            }
            return BinaryPropertyListWriter.WriteToArray(root);
        }

        [Fact]
        public void Kik_AttachmentsArePlainFilesOrTheBytesInsideTheirPlists()
        {
            using var folder = new TestFolder();
            // Four attachment cases: a plain file, a plist holding a "data" entry, a plist holding
            // a "preview" entry for a video, and a path that does not exist.
            string photo = folder.File("kik/photo", "a plain jpeg file body");
            string photoPlist = Path.Combine(folder.Root, "kik/photoplist");
            File.WriteAllBytes(photoPlist, KikPlist("data", new byte[] { 1, 2, 3 }));
            string videoPlist = Path.Combine(folder.Root, "kik/videoplist");
            File.WriteAllBytes(videoPlist, KikPlist("preview", new byte[] { 4, 5 }));
            var recovery = new KikRecovery(null, RecoveryFormat.HTML);

            Assert.True(recovery.StartRecoveryAttachment(new List<KikAttachModel>
            {
                new KikAttachModel { AttachType = 6, AttachTitle = "plain", AttachLocalPath = photo },
                new KikAttachModel { AttachType = 6, AttachTitle = "packed", AttachLocalPath = photoPlist },
                new KikAttachModel { AttachType = 7, AttachTitle = "clip.mp4", AttachLocalPath = videoPlist },
                new KikAttachModel { AttachType = 6, AttachTitle = "gone", AttachLocalPath = Path.Combine(folder.Root, "gone") },
            }, true));

            string attach = Path.Combine(folder.Export, "Kik", "KikAttach");
            // The plain file is copied unchanged, and a type-6 title gets ".jpg" added.
            Assert.Equal("a plain jpeg file body", File.ReadAllText(Path.Combine(attach, "plain.jpg")));
            // For the packed photo, the bytes stored inside the plist are written out instead of
            // the plist file itself.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(attach, "packed.jpg")));
            // The video plist has no uri, so its preview bytes are written under the title as
            // given.
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(attach, "clip.mp4")));
            // Three successes out of four: the missing file is skipped, and the call as a whole
            // still returns true.
            Assert.Equal(3, recovery.SuccessCount);
        }

        [Fact]
        public async Task Kik_DownloadsAUrlIntoANewFileAndAVideoFromItsPlist()
        {
            using var folder = new TestFolder();
            using var listener = new HttpListener();
            int port = 0;
            // Probes ports upward from 18000 until the listener starts, so a port already in use
            // does not fail the test.
            for (int candidate = 18000; port == 0; candidate++)
            {
                try
                {
                    listener.Prefixes.Add("http://127.0.0.1:" + candidate + "/");
                    listener.Start();
                    port = candidate;
                }
                catch (HttpListenerException)
                {
                    // The prefix that failed is removed before the next port is tried, so only one
                    // prefix stays registered.
                    listener.Prefixes.Clear();
                }
            }
            Task serve = Task.Run(async () =>
            {
                // Serves exactly two requests: the direct photo download and the video link found
                // in the plist.
                for (int request = 0; request < 2; request++)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    // The body is 70,000 bytes long, and the byte cast wraps every value past 255
                    // back to 0, so the body is larger than 65,536 bytes and its values repeat.
                    byte[] body = Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray();
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
            string target = Path.Combine(folder.Root, "download.jpg");
            string videoPlist = Path.Combine(folder.Root, "videoplist");
            // This plist carries both preview bytes and a uri. The expected output below is the
            // downloaded body, not the preview bytes.
            File.WriteAllBytes(videoPlist, KikPlist("preview", new byte[] { 4, 5 }, "http://127.0.0.1:" + port + "/video"));

            // Downloads straight from a URL into the given target path.
            Assert.True(new KikRecovery(null, RecoveryFormat.HTML).DonwloadPhotoToLoaction(target, "http://127.0.0.1:" + port + "/photo"));
            Assert.True(new KikRecovery(null, RecoveryFormat.HTML).StartRecoveryAttachment(new List<KikAttachModel>
            {
                new KikAttachModel { AttachType = 7, AttachTitle = "clip.mp4", AttachLocalPath = videoPlist },
            }, true));

            Assert.Equal(Enumerable.Range(0, 70000).Select(i => (byte)i), File.ReadAllBytes(target));
            // The video is written with the bytes downloaded from its plist uri, so it must match
            // the photo download byte for byte.
            Assert.Equal(File.ReadAllBytes(target), File.ReadAllBytes(Path.Combine(folder.Export, "Kik", "KikAttach", "clip.mp4")));
            // Awaiting the server task confirms both requests were served and surfaces any
            // exception thrown inside it.
            await serve;
        }

        [Fact]
        public void Line_WritesOneTextFilePerChat()
        {
            using var folder = new TestFolder();
            var chats = new List<LineChatModel>
            {
                new LineChatModel { ZNAME = "Lee", MsgModelList = new List<LineMessageModel> { new LineMessageModel { ZTimeStamp = 1577836800000, ZSender = 1, MsgText = "happy new year" } } },
                new LineChatModel { ZNAME = "Max", MsgModelList = new List<LineMessageModel>() },
            };
            var recovery = new LineRecovery(null);

            Assert.True(recovery.StartRecoveryLineData(chats));

            // The file names are sorted before comparing, so the test does not depend on the order
            // the files are written in.
            Assert.Equal(new[] { "Lee.txt", "Max.txt" }, folder.Exported("Line").Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.Contains("happy new year", File.ReadAllText(Path.Combine(folder.Export, "Line", "Lee.txt")));
        }

        [Fact]
        public void EmptyLists_ReturnFalseAndWriteNothing()
        {
            using var folder = new TestFolder();
            // The only chat is unselected, so the SMS run has nothing to export.
            var sms = new SMSDataDAL { SMSItemList = new List<SMSChatModel> { Chat(folder, "Ann", false) } };

            Assert.False(new SMSRecovery(sms, RecoveryFormat.HTML).StartRecoveryData());
            Assert.False(new WhatsAppRecovery(null, RecoveryFormat.HTML).StartRecoveryWData(new List<ChatSessionModel>()));
            Assert.False(new WhatsAppRecovery(null, RecoveryFormat.HTML).StartRecoveryAttachment(new List<WAmessageAttachModel>(), true));
            Assert.False(new KikRecovery(null, RecoveryFormat.TEXT).StartRecoveryLineData(new List<KikChatModel>()));
            // A null attachment list is treated like an empty one and returns false.
            Assert.False(new KikRecovery(null, RecoveryFormat.TEXT).StartRecoveryAttachment(null, true));
            Assert.False(new LineRecovery(null).StartRecoveryLineData(new List<LineChatModel>()));
            // None of the calls that returned false left any file in the export tree.
            Assert.Empty(Directory.GetFiles(folder.Export, "*", SearchOption.AllDirectories));
        }
    }
}
