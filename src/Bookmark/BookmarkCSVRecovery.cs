/*
 * Formats bookmark or Safari history records as CSV rows and supplies the matching header and item
 * name. A flag set at construction decides which model type CreateDataContent casts each record
 * to, and which name GetRecoveryItemName returns. The header is the same two columns either way.
 * Each record becomes one row holding the title and then the URL, with a placeholder for any
 * missing value.
 */
using System.Text;
using System.Collections.Generic;
using SqliteDAO.Model;
using RecoveryBLL.Interface;

namespace RecoveryBLL.RecoveryData.Bookmark
{
    class BookmarkCSVRecovery:DetailBaseRecovery,IRecoveryCSV
    {
        /// <summary>
        /// Selects the record type. True means BookmarkModel (Title, Url) and false means
        /// SafariHistoryModel (Title, RedirectDistinationUrl). It defaults to true, so the
        /// parameterless constructor behaves as the bookmark case.
        /// </summary>
        private bool _isBookmark = true;

        public BookmarkCSVRecovery()
        {
            _isBookmark = true;
        }
        public BookmarkCSVRecovery(bool isBookmark)
        {
            _isBookmark = isBookmark;
        }

        #region // interface
        /// <summary>
        /// Every Culture branch, the default included, yields the same two-column header. Its
        /// column order must match the title-then-URL order written by CreateDataContent.
        /// </summary>
        public string CreateCSVFileHeadData()
        {
            string head = "";
            switch (Culture)
            {
                case "en-US":
                    head = "Title,Url";
                    break;
                case "de-DE":
                    head = "Title,Url";
                    break;
                case "ja-JP":
                    head = "Title,Url";
                    break;
                case "fr-FR":
                    head = "Title,Url";
                    break;
                case "sp-SP":
                    head = "Title,Url";
                    break;
                default:
                    head = "Title,Url";
                    break;
            }
            return head;
        }

        #endregion
        #region // Override
        /// <summary>
        /// Gives no per-record name: every model maps to the empty string.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            return "";
        }
        /// <summary>
        /// Builds one CSV row and returns it as a single-element list. The cast depends on
        /// _isBookmark, so passing the other model type throws InvalidCastException. A null or
        /// empty field gets a placeholder; for example, a record with neither title nor URL yields
        /// "Unknown Title,Unknown Url".
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            string title = "";
            string url = "";
            if (_isBookmark)
            {
                BookmarkModel bookmark = (BookmarkModel)model;
                title = bookmark.Title;
                url = bookmark.Url;
            }
            else
            {
                SafariHistoryModel safariHistory = (SafariHistoryModel)model;
                title = safariHistory.Title;
                url = safariHistory.RedirectDistinationUrl;
            }

            List<string> result = new List<string>();
            StringBuilder str = new StringBuilder();
            if (!string.IsNullOrEmpty(title))
            {
                str.Append(CovertSpecialChar(title));
            }
            else
            {
                str.Append("Unknown Title");
            }
            // The separator is written unconditionally between the title part and the URL part, so
            // each row always has this split point, whatever values were found.
            str.Append(",");
            if (!string.IsNullOrEmpty(url))
            {
                str.Append(CovertSpecialChar(url));
            }
            else
            {
                str.Append("Unknown Url");
            }
            result.Add(str.ToString());
            return result;
        } 
        #endregion

        /// <summary>
        /// Returns "Bookmark" or "SafariHistory" according to the flag; every Culture branch gives
        /// the same result.
        /// </summary>
        public string GetRecoveryItemName()
        {
            string name = "";
            switch (Culture)
            {
                case "en-US":
                    name = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "de-DE":
                    name = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "ja-JP":
                    name = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "fr-FR":
                    name = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "sp-SP":
                    name = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                default:
                    name = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
            }
            return name;
        }
    }
}
