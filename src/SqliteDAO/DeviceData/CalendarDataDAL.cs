/*
 * Merges calendar items into a working copy of a backup's Calendar.sqlitedb. Recovery copies
 * CalendarItem rows from the source database, skipping those whose unique_identifier is already
 * present, and then copies each item's Location. Deleted items are written as new CalendarItem
 * rows with a Location row built from the model's text. Either way the item and its location must
 * point at each other's keys in the working copy.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Calendar.sqlitedb, whose CalendarItem rows are events and, with entity_type 3, reminders;
    /// an item's location is the Location row that its location_id points at, and whose item_owner_id
    /// points back at the item.
    /// </summary>
    public class CalendarDataDAL : AbstractData
    {
        public List<CalendarModel> AddCalendarItemList { get; set; }
        public List<CalendarModel> CalendarDelItemList { get; set; }

        public CalendarDataDAL()
        {
        }

        public CalendarDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Calendar/Calendar.sqlitedb")
        {
        }

        public void InsertRecoverData(List<int> rowIdList)
        {
            InsertRecoverRows("CalendarItem", "ROWID", "unique_identifier", rowIdList, (connection, oldItem, newItem) =>
            {
                // The join gives null when the source item has no location_id, or when that
                // location row is missing.
                object location = Execute(connection, "SELECT l.ROWID FROM src.Location l, src.CalendarItem c WHERE c.ROWID = @p0 AND l.ROWID = c.location_id", oldItem);
                if (location != null)
                {
                    // The copied Location still holds the source item's ROWID as its owner, and
                    // the copied item still holds the source location's ROWID.
                    long newLocation = CopyRow(connection, "Location", "ROWID", Convert.ToInt64(location));
                    Execute(connection, "UPDATE main.Location SET item_owner_id = @p0 WHERE ROWID = @p1", newItem, newLocation);
                    // Both links are rewritten to the new keys; without this they would point at
                    // unrelated rows of the working copy.
                    Execute(connection, "UPDATE main.CalendarItem SET location_id = @p0 WHERE ROWID = @p1", newLocation, newItem);
                }
            });
        }

        public void InsertRecovertDeletedData(List<CalendarModel> deletedList)
        {
            // entity_type is 3 for a reminder and 2 for any other item.
            InsertDeletedRows("CalendarItem", deletedList, item => new Dictionary<string, object>
            {
                { "summary", item.Summary },
                { "description", item.Description },
                { "url", item.Url },
                { "all_day", item.AllDay ? 1 : 0 },
                { "start_date", item.StartDate },
                { "end_date", item.EndDate },
                { "entity_type", item.IsReminder ? 3 : 2 },
                { "unique_identifier", Guid.NewGuid().ToString().ToUpper() },
            }, (connection, item, row) =>
            {
                if (!string.IsNullOrEmpty(item.Location))
                {
                    // The Location can only be inserted after its item, because it needs the
                    // item's new ROWID as its owner; the item is then pointed back at the
                    // location.
                    long location = InsertRow(connection, "Location", new Dictionary<string, object> { { "title", item.Location }, { "item_owner_id", row } });
                    Execute(connection, "UPDATE CalendarItem SET location_id = @p0 WHERE ROWID = @p1", location, row);
                }
            });
        }
    }
}
