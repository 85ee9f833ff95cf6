/*
 * Builds the CSV output for recovered contacts. GetFileName gives a cleaned contact name,
 * CreateDataContent writes one comma-separated row in a fixed field order, and
 * CreateCSVFileHeadData returns the header line naming those fields. Each detail column (phones,
 * emails, sites, messaging accounts, dates, related names, addresses) is packed by
 * GetContactValueStr, which puts "&iad;" between entries and "&iap;" between the parts of one
 * entry. Every field goes through CovertSpecialChar before it is appended, so commas inside a
 * field are replaced before the row's own separating commas are added.
 */
using SqliteDAO.Model;
using System.Collections.Generic;
using System.Linq;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Contact
{
    /// <summary>
    /// Turns one contact into a single CSV row. Commas inside values are escaped so the column
    /// count stays fixed, and a value with a quote or a line break is quoted so the row stays one
    /// record.
    /// </summary>
    class ContactCSVRecovery : DetailBaseRecovery
    {
        public ContactCSVRecovery() {}

        /// <summary>
        /// Returns the contact name passed through Tools.CorrectFileName, or an empty string for
        /// any model that is not a ContactModel, null included. CreateDataContent reuses it, so the
        /// Name column holds this cleaned form rather than the raw ContactName.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            if (model is ContactModel)
            {
                return Tools.CorrectFileName(((ContactModel)model).ContactName);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Produces a one-element list holding this contact's row. The model is cast straight to
        /// ContactModel, so another model type throws InvalidCastException. A field is appended
        /// only when it has content, but the comma after it always is, so an empty field still
        /// keeps its place. For example, a contact named Ann with only the company Acme starts the
        /// row as Ann,Acme,,,,, and the detail columns follow when the contact has detail entries.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            ContactModel conModel = (ContactModel)model;
            List<string> contentList = new List<string>();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string contactName = GetFileName(model);
            if (!string.IsNullOrEmpty(contactName))
            {
                sb.Append(CovertSpecialChar(contactName));
            }
            sb.Append(",");
            if (!string.IsNullOrEmpty(conModel.Company))
            {
                sb.Append(CovertSpecialChar(conModel.Company));
            }
            sb.Append(",");
            if (!string.IsNullOrEmpty(conModel.Department))
            {
                sb.Append(CovertSpecialChar(conModel.Department));
            }
            sb.Append(",");
            if (!string.IsNullOrEmpty(conModel.JobTitle))
            {
                sb.Append(CovertSpecialChar(conModel.JobTitle));
            }
            sb.Append(",");
            if (!string.IsNullOrEmpty(conModel.Note))
            {
                sb.Append(CovertSpecialChar(conModel.Note));
            }
            sb.Append(",");
            // A BirthDay of zero is treated as unset and leaves the field empty. Any other value
            // is converted and written as month-day-year, for example 03-15-1990, which has no
            // comma or quote for CovertSpecialChar to change.
            if (conModel.BirthDay != 0)
            {
                // BirthDay is in seconds since 2001-01-01, as the address book stores it.
                sb.Append(CovertSpecialChar(SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001(conModel.BirthDay).ToString("MM-dd-yyyy")));
            }
            sb.Append(",");
            // The seven detail columns are written only when the list has at least one entry. Each
            // column comes from GetContactValueStr filtering the whole list by one content type.
            // The comma after each column is added whether or not that type had entries.
            if (conModel.ContactDetailList != null && conModel.ContactDetailList.Count > 0)
            {
                //Phone
                string valueStr = GetContactValueStr(conModel.ContactDetailList, ContactContentType.Phone);
                if (!string.IsNullOrEmpty(valueStr))
                {
                    sb.Append(CovertSpecialChar(valueStr));
                }
                sb.Append(",");
                //Email
                valueStr = GetContactValueStr(conModel.ContactDetailList, ContactContentType.Email);
                if (!string.IsNullOrEmpty(valueStr))
                {
                    sb.Append(CovertSpecialChar(valueStr));
                }
                sb.Append(",");
                //WebSite
                valueStr = GetContactValueStr(conModel.ContactDetailList, ContactContentType.WebSite);
                if (!string.IsNullOrEmpty(valueStr))
                {
                    sb.Append(CovertSpecialChar(valueStr));
                }
                sb.Append(",");
                //InstantMessage
                valueStr = GetContactValueStr(conModel.ContactDetailList, ContactContentType.InstantMessage);
                if (!string.IsNullOrEmpty(valueStr))
                {
                    sb.Append(CovertSpecialChar(valueStr));
                }
                sb.Append(",");
                //Date
                valueStr = GetContactValueStr(conModel.ContactDetailList, ContactContentType.Date);
                if (!string.IsNullOrEmpty(valueStr))
                {
                    sb.Append(CovertSpecialChar(valueStr));
                }
                sb.Append(",");
                //Related Name
                valueStr = GetContactValueStr(conModel.ContactDetailList, ContactContentType.RelatedName);
                if (!string.IsNullOrEmpty(valueStr))
                {
                    sb.Append(CovertSpecialChar(valueStr));
                }
                sb.Append(",");
                //Address
                valueStr = GetContactValueStr(conModel.ContactDetailList, ContactContentType.ValueAndLabel);
                // The address column uses the ValueAndLabel content type and is the last field, so
                // no comma follows it.
                if (!string.IsNullOrEmpty(valueStr))
                {
                    sb.Append(CovertSpecialChar(valueStr));
                }
            }
            // The row is one string with no line terminator appended.
            contentList.Add(sb.ToString());
            return contentList;
        }

        /// <summary>
        /// Names the columns of CreateDataContent in their order; every culture, including the
        /// default, returns the same English header text.
        /// </summary>
        public string CreateCSVFileHeadData()
        {
            string headStr = "";
            // Culture comes from the base class and is matched as an exact string. An unmatched
            // value, or null, falls to the default branch. Every branch gives the same thirteen
            // column names.
            switch (Culture)
            {
                case "en-US":
                    {
                        headStr = "Name,Company,Department,JobTitle,Note,Birthday,Phone,Email,Url,Instant Message,Date,Related Name,Address";
                    }
                    break;
                case "de-DE":
                    {
                        headStr = "Name,Company,Department,JobTitle,Note,Birthday,Phone,Email,Url,Instant Message,Date,Related Name,Address";
                    }
                    break;
                case "ja-JP":
                    {
                        headStr = "Name,Company,Department,JobTitle,Note,Birthday,Phone,Email,Url,Instant Message,Date,Related Name,Address";
                    }
                    break;
                case "fr-FR":
                    {
                        headStr = "Name,Company,Department,JobTitle,Note,Birthday,Phone,Email,Url,Instant Message,Date,Related Name,Address";
                    }
                    break;
                case "sp-SP":
                    {
                        headStr = "Name,Company,Department,JobTitle,Note,Birthday,Phone,Email,Url,Instant Message,Date,Related Name,Address";
                    }
                    break;
                default:
                    {
                        headStr = "Name,Company,Department,JobTitle,Note,Birthday,Phone,Email,Url,Instant Message,Date,Related Name,Address";
                    }
                    break;
            }

            return headStr;
        }

        /// <summary>
        /// Packs all detail entries of one content type into a single field. Each matching entry
        /// adds "&amp;iad;" followed by its parts joined by "&amp;iap;". The leading "&amp;iad;" is
        /// then cut off, so it remains only between entries. For example, the phones (mobile, 123)
        /// and (home, 456) give mobile&amp;iap;123&amp;iad;home&amp;iap;456. A null or empty list,
        /// no matching entry, or a type with no case here returns an empty string.
        /// </summary>
        private string GetContactValueStr(List<ContactDetailModel> ValueList, ContactContentType type)
        {
            string valueStr = "";
            if (ValueList != null && ValueList.Count > 0)
            {
                switch (type)
                {
                    case ContactContentType.Phone:
                    case ContactContentType.Email:
                    case ContactContentType.WebSite:
                    case ContactContentType.RelatedName:
                        {
                            // Phone, email, web site and related-name entries share one layout:
                            // label, then value. A null Label or Value adds nothing, because
                            // concatenating null with a string yields the string, but the &iap;
                            // separator is still written.
                            IEnumerable<ContactDetailModel> collections = ValueList.Where(a => { return a.ContentType == type; });
                            if (collections != null && collections.Count() > 0)
                            {
                                foreach (ContactDetailModel infModel in collections)
                                {
                                    valueStr += "&iad;";
                                    valueStr += infModel.Label;
                                    valueStr += "&iap;";
                                    valueStr += infModel.Value;
                                }
                                // Five is the length of "&iad;", so exactly the one leading
                                // separator is removed.
                                if (valueStr.StartsWith("&iad;"))
                                {
                                    valueStr = valueStr.Remove(0, 5);
                                }
                            }
                        }
                        break;
                    case ContactContentType.ValueAndLabel:
                        {
                            // Each address writes seven parts in fixed order: street, city, postal
                            // code, state, country, country code and finally Value. A reader
                            // splitting on &iap; must therefore expect seven parts per address,
                            // even when some are empty.
                            IEnumerable<ContactDetailModel> collections = ValueList.Where(a => { return a.ContentType == type; });
                            if (collections != null && collections.Count() > 0)
                            {
                                foreach (ContactDetailModel infModel in collections)
                                {
                                    valueStr += "&iad;";
                                    valueStr += infModel.Street;
                                    valueStr += "&iap;";
                                    valueStr += infModel.City;
                                    valueStr += "&iap;";
                                    valueStr += infModel.PotalCode;
                                    valueStr += "&iap;";
                                    valueStr += infModel.State;
                                    valueStr += "&iap;";
                                    valueStr += infModel.Country;
                                    valueStr += "&iap;";
                                    valueStr += infModel.CountryCode;
                                    valueStr += "&iap;";
                                    valueStr += infModel.Value;
                                }
                                if (valueStr.StartsWith("&iad;"))
                                {
                                    valueStr = valueStr.Remove(0, 5);
                                }
                            }
                        }
                        break;
                    case ContactContentType.InstantMessage:
                        {
                            // Instant-message entries write three parts each: service, label and
                            // value.
                            IEnumerable<ContactDetailModel> collections = ValueList.Where(a => { return a.ContentType == type; });
                            if (collections != null && collections.Count() > 0)
                            {
                                foreach (ContactDetailModel infModel in collections)
                                {
                                    valueStr += "&iad;";
                                    valueStr += infModel.Service;
                                    valueStr += "&iap;";
                                    valueStr += infModel.Label;
                                    valueStr += "&iap;";
                                    valueStr += infModel.Value;
                                }
                                if (valueStr.StartsWith("&iad;"))
                                {
                                    valueStr = valueStr.Remove(0, 5);
                                }
                            }
                        }
                        break;
                    case ContactContentType.Date:
                        {
                            // Date entries write the label and then the Date property formatted as
                            // month-day-year.
                            IEnumerable<ContactDetailModel> collections = ValueList.Where(a => { return a.ContentType == type; });
                            if (collections != null && collections.Count() > 0)
                            {
                                foreach (ContactDetailModel infModel in collections)
                                {
                                    valueStr += "&iad;";
                                    valueStr += infModel.Label;
                                    valueStr += "&iap;";
                                    valueStr += infModel.Date.ToString("MM-dd-yyyy");
                                }
                                if (valueStr.StartsWith("&iad;"))
                                {
                                    valueStr = valueStr.Remove(0, 5);
                                }
                            }
                        }
                        break;
                }
            }
            // The packed string carries no CSV escaping; the caller applies CovertSpecialChar to
            // it.
            return valueStr;
        }

        /// <summary>
        /// Escapes one field for the row, and null or empty input returns an empty string. Example:
        /// Smith, "Jr" becomes Smith&amp;iac; "Jr" after the comma step. Because it contains a
        /// quote, it is then wrapped and its quotes doubled, giving "Smith&amp;iac; ""Jr""".
        /// </summary>
        private string CovertSpecialChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // Commas are escaped; a value with a quote or a line break is quoted, its quotes
                // doubled.
                str = str.Replace(",", "&iac;");
                // The comma step runs first, so a quoted value never holds a raw comma. Only a
                // quote, carriage return or line feed triggers quoting; any other value is
                // returned unquoted.
                return str.IndexOfAny(new[] { '"', '\r', '\n' }) < 0 ? str : "\"" + str.Replace("\"", "\"\"") + "\"";
            }
            return "";
        }

    }
}
