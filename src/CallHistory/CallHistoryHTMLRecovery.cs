/*
 * Builds an HTML page listing calls as separate string lists that the caller joins in order. The
 * order is GenerateHeadHtml (document head, title and inline styles), GenerateBodyHtml (page
 * header showing a contact name), the rows from CreateCallContentHtml wrapped by
 * GenerateHtmlTable, and then GenerateEndHtml. Every inserted value is HTML-encoded with
 * WebUtility.HtmlEncode, so characters such as < or & in names and numbers cannot break the
 * markup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SqliteDAO.Model;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.CallHistory
{
    class CallHistoryHTMLRecovery : DetailBaseRecovery
    {
        public CallHistoryHTMLRecovery()
        {
        }

        public string GetRecoveryItemName()
        {
            string result = "";
            // Every branch returns "CallHistory", which GenerateHeadHtml uses as the page title.
            switch (Culture)
            {
                case "en-US":
                    result = "CallHistory";
                    break;
                case "de-DE":
                    result = "CallHistory";
                    break;
                case "ja-JP":
                    result = "CallHistory";
                    break;
                case "fr-FR":
                    result = "CallHistory";
                    break;
                case "sp-SP":
                    result = "CallHistory";
                    break;
                default:
                    result = "CallHistory";
                    break;
            }
            return result;
        }

        public List<string> GenerateHeadHtml()
        {
            List<string> htmlContent = new List<string>()
            {
                "<!DOCTYPE html><html><head>",
                @"<meta charset=""utf-8"" />",
                string.Format(@"<title>{0}</title>",GetRecoveryItemName()),
                @"<style type=""text/css"">",
                @"*{margin: 0;padding: 0; font:normal 12px ""Lucida Grande"", ""Lucida Sans Unicode"", ""Arial"";color:#333;}",
                "body{ background: #eee}",
                ".wrap{ width: 640px; margin: 0 auto;}",
                ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}",
                ".cont{ background: #fff; padding: 18px;}",
                ".cont h1{ height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}",
                ".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}",
                ".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}",
	            "</style></head>"
            };
            return htmlContent;
        }

        /// <summary>
        /// Opens the wrap and cont divs and leaves them open; GenerateEndHtml closes both, so the
        /// two must be used together.
        /// </summary>
        public List<string> GenerateBodyHtml(string contactName)
        {
            List<string> htmlContent = new List<string>()
            {
                @"<body><div class=""wrap"">",
                string.Format(@"<div class=""top"">{0}</div>",WebUtility.HtmlEncode(contactName)),
                @"<div class=""cont"">"
            };
            return htmlContent;
        }

        public List<string> GenerateEndHtml()
        {
            List<string> htmlContent = new List<string>()
            {
                "</div></div></body></html>"
            };
            return htmlContent;
        }

        public override string GetFileName(DataBaseModel model)
        {
            // Returns an empty string for any model, without reading it.
            return "";
        }

        /// <summary>
        /// Changes the passed list in place, adding the opening tag first and the closing tag last,
        /// and returns the same list; null is returned unchanged.
        /// </summary>
        public List<string> GenerateHtmlTable(List<string> tableData)
        {
            if (null != tableData)
            {
                // The table width of 604 equals the 640px wrap minus the 18px cont padding on each
                // side. The four cell widths in CreateCallContentHtml add up to it: 175 + 225 +
                // 100 + 104 = 604.
                tableData.Insert(0,"<table cellpadding=\"0\" cellspacing=\"0\" width=\"604\" >");
                tableData.Add("</table>");
            }
            return tableData;
        }

        #region 生成通话记录HTML文件

        /// <summary>
        /// 创建通话内容的Html,用于导出或预览
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string CreateCallContentHtml(DataBaseModel model)
        {
            // Produces one table row of number, date, call type and duration. The cast throws
            // InvalidCastException for any other model type.
            CallHistoryModel call = (CallHistoryModel)model;
            StringBuilder htmlCall = new StringBuilder();
            htmlCall.Append(string.Format("<tr><td width=\"175\">{0}</td>", WebUtility.HtmlEncode(call.Address)));
            htmlCall.Append(string.Format("<td width=\"225\">{0}</td>", WebUtility.HtmlEncode(call.DateText)));
            htmlCall.Append(string.Format("<td width=\"100\">{0}</td>", WebUtility.HtmlEncode(call.CallingType.ToString())));
            htmlCall.Append(string.Format("<td width=\"104\">{0}</td></tr>", WebUtility.HtmlEncode(call.DurationText)));

            return htmlCall.ToString();
        }

        #endregion

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // Returns null for any model; content for this format comes from the Generate methods
            // and CreateCallContentHtml.
            return null;
        }
    }
}
