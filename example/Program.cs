using System;
using System.Collections.Generic;
using System.IO;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

// Exports a small contact list as vCards and as CSV into the folder given on the command line.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <folder>");
    return 1;
}
string folder = Path.GetFullPath(args[0]);
RecoveryCaches.CreateInstence().ExportRootPath = folder;

var dal = new ContactDataDAL
{
    ContactItemList = new List<ContactModel>
    {
        new ContactModel { IsSelected = true, ContactName = "Ann Lee", FirstName = "Ann", LastName = "Lee", Company = "Acme",
            ContactDetailList = new List<ContactDetailModel> { new ContactDetailModel { ContentType = ContactContentType.Phone, Label = "mobile", Value = "555-0101" } } },
        new ContactModel { IsSelected = true, ContactName = "Bo Chen", FirstName = "Bo", LastName = "Chen",
            ContactDetailList = new List<ContactDetailModel> { new ContactDetailModel { ContentType = ContactContentType.Email, Label = "home", Value = "bo@example.com" } } },
    },
};

foreach (RecoveryFormat format in new[] { RecoveryFormat.VCF, RecoveryFormat.CSV })
{
    // The backup the contacts were read from; an export only needs it to be set.
    var recovery = new ContactRecovery(dal, format) { SourceBackupPath = folder };
    bool ok = recovery.StartRecoveryData();
    Console.WriteLine("{0}: {1}, {2} exported, {3} failed", format, ok ? "done" : "failed", recovery.SuccessCount, recovery.FailureCount);
}
foreach (string file in Directory.GetFiles(Path.Combine(folder, "Contact")))
{
    Console.WriteLine(file);
}
return 0;
