using System;
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    /// <summary>
    /// A contact of the address book; BirthDay is in seconds since 2001-01-01, 0 for none.
    /// </summary>
    public class ContactModel : DataBaseModel
    {
        public bool IsSelected { get; set; }
        public int RowId { get; set; }
        public string ContactName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string NickName { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }
        public string Note { get; set; }
        public double BirthDay { get; set; }
        public List<ContactDetailModel> ContactDetailList { get; set; }
    }

    /// <summary>
    /// One labelled value of a contact: a phone, an email, an address and so on.
    /// </summary>
    public class ContactDetailModel
    {
        public ContactContentType ContentType { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string PotalCode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string Service { get; set; }
        public DateTime Date { get; set; }
    }

    public enum ContactContentType
    {
        Phone = 0,
        Email = 1,
        WebSite = 2,
        InstantMessage = 3,
        Date = 4,
        RelatedName = 5,
        ValueAndLabel = 6,
    }
}
