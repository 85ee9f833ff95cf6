/*
 * Picks one of three paths for bookmarks or Safari history, based on the format and the bookmark
 * flag. CTDevice merges the selected entries into the current backup, and DDTDevice inserts only
 * the deleted ones; both use BookmarkDeviceRecovery and then read the success totals back from the
 * DAL. Any other format gathers the selected items, creates the export folder and passes them to
 * SaveItemsToOneFile with a per-item content builder and a step that wraps the collected lines.
 * When the flag is false, the device formats fall through to the export path.
 */
using System.Collections.Generic;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData.Bookmark
{
    /// <summary>
    /// Recovers selected bookmarks into device backup databases (CTDevice, DDTDevice), or exports
    /// selected bookmarks, or Safari history when isBookmark is false, as one HTML or CSV file.
    /// </summary>
    public class BookmarkRecovery : RecoveryBase
    {
        /// <summary>
        /// The format chosen at construction drives which branch StartRecoveryData takes.
        /// </summary>
        private RecoveryFormat _recoveryFormat;
        /// <summary>
        /// True exports or merges bookmarks; false exports Safari history and turns the device
        /// formats into exports.
        /// </summary>
        private bool _isBookmark;

        public BookmarkRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat, bool isBookmark = true)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
            this._isBookmark = isBookmark;
        }

        /// <summary>
        /// The selected bookmarks of both lists, or the selected Safari history items.
        /// </summary>
        private List<DataBaseModel> GetRecoverData()
        {
            // Returns null rather than an empty list, so the caller can log it; the caller treats
            // null and empty the same.
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }

            List<DataBaseModel> list = new List<DataBaseModel>();
            BookmarkDataDAL dal = (BookmarkDataDAL)RecoverDataDal;
            // History items come only from SafariHistoryList and skip both bookmark lists.
            if (!_isBookmark)
            {
                if (dal.SafariHistoryList != null)
                {
                    list.AddRange(dal.SafariHistoryList.FindAll(n => n.IsSelected));
                }
                return list;
            }
            // Selected items from the added list come before those from the deleted list, which
            // sets the row order in the exported file.
            if (dal.AddBookmarkItemList != null)
            {
                list.AddRange(dal.AddBookmarkItemList.FindAll(n => n.IsSelected));
            }
            if (dal.BookmarkDelItemList != null)
            {
                list.AddRange(dal.BookmarkDelItemList.FindAll(n => n.IsSelected));
            }
            return list;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery Bookmark--------");
            CurrCount = 0;
            bool result = false;

            if (_recoveryFormat == RecoveryFormat.CTDevice && _isBookmark)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;

                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (BookmarkDataDAL)RecoverDataDal;
                BookmarkDeviceRecovery deviceRec = new BookmarkDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.MergeInsertDataToDataBase();
                // The total is read back from the DAL after the merge and adds merged, deleted and
                // repeated rows together.
                SuccessCount = dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert bookmark data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice && _isBookmark)
            {
                // Unlike CTDevice, this branch does not require SourceBackupPath, because only
                // deleted entries are inserted.
                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;

                var dal = (BookmarkDataDAL)RecoverDataDal;
                BookmarkDeviceRecovery deviceRec = new BookmarkDeviceRecovery(dal, SourceBackupPath, CurrentBackupPath);
                result = deviceRec.InsertDeletedDataToDataBase();
                SuccessCount = dal.SuccessCount + dal.DelSuccessCount + dal.RepeatCount;

                LogMessager.WriteInfo("insert deleted bookmark data complete! result:" + result);
            }
            else
            {
                // The folder is created before the data is checked, so an empty selection still
                // leaves the folder behind.
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(_isBookmark ? RecoveryDataEnum.Bookmark : RecoveryDataEnum.SafariHistory))
                    return false;

                List<DataBaseModel> list = GetRecoverData();
                if (list == null || list.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery Bookmark data is null.");
                    return false;
                }
                TotalCount = list.Count;

                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        BookmarkHTMLRecovery htmlRecovery = new BookmarkHTMLRecovery(_isBookmark);
                        htmlRecovery.Culture = Culture;
                        // The HTML writer is told the item count before any content is generated.
                        htmlRecovery.DataCount = list.Count;
                        // The lambda builds the page from the head, then the body opening, then
                        // the collected item lines, then the closing markup.
                        result = SaveItemsToOneFile(list, htmlRecovery.CreateDataContent, items =>
                        {
                            List<string> page = htmlRecovery.GenerateHeadHtml();
                            page.AddRange(htmlRecovery.GenerateBodyHtml());
                            page.AddRange(items);
                            page.AddRange(htmlRecovery.GenerateEndHtml());
                            return page;
                        }, htmlRecovery.GetRecoveryItemName(), ".html");
                        break;
                    case RecoveryFormat.CSV:
                        BookmarkCSVRecovery csvRecovery = new BookmarkCSVRecovery(_isBookmark);
                        csvRecovery.Culture = Culture;
                        result = SaveItemsToOneFile(list, csvRecovery.CreateDataContent, items =>
                        {
                            // The header goes in at index 0 so it comes before every data row.
                            items.Insert(0, csvRecovery.CreateCSVFileHeadData());
                            return items;
                        }, csvRecovery.GetRecoveryItemName(), ".csv");
                        break;
                    // Other formats leave the result false, even though the folder was created and
                    // TotalCount was set.
                    default:
                        break;
                }
            }
            LogMessager.WriteInfo("-------Recovery Bookmark End--------");
            return result;
        }

        public override void CleanCachesData()
        {
        }
    }
}
