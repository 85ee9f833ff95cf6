/*
 * Exercises the export side of four recovery classes. Each test fills a DAL's in-memory lists,
 * builds the recovery with a format, calls StartRecoveryData and reads the single file written
 * under folder.Export. The assertions fix which items reach the file, and how one row looks in
 * each format. Only selected items count, calendar events are kept apart from reminders, and added
 * and deleted lists are written together. SuccessCount is checked too, and the empty case must
 * return false and write nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.Bookmark;
using RecoveryBLL.RecoveryData.CallHistory;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class ExportRecoveryTests
    {
        /// <summary>
        /// Builds a calendar item with a fixed start time and a location that contains a comma,
        /// which the CSV cases use to check how such a field is written; selected defaults to true,
        /// so only callers that pass false get unselected items.
        /// </summary>
        private static CalendarModel Item(string summary, bool reminder, bool selected = true)
        {
            return new CalendarModel { Summary = summary, IsReminder = reminder, IsSelected = selected, Location = "Room, 1", StartTimeText = "2020-02-03 09:00" };
        }

        [Theory]
        [InlineData(RecoveryFormat.TEXT, "Calendar.txt", "Standup\tNull\tRoom, 1")]
        [InlineData(RecoveryFormat.CSV, "Calendar.csv", "Standup,,Room&iac; 1")]
        public void Calendar_WritesTheSelectedEventsInOneFile(RecoveryFormat format, string fileName, string row)
        {
            using var folder = new TestFolder();
            // There are three added items and one deleted item. The calendar export should take
            // the selected non-reminder items from both lists, so Standup and Old party give
            // SuccessCount 2. Unselected and the reminder Pay rent are left out.
            var dal = new CalendarDataDAL
            {
                AddCalendarItemList = new List<CalendarModel> { Item("Standup", false), Item("Unselected", false, false), Item("Pay rent", true) },
                CalendarDelItemList = new List<CalendarModel> { Item("Old party", false) },
            };
            var recovery = new CalendarRecovery(dal, format) { SourceBackupPath = folder.Root };

            Assert.True(recovery.StartRecoveryData());

            // The file sits in a Calendar subfolder under the name given by the format's case.
            string text = File.ReadAllText(Path.Combine(folder.Export, "Calendar", fileName));
            // The unset field between summary and location is expected as Null in TEXT and as
            // empty in CSV, and the CSV row must not carry the comma of the location raw.
            Assert.Contains(row, text);
            Assert.Contains("Old party", text);
            Assert.DoesNotContain("Unselected", text);
            Assert.DoesNotContain("Pay rent", text);
            Assert.Equal(2, recovery.SuccessCount);
        }

        [Theory]
        [InlineData(RecoveryFormat.TEXT, "Reminder.txt")]
        [InlineData(RecoveryFormat.CSV, "Reminder.csv")]
        public void Reminder_WritesOnlyTheSelectedReminders(RecoveryFormat format, string fileName)
        {
            using var folder = new TestFolder();
            // Reminders mirror the calendar rule. From ReminderItemList only items with IsReminder
            // set are written, and from the deleted list only selected ones. So Pay rent and Call
            // mum appear, while Standup and Skip me do not.
            var dal = new ReminderDataDAL
            {
                ReminderItemList = new List<CalendarModel> { Item("Pay rent", true), Item("Standup", false) },
                ReminderDelItemList = new List<CalendarModel> { Item("Call mum", true), Item("Skip me", true, false) },
            };
            var recovery = new ReminderRecovery(dal, format) { SourceBackupPath = folder.Root };

            Assert.True(recovery.StartRecoveryData());

            // Assert.Single both requires exactly one file under the Reminder export folder and
            // returns its path.
            string text = File.ReadAllText(Assert.Single(folder.Exported("Reminder")));
            Assert.EndsWith(fileName, Assert.Single(folder.Exported("Reminder")));
            Assert.Contains("Pay rent", text);
            Assert.Contains("Call mum", text);
            Assert.DoesNotContain("Standup", text);
            Assert.DoesNotContain("Skip me", text);
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, "CallHistory.html", "<td width=\"175\">555-1</td>")]
        [InlineData(RecoveryFormat.TEXT, "CallHistory.txt", "555-1\tIncoming\t2020-03-04 10:00\t00:01:05")]
        public void CallHistory_WritesTheSelectedCallsInOneFile(RecoveryFormat format, string fileName, string row)
        {
            using var folder = new TestFolder();
            // One selected call, one unselected and one selected deleted call; the deleted one has
            // no date or duration yet still counts toward SuccessCount 2.
            var dal = new CallHistoryDataDAL
            {
                AddCallHistoryItems = new List<CallHistoryModel>
                {
                    new CallHistoryModel { IsSelected = true, Name = "Ann", Address = "555-1", CallingType = "Incoming", DateText = "2020-03-04 10:00", DurationText = "00:01:05" },
                    new CallHistoryModel { IsSelected = false, Address = "555-9" },
                },
                CallHistoryDelItemList = new List<CallHistoryModel> { new CallHistoryModel { IsSelected = true, Address = "555-2", CallingType = "Missed" } },
            };
            var recovery = new CallHistoryRecovery(dal, format);

            Assert.True(recovery.StartRecoveryData());

            string text = File.ReadAllText(Path.Combine(folder.Export, "CallHistory", fileName));
            // The HTML case looks for the number in a fixed-width cell, and the TEXT case looks
            // for number, type, date and duration separated by tabs.
            Assert.Contains(row, text);
            Assert.Contains("555-2", text);
            Assert.DoesNotContain("555-9", text);
            Assert.Equal(2, recovery.SuccessCount);
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, true, "Bookmark/Bookmark.html", "href=\"https://news.example/\"")]
        [InlineData(RecoveryFormat.CSV, true, "Bookmark/Bookmark.csv", "News&iac; daily,https://news.example/")]
        [InlineData(RecoveryFormat.HTML, false, "SafariHistory/SafariHistory.html", "href=\"https://shop.example/cart\"")]
        [InlineData(RecoveryFormat.CSV, false, "SafariHistory/SafariHistory.csv", "Shop,https://shop.example/cart")]
        public void Bookmark_WritesTheSelectedBookmarksOrHistoryInOneFile(RecoveryFormat format, bool isBookmark, string file, string expected)
        {
            using var folder = new TestFolder();
            // Each list holds one selected item and one titled Hidden, so either choice of list
            // must write exactly one item.
            var dal = new BookmarkDataDAL
            {
                AddBookmarkItemList = new List<BookmarkModel>
                {
                    new BookmarkModel { IsSelected = true, Title = "News, daily", Url = "https://news.example/" },
                    new BookmarkModel { IsSelected = false, Title = "Hidden", Url = "https://hidden.example/" },
                },
                SafariHistoryList = new List<SafariHistoryModel>
                {
                    new SafariHistoryModel { IsSelected = true, Title = "Shop", RedirectDistinationUrl = "https://shop.example/cart" },
                    new SafariHistoryModel { IsSelected = false, Title = "Hidden", RedirectDistinationUrl = "https://hidden.example/" },
                },
            };
            // isBookmark picks the list. True writes AddBookmarkItemList to Bookmark/, and false
            // writes SafariHistoryList to SafariHistory/ with the URL taken from
            // RedirectDistinationUrl.
            var recovery = new BookmarkRecovery(dal, format, isBookmark);

            Assert.True(recovery.StartRecoveryData());

            string text = File.ReadAllText(Path.Combine(folder.Export, file));
            Assert.Contains(expected, text);
            Assert.DoesNotContain("Hidden", text);
            Assert.Equal(1, recovery.SuccessCount);
        }

        [Fact]
        public void EmptySelections_ReturnFalseAndWriteNothing()
        {
            using var folder = new TestFolder();
            // Every item here is unselected, including a reminder, so neither the calendar nor the
            // reminder export has anything to write.
            var unselected = new List<CalendarModel> { Item("x", false, false), Item("y", true, false) };

            Assert.False(new CalendarRecovery(new CalendarDataDAL { AddCalendarItemList = unselected }, RecoveryFormat.TEXT) { SourceBackupPath = folder.Root }.StartRecoveryData());
            Assert.False(new ReminderRecovery(new ReminderDataDAL { ReminderItemList = unselected }, RecoveryFormat.CSV) { SourceBackupPath = folder.Root }.StartRecoveryData());
            // The call model is given no selection, and an empty BookmarkDataDAL gives the history
            // export no items at all.
            Assert.False(new CallHistoryRecovery(new CallHistoryDataDAL { AddCallHistoryItems = new List<CallHistoryModel> { new CallHistoryModel() } }, RecoveryFormat.HTML).StartRecoveryData());
            Assert.False(new BookmarkRecovery(new BookmarkDataDAL(), RecoveryFormat.CSV, false).StartRecoveryData());
            // Besides returning false, none of the four runs may leave a file anywhere under the
            // export folder.
            Assert.Empty(Directory.GetFiles(folder.Export, "*", SearchOption.AllDirectories));
        }
    }
}
