/*
 * Builds a vCard 3.0 for a single contact as a list of lines. The lines are, in order: BEGIN,
 * VERSION, N, FN, an optional ORG, TITLE and NOTE lines, an optional BDAY, one line per detail,
 * and END. AddLine drops empty values, TypeOf adds a TYPE parameter only when there is a label,
 * and Escape protects every value. GetFileName gives the contact's name made file-safe, or an
 * empty string for anything that is not a contact.
 */
using System.Collections.Generic;
using System.Text;
using SqliteDAO.Model;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Contact
{
    /// <summary>
    /// Turns one contact into a vCard 3.0, one file per contact.
    /// </summary>
    class ContactVCFRecovery : DetailBaseRecovery
    {
        public ContactVCFRecovery() {}

        public override string GetFileName(DataBaseModel model)
        {
            ContactModel contact = model as ContactModel;
            // Returns an empty string rather than null when the model is not a ContactModel.
            return contact != null ? Tools.CorrectFileName(contact.ContactName) : "";
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            ContactModel conModel = (ContactModel)model;
            List<string> contentList = new List<string>();
            contentList.Add("BEGIN:VCARD");
            contentList.Add("VERSION:3.0");
            // The N field lists family, given and middle names, leaving prefix and suffix empty;
            // Ann Lee gives "N:Lee;Ann;;;".
            contentList.Add("N:" + Escape(conModel.LastName) + ";" + Escape(conModel.FirstName) + ";" + Escape(conModel.MiddleName) + ";;");
            contentList.Add("FN:" + Escape(conModel.ContactName));
            // ORG is written when either part is present; company Acme with no department gives
            // "ORG:Acme;".
            if (!string.IsNullOrEmpty(conModel.Company) || !string.IsNullOrEmpty(conModel.Department))
            {
                contentList.Add("ORG:" + Escape(conModel.Company) + ";" + Escape(conModel.Department));
            }
            // TITLE and NOTE are left out entirely when empty.
            AddLine(contentList, "TITLE", null, conModel.JobTitle);
            AddLine(contentList, "NOTE", null, conModel.Note);
            // Zero marks a missing birthday; BirthDay is in seconds since 2001-01-01.
            if (conModel.BirthDay != 0)
            {
                contentList.Add("BDAY:" + SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001(conModel.BirthDay).ToString("yyyy-MM-dd"));
            }
            if (conModel.ContactDetailList != null)
            {
                foreach (ContactDetailModel detail in conModel.ContactDetailList)
                {
                    switch (detail.ContentType)
                    {
                        case ContactContentType.Phone:
                            AddLine(contentList, "TEL", detail.Label, detail.Value);
                            break;
                        case ContactContentType.Email:
                            AddLine(contentList, "EMAIL", detail.Label, detail.Value);
                            break;
                        case ContactContentType.WebSite:
                            AddLine(contentList, "URL", detail.Label, detail.Value);
                            break;
                        case ContactContentType.InstantMessage:
                            // The service and value are joined before escaping, so a null service
                            // still gives ":value", and the colon is not escaped.
                            AddLine(contentList, "IMPP", detail.Label, detail.Service + ":" + detail.Value);
                            break;
                        case ContactContentType.ValueAndLabel:
                            // ADR: post office box; extended address; street; city; region; postal code; country
                            string adr = ";;" + Escape(detail.Street) + ";" + Escape(detail.City) + ";" + Escape(detail.State) + ";" + Escape(detail.PotalCode) + ";" + Escape(detail.Country);
                            // Only street, city, region, postal code and country are filled; the
                            // first two fields stay empty.
                            contentList.Add("ADR" + TypeOf(detail.Label) + ":" + adr);
                            break;
                        default:
                            break;
                    }
                }
            }
            contentList.Add("END:VCARD");
            return contentList;
        }

        private void AddLine(List<string> contentList, string name, string label, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // A phone with label mobile and value 555-0101 gives "TEL;TYPE=mobile:555-0101".
                contentList.Add(name + TypeOf(label) + ":" + Escape(value));
            }
        }

        private string TypeOf(string label)
        {
            return string.IsNullOrEmpty(label) ? "" : ";TYPE=" + Escape(label);
        }

        /// <summary>
        /// Backslashes, commas, semicolons and line breaks are escaped as vCard 3.0 asks.
        /// </summary>
        private string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            // CRLF is collapsed first so that each break becomes one "\n", not two.
            StringBuilder sb = new StringBuilder(value.Replace("\r\n", "\n"));
            // Backslashes are escaped first so that the backslashes added by later replacements
            // are not doubled; "a;b" becomes "a\;b".
            sb.Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\n", "\\n");
            return sb.ToString();
        }
    }
}
