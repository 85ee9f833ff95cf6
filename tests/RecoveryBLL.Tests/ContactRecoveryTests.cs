/*
 * Tests contact export from models to VCF files, to a single CSV file and to the local Outlook
 * contacts folder. Each test puts ContactModel lists straight onto a ContactDataDAL, so no backup
 * database is read. SourceBackupPath is only the test folder root, and exported files are looked
 * for under the folder's Export/Contact directory. ContactRecovery's counters report how many
 * selected contacts were written and how many failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using TextFieldParser = Microsoft.VisualBasic.FileIO.TextFieldParser;
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class ContactRecoveryTests
    {
        // 2001-01-01 plus these seconds is 1990-05-17 at noon UTC.
        private static readonly double Birthday = (new DateTime(1990, 5, 17, 12, 0, 0, DateTimeKind.Utc) - new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        /// <summary>
        /// Covers a comma in the company, a note, a birthday and details that the exports map
        /// differently; the spouse related name is checked in the CSV and in Outlook's Spouse
        /// field.
        /// </summary>
        private static ContactModel Ann()
        {
            return new ContactModel
            {
                IsSelected = true, ContactName = "Ann Lee", FirstName = "Ann", LastName = "Lee", Company = "Acme, Inc.",
                Note = "met at work", BirthDay = Birthday,
                ContactDetailList = new List<ContactDetailModel>
                {
                    new ContactDetailModel { ContentType = ContactContentType.Phone, Label = "mobile", Value = "555-1" },
                    new ContactDetailModel { ContentType = ContactContentType.Phone, Label = "work", Value = "555-2" },
                    new ContactDetailModel { ContentType = ContactContentType.WebSite, Label = "homepage", Value = "http://ann.example" },
                    new ContactDetailModel { ContentType = ContactContentType.RelatedName, Label = "spouse", Value = "Bob" },
                    new ContactDetailModel { ContentType = ContactContentType.ValueAndLabel, Label = "home", Street = "1 Main St", City = "Springfield" },
                },
            };
        }

        private static ContactRecovery Recovery(TestFolder folder, RecoveryFormat format, ContactDataDAL dal)
        {
            // Only the source path is set, which is all these formats need.
            return new ContactRecovery(dal, format) { SourceBackupPath = folder.Root };
        }

        [Fact]
        public void Vcf_WritesOneCardPerSelectedContact()
        {
            using var folder = new TestFolder();
            // The unselected contact writes and counts nothing. The selected one with a
            // 300-character name writes no file and is the single failure. The deleted list is
            // exported too, and its card with the same name gets " (1)" in its file name.
            var dal = new ContactDataDAL
            {
                ContactItemList = new List<ContactModel> { Ann(), new ContactModel { ContactName = "Skipped" }, new ContactModel { IsSelected = true, ContactName = new string('n', 300) } },
                ContactDelItemList = new List<ContactModel> { Ann() },
            };
            var recovery = Recovery(folder, RecoveryFormat.VCF, dal);

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(new[] { "Ann Lee (1).vcf", "Ann Lee.vcf" }, folder.Exported("Contact").Select(Path.GetFileName).OrderBy(n => n).ToArray());
            string[] card = File.ReadAllLines(Path.Combine(folder.Export, "Contact", "Ann Lee.vcf"));
            // The comma in ORG is escaped with a backslash, BDAY keeps only the date, and the
            // related name has no line in the card.
            Assert.Equal(new[] { "BEGIN:VCARD", "VERSION:3.0", "N:Lee;Ann;;;", "FN:Ann Lee", "ORG:Acme\\, Inc.;", "NOTE:met at work", "BDAY:1990-05-17",
                "TEL;TYPE=mobile:555-1", "TEL;TYPE=work:555-2", "URL;TYPE=homepage:http://ann.example", "ADR;TYPE=home:;;1 Main St;Springfield;;;", "END:VCARD" }, card);
            Assert.Equal((2, 1), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void Csv_WritesHeaderAndEscapedRowWithBirthday()
        {
            using var folder = new TestFolder();
            var ann = Ann();
            // A quote and a newline in the note must survive CSV quoting; TextFieldParser with
            // quoted fields undoes that quoting.
            ann.Note = "met at \"work\"\nin May";
            var dal = new ContactDataDAL { ContactItemList = new List<ContactModel> { ann } };

            Assert.True(Recovery(folder, RecoveryFormat.CSV, dal).StartRecoveryData());

            using var csv = new TextFieldParser(Path.Combine(folder.Export, "Contact", "Contact.csv")) { HasFieldsEnclosedInQuotes = true };
            csv.SetDelimiters(",");
            string[] header = csv.ReadFields(), row = csv.ReadFields();
            // Exactly one data row follows the header.
            Assert.True(csv.EndOfData);
            Assert.Equal(header.Length, row.Length);
            var column = header.Zip(row).ToDictionary(c => c.First, c => c.Second);
            // In the CSV, the company's comma becomes the "&iac;" marker, each phone's label and
            // value are joined by "&iap;" and phones are separated by "&iad;". The birthday is
            // written month-day-year with dashes, and a contact with no email has an empty Email
            // column.
            Assert.Equal(("Ann Lee", "Acme&iac; Inc.", "met at \"work\"\nin May", "05-17-1990", "mobile&iap;555-1&iad;work&iap;555-2", ""),
                (column["Name"], column["Company"], column["Note"], column["Birthday"], column["Phone"], column["Email"]));
            Assert.Contains("http://ann.example", column["Url"]);
            Assert.Contains("Bob", column["Related Name"]);
        }

        [Theory]
        [InlineData(RecoveryFormat.VCF)]
        [InlineData(RecoveryFormat.CSV)]
        public void SyncToOutlook_AddsEachExportedContact(RecoveryFormat format)
        {
            using var folder = new TestFolder();
            // Needs Outlook with a default profile. Every contact in the default Contacts folder
            // is deleted first so that Assert.Single sees only the synced one; this removes the
            // profile's existing contacts.
            MAPIFolder contacts = new Application().GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            foreach (ContactItem item in contacts.Items)
            {
                item.Delete();
            }
            var ann = Ann();
            ann.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Email, Label = "Other", Value = "ann@example.com" });
            var recovery = Recovery(folder, format, new ContactDataDAL { ContactItemList = new List<ContactModel> { ann } });
            // Turns on the extra step that adds each exported contact to Outlook.
            recovery.IsSync2Outlook = true;

            Assert.True(recovery.StartRecoveryData());

            ContactItem synced = Assert.Single(contacts.Items.Cast<ContactItem>());
            // Both formats must give the same item. The company keeps its raw comma and the note
            // becomes Body.
            Assert.Equal(("Ann", "Lee", "Ann Lee", "Acme, Inc.", "met at work"), (synced.FirstName, synced.LastName, synced.FullName, synced.Companies, synced.Body));
            // The 'mobile' phone maps to the mobile number and the 'work' phone to the business
            // number.
            Assert.Equal(("555-1", "555-2"), (synced.MobileTelephoneNumber, synced.BusinessTelephoneNumber));
            Assert.Equal(("http://ann.example", "Bob", "ann@example.com"), (synced.WebPage, synced.Spouse, synced.Email1Address));
        }

        [Fact]
        public void EmptySelection_ReturnsFalseAndWritesNothing()
        {
            using var folder = new TestFolder();
            var dal = new ContactDataDAL { ContactItemList = new List<ContactModel> { new ContactModel { ContactName = "Skipped" } } };

            // With no selected contact, the call returns false and leaves no file anywhere under
            // Export.
            Assert.False(Recovery(folder, RecoveryFormat.VCF, dal).StartRecoveryData());
            Assert.Empty(Directory.GetFiles(folder.Export, "*", SearchOption.AllDirectories));
        }
    }
}
