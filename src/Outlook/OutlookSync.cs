/*
 * Adds phone contacts to the default Outlook contacts folder through Outlook COM interop, and can
 * empty that folder. One Outlook Application is kept and shared by all calls. If creating it or
 * adding a contact fails, it is dropped and recreated on the next Sync2Outlook call. After five
 * failures counted there, Sync2Outlook does nothing more for the life of the object. Each sync
 * creates a new contact item, copies fields onto it in ConvertToOutlookContact and then saves it,
 * while ClearOutlook reuses the application but never creates one.
 */
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecoveryBLL.RecoveryData.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    class OutlookSync
    {
        /// <summary>
        /// Null when creation failed or after a failed add. Only Sync2Outlook tries again to create
        /// it.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application _outLookApp = null;
        /// <summary>
        /// Fetched again on every sync and clear rather than kept between calls, and reset to null
        /// on failure.
        /// </summary>
        private Outlook.MAPIFolder _contactFloder = null;
        /// <summary>
        /// Counts only failures inside Sync2Outlook. A failure in the constructor is logged but not
        /// counted.
        /// </summary>
        private int _errorCount = 0;
        /// <summary>
        /// A failure here is swallowed so the object can still be built, and the first Sync2Outlook
        /// call retries the creation.
        /// </summary>
        public OutlookSync()
        {
            try
            {
                _outLookApp = new Microsoft.Office.Interop.Outlook.Application();
            }
            catch (Exception ex)
            {
                _outLookApp = null;
                ToolsBag.SysLog.LogMessager.WriteInfo("Initialization outlook application failed: "+ex.Message);
            }
        }

        public void Sync2Outlook(ContactModel _contectItem)
        {
            if (_contectItem==null)
            {
                return;
            }

            // Once five failures are counted (0 through 4 still pass), each later call returns at
            // once without touching Outlook.
            if (_errorCount>4)
            {
                return;
            }

            // A failed creation here counts as a failure, and the add below is skipped for this
            // contact.
            if (_outLookApp == null)
            {
                try
                {
                    _outLookApp = new Microsoft.Office.Interop.Outlook.Application();
                }
                catch (Exception ex)
                {
                    _outLookApp = null;
                    _errorCount += 1;
                    ToolsBag.SysLog.LogMessager.WriteInfo("Initialization outlook application failed when export: " + ex.Message);
                }
            }

            if (_outLookApp != null)
            {
                try
                {
                    // The contacts folder is fetched again on every call, and the item is added
                    // through the _Items interface as a contact item.
                    _contactFloder = _outLookApp.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                    Outlook.ContactItem contactItem = (Outlook.ContactItem)((Outlook._Items)(_contactFloder.Items)).Add(Outlook.OlItemType.olContactItem);

                    if (contactItem != null)
                    {
                        ConvertToOutlookContact(_contectItem, contactItem, EnumOlContactOperation.Add);
                    }
                }
                catch (Exception ex)
                {
                    // Dropping both references makes the next call build a fresh Application
                    // instead of reusing one that just failed.
                    _contactFloder = null;
                    _outLookApp = null;
                    _errorCount++;
                    ToolsBag.SysLog.LogMessager.WriteInfo("Add to outlook failed: "+ex.Message);
                }
            }
        }

        /// <summary>
        /// 自定义联系人与Outlook联系人的转换
        /// </summary>
        /// <param name="_contectItem"></param>
        /// <param name="_model"></param>
        public void ConvertToOutlookContact(ContactModel _contectItem, Outlook.ContactItem _model, EnumOlContactOperation _enum)
        {
            // Copies names, company, nickname and note, then walks the details, whose content type
            // is matched by its string form and whose labels are compared case-sensitively, so
            // "other" is used for phones and "Other" for emails. A later detail with the same
            // label overwrites an earlier one. After mapping, Add saves the item and Delete
            // removes it.
            if (_contectItem != null && _model!=null)
            {
                _model.FirstName = _contectItem.FirstName;
                _model.LastName = _contectItem.LastName;
                _model.FullName = _contectItem.ContactName;

                _model.Companies = _contectItem.Company;

                _model.MiddleName = _contectItem.MiddleName;
                _model.NickName = _contectItem.NickName;
                _model.Body = _contectItem.Note;
                foreach(ContactDetailModel _detail in _contectItem.ContactDetailList)
                {
                    switch(_detail.ContentType.ToString())
                    {
                        // Each phone label fills one fixed Outlook number: the "iphone" label goes
                        // to the home number and "other" to the assistant number. Unlisted labels
                        // are dropped.
                        case "Phone":
                            if (_detail.Label=="companymain")
                            {
                                _model.CompanyMainTelephoneNumber = _detail.Value;
                            }
                            else if (_detail.Label == "work")
                            {
                                _model.BusinessTelephoneNumber = _detail.Value;
                            }
                            else if (_detail.Label == "iphone")
                            {
                                _model.HomeTelephoneNumber = _detail.Value;
                            }
                            else if (_detail.Label == "mobile")
                            {
                                _model.MobileTelephoneNumber = _detail.Value;
                            }
                            else if (_detail.Label == "car")
                            {
                                _model.CarTelephoneNumber = _detail.Value;
                            }
                            else if (_detail.Label == "homefax")
                            {
                                _model.HomeFaxNumber = _detail.Value;
                            }
                            else if (_detail.Label == "workfax")
                            {
                                _model.BusinessFaxNumber = _detail.Value;
                            }
                            else if (_detail.Label == "radio")
                            {
                                _model.RadioTelephoneNumber = _detail.Value;
                            }
                            else if (_detail.Label == "other")
                            {
                                _model.AssistantTelephoneNumber = _detail.Value;
                            }
                            break;
                        case "Email":
                            if (_detail.Label == "Other")
                            {
                                // Only an email labelled "Other" is used, as the address and its
                                // display name.
                                _model.Email1DisplayName = _detail.Value;
                                _model.Email1Address = _detail.Value;
                            }
                            break;
                        case "WebSite":
                            if (_detail.Label=="homepage")
                            {
                                _model.WebPage = _detail.Value;
                            }
                            break;
                        // Inside this switch, continue and break both move on to the next detail,
                        // so only spouse, assistant and manager are copied and every other label
                        // is dropped.
                        case "RelatedName":
                            if (_detail.Label == "mother"
                                || _detail.Label == "father"
                                || _detail.Label == "parent"
                                || _detail.Label == "brother"
                                || _detail.Label == "sister"
                                || _detail.Label == "child"
                                || _detail.Label == "friend")
                            {
                                continue;
                            }
                            if (_detail.Label=="spouse")
                            {
                                _model.Spouse = _detail.Value;
                            }
                            else if (_detail.Label == "partner")
                            {
                                continue;
                            }
                            else if (_detail.Label =="assistant")
                            {
                                _model.AssistantName = _detail.Value;
                            }
                            else if (_detail.Label == "manager")
                            {
                                _model.ManagerName = _detail.Value;
                            }
                            else if (_detail.Label =="Other")
                            {
                                continue;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // The save or delete runs even when the mapping above was skipped because an argument
            // was null.
            switch (_enum)
            {
                case EnumOlContactOperation.Add:
                    _model.Save();
                    break;
                case EnumOlContactOperation.Delete:
                    _model.Delete();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Deletes every contact item in the default contacts folder. Does nothing if no
        /// Application exists, and does not touch the failure count.
        /// </summary>
        public void ClearOutlook()
        {
            if (_outLookApp!= null)
            {
                try
                {
                    // A failure to get the folder is logged and leaves the folder null, which
                    // skips deletion.
                    _contactFloder = _outLookApp.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                catch (Exception ex)
                {
                    _contactFloder = null;
                    ToolsBag.SysLog.LogMessager.WriteInfo("Get outlook contacts folder failed: " + ex.Message);
                }
                
                if (_contactFloder!=null)
                {
                    // The items are listed before any is deleted, since deleting from the live
                    // collection while enumerating it would skip items.
                    int _count = _contactFloder.Items.Count;
                    // The loop runs for the count read just before the snapshot. Entries that are
                    // not ContactItem are passed over without deletion.
                    System.Collections.IEnumerator _enums = _contactFloder.Items.Cast<object>().ToList().GetEnumerator();
                    for (int i = 0; i < _count; i++)
                    {
                        _enums.MoveNext();
                        Outlook.ContactItem _items = _enums.Current as Outlook.ContactItem;
                        if (_items != null)
                        {
                            _items.Delete();
                        }
                    }

                }
            }
        }
    }
}
