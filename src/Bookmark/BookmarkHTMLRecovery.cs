/*
 * Builds an HTML page listing either bookmarks or Safari history entries as links.
 * GenerateHeadHtml stores the page title in pageTitle, and GenerateBodyHtml reuses it, so the head
 * must be generated before the body. CreateDataContent then returns one list item per record, and
 * GenerateEndHtml closes the list and containers. Each method returns a list of HTML lines for the
 * caller to write in that order.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace RecoveryBLL.RecoveryData.Bookmark
{
    /// <summary>
    /// Bookmark HTML export tool
    /// </summary>
    class BookmarkHTMLRecovery : DetailBaseRecovery, Interface.IRecoveryHTML
    {
        /// <summary>
        /// Filled by GenerateHeadHtml and read by GenerateBodyHtml; it is empty if the body is
        /// built first.
        /// </summary>
        private string pageTitle = "";
        /// <summary>
        /// Picks the record type CreateDataContent casts to and the title from GetRecoveryItemName;
        /// the parameterless constructor means bookmarks.
        /// </summary>
        private bool _isBookmark;
        public BookmarkHTMLRecovery()
        {
            this._isBookmark = true;
        }
        public BookmarkHTMLRecovery(bool isBookmark)
        {
            this._isBookmark = isBookmark;
        }
        public List<string> GenerateHeadHtml()
        {
            pageTitle = GetRecoveryItemName();
            List<string> head = new List<string>()
            {
                 "<!DOCTYPE html><html>",
                 string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>", pageTitle),
                 "<style type=\"text/css\">",
                 "*{margin: 0;padding: 0; font:normal 12px \"Lucida Sans Unicode\", \"Lucida Grande\", \"Arial\";color:#333;}",
                 "body{ background: #eee}",
                 ".wrap{ width: 700px; margin: 0 auto;}",
                 ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}",
                 ".cont{ background: #fff;}",
                 ".cont_block{padding:10px  0;}",
                 ".date{width: 640px; height: 32px; color: #3dc79c; font-size: 12px; font-weight: 12px; line-height: 32px; background: #f6f6f6; padding: 0 18px;}",
                 ".cont_block ul{ padding:  0 18px; list-style: none;}",
                 ".cont_block  li{ border-bottom: 1px solid #f4f4f4; padding: 10px 0;}",
                 ".cont_block  li span{ display: block;   color: #000;}",
                 ".cont_block  li a{color: #a3a3a3; text-decoration: none;}",
                 ".cont_block  li a:hover{ color: #3dc79c;}",
                 "</style></head>"
            };
            return head;
        }

        public List<string> GenerateBodyHtml()
        {
            List<string> body = new List<string>()
            {
                 "<body>",
                 "<div class=\"wrap\">",
                 string.Format("<div class=\"top\">{0}</div>",pageTitle),
                 "<div class=\"cont\">",
                 "<div class=\"cont_block\">",
                 string.Format("<p class=\"date\">Create Time:{0}&nbsp;&nbsp;&nbsp;Total Count:{1}</p>",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),DataCount)
                  ,"<ul>"
            };

            return body;
        }

        public List<string> GenerateEndHtml()
        {
            List<string> end = new List<string>()
            {
               "</ul>","</div>","</div>", "</div>", "</div>"
            };
            return end;
        }
        /// <summary>
        /// Returns an empty name, since this export writes records into one page rather than a file
        /// per record.
        /// </summary>
        public override string GetFileName(SqliteDAO.Model.DataBaseModel model)
        {
            return "";
        }
        public override List<string> CreateDataContent(SqliteDAO.Model.DataBaseModel model)
        {
            string title = "";
            string url = "";
            if (_isBookmark)
            {
                // When the flag is set every record must be a BookmarkModel, or the cast throws
                // InvalidCastException.
                SqliteDAO.Model.BookmarkModel bm = (SqliteDAO.Model.BookmarkModel)model;
                title = bm.Title;
                url = bm.Url;
            }
            else
            {
                // History rows take the redirect destination as their link, not a visited URL
                // field.
                SqliteDAO.Model.SafariHistoryModel his = (SqliteDAO.Model.SafariHistoryModel)model;
                title = his.Title;
                url = his.RedirectDistinationUrl;
            }
           
            List<string> content = new List<string>()
            {
                "<li>",
                string.Format("<span title=\"{0}\" >{1}</span>",WebUtility.HtmlEncode(title),WebUtility.HtmlEncode(CharacterEllipsisText(title,90))),
            };
            // URLs that are not absolute http, https, ftp or mailto get "#" as href, so
            // "about:blank" becomes a dead link while its text still shows in the tooltip.
            string link = IsLinkableUrl(url) ? url : "#";
            content.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>", WebUtility.HtmlEncode(link), WebUtility.HtmlEncode(url), WebUtility.HtmlEncode(CharacterEllipsisText(url, 85))));

            content.Add("</li>");
            return content;
        }

        public string GetRecoveryItemName()
        {
            string name = "";
            // Every culture case gives the same result, so the name depends only on the bookmark
            // flag.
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

        private static bool IsLinkableUrl(string url)
        {
            Uri uri;
            // Null, empty or relative strings fail here, before the scheme is checked.
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeMailto;
        }

        protected string CharacterEllipsisText(string text, int length)
        {
            // Text longer than the limit is cut and gets "..." appended, so "abcdef" with length 3
            // gives "abc...". Text at or under the limit is returned unchanged, and null stays
            // null.
            if (text != null && text.Length > length)
            {
                return text.Substring(0, length) + "...";
            }
            return text;
        }
    }


}
