// Stand-in for Microsoft Outlook's object model (Microsoft.Office.Interop.Outlook), which needs
// Windows and a running Outlook. Only the members that OutlookSync calls are here. Outlook is
// one running program, so every Application sees the same contacts folder, kept in memory.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10,
    }

    public enum OlItemType
    {
        olContactItem = 2,
    }

    public interface NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders folderType);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface _Items : IEnumerable
    {
        int Count { get; }

        object Add(object Type);
    }

    public interface Items : _Items
    {
    }

    public interface ContactItem
    {
        string FirstName { get; set; }
        string LastName { get; set; }
        string FullName { get; set; }
        string MiddleName { get; set; }
        string NickName { get; set; }
        string Companies { get; set; }
        string Body { get; set; }
        string CompanyMainTelephoneNumber { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string HomeTelephoneNumber { get; set; }
        string MobileTelephoneNumber { get; set; }
        string CarTelephoneNumber { get; set; }
        string HomeFaxNumber { get; set; }
        string BusinessFaxNumber { get; set; }
        string RadioTelephoneNumber { get; set; }
        string AssistantTelephoneNumber { get; set; }
        string Email1DisplayName { get; set; }
        string Email1Address { get; set; }
        string WebPage { get; set; }
        string Spouse { get; set; }
        string AssistantName { get; set; }
        string ManagerName { get; set; }

        void Save();

        void Delete();
    }

    public class Application : NameSpace
    {
        /// <summary>
        /// The contacts folder of the one running Outlook.
        /// </summary>
        public static readonly ContactsFolder Contacts = new ContactsFolder();

        /// <summary>
        /// Ignores the type argument and returns the Application itself, while Outlook supports
        /// only "MAPI" here.
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return this;
        }

        /// <summary>
        /// Returns the contacts folder whatever type is asked for, while Outlook returns the
        /// requested default folder.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            return Contacts;
        }
    }

    public class ContactsFolder : MAPIFolder, Items
    {
        internal readonly List<ContactItem> saved = new List<ContactItem>();

        public Items Items
        {
            get { return this; }
        }

        public int Count
        {
            get { lock (saved) { return saved.Count; } }
        }

        /// <summary>
        /// A new contact item of this folder; it is in the folder once it is saved.
        /// </summary>
        public object Add(object Type)
        {
            return (OlItemType)Type == OlItemType.olContactItem ? new Contact(this) : null;
        }

        /// <summary>
        /// Enumerates a copy, so items can be deleted while it runs.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            lock (saved) { return new List<ContactItem>(saved).GetEnumerator(); }
        }
    }

    public class Contact : ContactItem
    {
        private readonly ContactsFolder _folder;

        internal Contact(ContactsFolder folder)
        {
            _folder = folder;
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The name parts are independent here. In Outlook, setting FullName fills FirstName,
        /// LastName and the others, and changing those updates FullName.
        /// </summary>
        public string FullName { get; set; }
        public string MiddleName { get; set; }
        public string NickName { get; set; }
        public string Companies { get; set; }
        public string Body { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email1Address { get; set; }
        public string WebPage { get; set; }
        public string Spouse { get; set; }
        public string AssistantName { get; set; }
        public string ManagerName { get; set; }

        public void Save()
        {
            lock (_folder.saved)
            {
                if (!_folder.saved.Contains(this))
                {
                    _folder.saved.Add(this);
                }
            }
        }

        public void Delete()
        {
            lock (_folder.saved) { _folder.saved.Remove(this); }
        }
    }
}
