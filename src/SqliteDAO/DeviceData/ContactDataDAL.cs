/*
 * Merges contacts into a working copy of a backup's AddressBook.sqlitedb. Recovery copies each
 * ABPerson row not yet present by guid. It then copies the person's ABMultiValue rows and their
 * ABMultiValueEntry parts. Label and entry-key rows are matched by their text, because their
 * ROWIDs differ between the two databases. Deleted contacts are built from their models. TextId
 * looks up or adds the label and key rows as they are needed.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// AddressBook.sqlitedb: a person of ABPerson with its phones, emails and other values in
    /// ABMultiValue, whose labels are rows of ABMultiValueLabel; the parts of an address or an IM
    /// account are rows of ABMultiValueEntry, whose keys are rows of ABMultiValueEntryKey.
    /// </summary>
    public class ContactDataDAL : AbstractData
    {
        /// <summary>
        /// The ABMultiValue property of each kind of value; an address and an IM account have no
        /// value of their own, but parts (see EntryParts).
        /// </summary>
        private static readonly Dictionary<ContactContentType, int> Properties = new Dictionary<ContactContentType, int>
        {
            { ContactContentType.Phone, 3 },
            { ContactContentType.Email, 4 },
            { ContactContentType.ValueAndLabel, 5 },
            { ContactContentType.Date, 12 },
            { ContactContentType.InstantMessage, 13 },
            { ContactContentType.WebSite, 22 },
            { ContactContentType.RelatedName, 23 },
        };

        public List<ContactModel> ContactItemList { get; set; }
        public List<ContactModel> ContactDelItemList { get; set; }

        public ContactDataDAL()
        {
        }

        public ContactDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/AddressBook/AddressBook.sqlitedb")
        {
        }

        public void InsertRecoverData(List<int> rowIdList)
        {
            InsertRecoverRows("ABPerson", "ROWID", "guid", rowIdList, (connection, oldPerson, newPerson) =>
            {
                // value.Key is the source UID and value.Value is the copy's new UID; record_id is
                // already pointed at the new person.
                foreach (KeyValuePair<long, long> value in CopyChildRows(connection, "ABMultiValue", "UID", "record_id", oldPerson, newPerson))
                {
                    // The copied row still holds the source's label ROWID, so that id is used to
                    // read the label's text from the source.
                    object label = Execute(connection, "SELECT l.value FROM src.ABMultiValueLabel l, main.ABMultiValue v WHERE v.UID = @p0 AND l.ROWID = v.label", value.Value);
                    // The label is replaced by the working copy's row for the same text; a value
                    // with no label ends with a NULL label.
                    Execute(connection, "UPDATE main.ABMultiValue SET label = @p0 WHERE UID = @p1", TextId(connection, "ABMultiValueLabel", label as string), value.Value);
                    // The parts of an address or an IM account, with their keys matched by text.
                    Execute(connection, "INSERT INTO main.ABMultiValueEntryKey (value) SELECT DISTINCT k.value FROM src.ABMultiValueEntryKey k, src.ABMultiValueEntry e WHERE e.parent_id = @p0 AND k.ROWID = e.key AND k.value NOT IN (SELECT value FROM main.ABMultiValueEntryKey)", value.Key);
                    // Each part is pointed at the new value and its key is translated from source
                    // ROWID to text to working-copy ROWID. It relies on the insert above, since a
                    // key text missing from main would drop the part from the join.
                    Execute(connection, "INSERT INTO main.ABMultiValueEntry (parent_id, key, value) SELECT @p0, m.ROWID, e.value FROM src.ABMultiValueEntry e, src.ABMultiValueEntryKey k, main.ABMultiValueEntryKey m WHERE e.parent_id = @p1 AND k.ROWID = e.key AND m.value = k.value", value.Value, value.Key);
                }
            });
        }

        public void InsertRecovertDeletedData(List<ContactModel> deletedList)
        {
            // A BirthDay of 0 is taken as no birthday and stored as NULL.
            InsertDeletedRows("ABPerson", deletedList, contact => new Dictionary<string, object>
            {
                { "First", contact.FirstName },
                { "Last", contact.LastName },
                { "Middle", contact.MiddleName },
                { "Nickname", contact.NickName },
                { "Organization", contact.Company },
                { "Department", contact.Department },
                { "JobTitle", contact.JobTitle },
                { "Note", contact.Note },
                { "Birthday", contact.BirthDay != 0 ? (object)contact.BirthDay : null },
                { "guid", Guid.NewGuid().ToString().ToUpper() },
            }, (connection, contact, person) =>
            {
                // A contact without a detail list gets a person row and no values.
                foreach (ContactDetailModel detail in contact.ContactDetailList ?? new List<ContactDetailModel>())
                {
                    // Content types missing from Properties are skipped and get no row.
                    if (Properties.ContainsKey(detail.ContentType))
                    {
                        Dictionary<string, string> parts = EntryParts(detail);
                        // An address or an IM account gets a NULL value and its parts as entries.
                        // A date is stored as seconds since 2001-01-01 UTC in text, so 2001-01-02
                        // 00:00 UTC gives "86400". Every other type stores detail.Value.
                        long value = InsertRow(connection, "ABMultiValue", new Dictionary<string, object>
                        {
                            { "record_id", person },
                            { "property", Properties[detail.ContentType] },
                            { "label", TextId(connection, "ABMultiValueLabel", detail.Label) },
                            { "value", parts != null ? null : detail.ContentType == ContactContentType.Date ? (detail.Date.ToUniversalTime() - new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString() : detail.Value },
                        });
                        foreach (KeyValuePair<string, string> part in parts ?? new Dictionary<string, string>())
                        {
                            // Empty or null parts get no entry row.
                            if (!string.IsNullOrEmpty(part.Value))
                            {
                                InsertRow(connection, "ABMultiValueEntry", new Dictionary<string, object>
                                {
                                    { "parent_id", value }, { "key", TextId(connection, "ABMultiValueEntryKey", part.Key) }, { "value", part.Value },
                                });
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The ABMultiValueEntry parts of an address or an IM account, by their keys' text; null for
        /// the other kinds.
        /// </summary>
        private static Dictionary<string, string> EntryParts(ContactDetailModel detail)
        {
            switch (detail.ContentType)
            {
                case ContactContentType.ValueAndLabel:
                    // The dictionary keys are matched as text against ABMultiValueEntryKey by
                    // TextId, so their spelling must match the rows there.
                    return new Dictionary<string, string>
                    {
                        { "Street", detail.Street },
                        { "City", detail.City },
                        { "ZIP", detail.PotalCode },
                        { "State", detail.State },
                        { "Country", detail.Country },
                        { "CountryCode", detail.CountryCode },
                    };
                case ContactContentType.InstantMessage:
                    // The account name is taken from detail.Value.
                    return new Dictionary<string, string> { { "service", detail.Service }, { "username", detail.Value } };
                default:
                    // A null result means the caller stores the detail's value directly and adds
                    // no entries.
                    return null;
            }
        }

        /// <summary>
        /// The working copy's row of the text in ABMultiValueLabel or ABMultiValueEntryKey, added
        /// when it has none.
        /// </summary>
        private long? TextId(SQLiteConnection connection, string table, string text)
        {
            if (text == null)
            {
                // A null text leaves the column NULL; an empty string is looked up and added like
                // any other text.
                return null;
            }
            object id = Execute(connection, string.Format("SELECT ROWID FROM main.\"{0}\" WHERE value = @p0", table), text);
            // The added row is found by later lookups on the same connection, so within one batch
            // each text is added only once.
            return id != null ? Convert.ToInt64(id) : InsertRow(connection, table, new Dictionary<string, object> { { "value", text } });
        }
    }
}
