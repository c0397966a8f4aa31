// Replaces Aspose.Email for this project (the package is not served here): an Outlook contact,
// written as .msg through MsgKit or as a vCard 3.0, and read back from .msg through MsgReader.
// Only the members the project calls. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MsgReader.Outlook;
using MsgStorage = MsgReader.Outlook.Storage;

namespace Aspose.Email.Mapi
{
    public enum ContactSaveFormat
    {
        Msg,
        VCard
    }

    public class ContactNames
    {
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Nickname { get; set; }
        public string Initials { get; set; }
        public string MiddleName { get; set; }
    }

    public class ContactProfession
    {
        public string CompanyName { get; set; }
        public string Title { get; set; }
        public string DepartmentName { get; set; }
        public string Assistant { get; set; }
        public string ManagerName { get; set; }
    }

    public class ContactPersonal
    {
        public string Location { get; set; }
        public string Notes { get; set; }
        public string SpouseName { get; set; }
        public string PersonalHomePage { get; set; }
    }

    public class ContactTelephones
    {
        public string BusinessTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
    }

    public class ContactFax
    {
        public string FaxNumber { get; set; }
    }

    public class ContactEmail
    {
        public string EmailAddress { get; set; }
    }

    public class ContactElectronicAddresses
    {
        public ContactFax BusinessFax { get; } = new ContactFax();
        public ContactFax HomeFax { get; } = new ContactFax();
        public ContactEmail DefaultEmailAddress { get; } = new ContactEmail();
        public ContactEmail Email1 { get; } = new ContactEmail();
        public ContactEmail Email2 { get; } = new ContactEmail();
        public ContactEmail Email3 { get; } = new ContactEmail();
        public bool UseAutocomplete { get; set; }
    }

    public class ContactAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Address { get; set; }
    }

    public class ContactAddresses
    {
        public ContactAddress WorkAddress { get; } = new ContactAddress();
        public ContactAddress HomeAddress { get; } = new ContactAddress();
    }

    public class ContactEvents
    {
        public DateTime Birthday { get; set; }
        public DateTime WeddingAnniversary { get; set; }
    }

    public class MapiContact
    {
        public string Body { get; set; }
        public ContactNames NameInfo { get; } = new ContactNames();
        public ContactProfession ProfessionalInfo { get; } = new ContactProfession();
        public ContactPersonal PersonalInfo { get; } = new ContactPersonal();
        public ContactTelephones Telephones { get; } = new ContactTelephones();
        public ContactElectronicAddresses ElectronicAddresses { get; } = new ContactElectronicAddresses();
        public ContactAddresses PhysicalAddresses { get; } = new ContactAddresses();
        public ContactEvents Events { get; } = new ContactEvents();
        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();

        public void Save(string path, ContactSaveFormat format)
        {
            using (FileStream file = File.Create(path))
            {
                Save(file, format);
            }
        }

        public void Save(Stream stream, ContactSaveFormat format)
        {
            if (format == ContactSaveFormat.VCard)
            {
                byte[] card = Encoding.UTF8.GetBytes(ToVCard());
                stream.Write(card, 0, card.Length);
                return;
            }
            MsgKit.Contact item = new MsgKit.Contact(new MsgKit.Sender(string.Empty, string.Empty), NameInfo.DisplayName ?? string.Empty);
            if (!string.IsNullOrEmpty(NameInfo.DisplayName)) item.AddProperty(MsgKit.PropertyTags.PR_DISPLAY_NAME_W, NameInfo.DisplayName);
            item.GivenName = NameInfo.GivenName;
            item.SurName = NameInfo.Surname;
            item.NickName = NameInfo.Nickname;
            item.Initials = NameInfo.Initials;
            item.MiddleName = NameInfo.MiddleName;
            item.CompanyMain = new MsgKit.ContactCompanyMain { Name = ProfessionalInfo.CompanyName };
            item.Title = ProfessionalInfo.Title;
            item.DepartmentName = ProfessionalInfo.DepartmentName;
            item.Assistant = new MsgKit.ContactAssistant { Name = ProfessionalInfo.Assistant, TelephoneNumber = Telephones.AssistantTelephoneNumber };
            item.ManagerName = ProfessionalInfo.ManagerName;
            item.Location = PersonalInfo.Location;
            item.SpouseName = PersonalInfo.SpouseName;
            item.PersonalHomePage = PersonalInfo.PersonalHomePage;
            item.PrimaryTelephoneNumber = Telephones.PrimaryTelephoneNumber;
            item.MobileTelephoneNumber = Telephones.MobileTelephoneNumber;
            item.PagerTelephoneNumber = Telephones.PagerTelephoneNumber;
            item.Business = new MsgKit.ContactBusiness { TelephoneNumber = Telephones.BusinessTelephoneNumber, FaxNumber = ElectronicAddresses.BusinessFax.FaxNumber, Street = PhysicalAddresses.WorkAddress.Street, City = PhysicalAddresses.WorkAddress.City, State = PhysicalAddresses.WorkAddress.StateOrProvince, PostalCode = PhysicalAddresses.WorkAddress.PostalCode, Country = PhysicalAddresses.WorkAddress.Country, Address = PhysicalAddresses.WorkAddress.Address };
            item.Work = new MsgKit.ContactWork { Street = PhysicalAddresses.WorkAddress.Street, City = PhysicalAddresses.WorkAddress.City, PostalCode = PhysicalAddresses.WorkAddress.PostalCode, Country = PhysicalAddresses.WorkAddress.Country, Address = PhysicalAddresses.WorkAddress.Address };
            item.Home = new MsgKit.ContactHome { TelephoneNumber = Telephones.HomeTelephoneNumber, TelephoneNumber2 = Telephones.Home2TelephoneNumber, FaxNumber = ElectronicAddresses.HomeFax.FaxNumber, Street = PhysicalAddresses.HomeAddress.Street, City = PhysicalAddresses.HomeAddress.City, State = PhysicalAddresses.HomeAddress.StateOrProvince, PostalCode = PhysicalAddresses.HomeAddress.PostalCode, Country = PhysicalAddresses.HomeAddress.Country, Address = PhysicalAddresses.HomeAddress.Address };
            item.Other = new MsgKit.ContactOther { TelephoneNumber = Telephones.OtherTelephoneNumber };
            string email1 = ElectronicAddresses.Email1.EmailAddress ?? ElectronicAddresses.DefaultEmailAddress.EmailAddress;
            if (!string.IsNullOrEmpty(email1)) item.Email1 = new MsgKit.Address(email1, NameInfo.DisplayName ?? email1, MsgKit.Enums.AddressType.Smtp);
            if (!string.IsNullOrEmpty(ElectronicAddresses.Email2.EmailAddress)) item.Email2 = new MsgKit.Address(ElectronicAddresses.Email2.EmailAddress, ElectronicAddresses.Email2.EmailAddress, MsgKit.Enums.AddressType.Smtp);
            if (!string.IsNullOrEmpty(ElectronicAddresses.Email3.EmailAddress)) item.Email3 = new MsgKit.Address(ElectronicAddresses.Email3.EmailAddress, ElectronicAddresses.Email3.EmailAddress, MsgKit.Enums.AddressType.Smtp);
            if (Events.Birthday != default(DateTime)) item.BirthDay = Events.Birthday;
            if (Events.WeddingAnniversary != default(DateTime)) item.WeddingAnniversary = Events.WeddingAnniversary;
            MsgWriter.Save(item, Body, Attachments, stream);
        }

        internal static MapiContact Read(MsgStorage.Message msg, MapiMessage m)
        {
            MsgStorage.Contact c = msg.Contact;
            MapiContact contact = new MapiContact { Body = m.Body };
            contact.NameInfo.DisplayName = c.DisplayName;
            contact.NameInfo.GivenName = c.GivenName;
            contact.NameInfo.Surname = c.SurName;
            contact.NameInfo.Nickname = msg.GetMapiProperty("3A4F") as string;
            contact.NameInfo.Initials = c.Initials;
            contact.NameInfo.MiddleName = c.MiddleName;
            contact.ProfessionalInfo.CompanyName = c.Company;
            contact.ProfessionalInfo.Title = c.Function;
            contact.ProfessionalInfo.DepartmentName = c.Department;
            contact.ProfessionalInfo.Assistant = c.AssistantName;
            contact.ProfessionalInfo.ManagerName = msg.GetMapiProperty("3A4E") as string;
            contact.PersonalInfo.Location = msg.GetMapiProperty("3A0D") as string;
            contact.PersonalInfo.SpouseName = c.SpouseName;
            contact.PersonalInfo.PersonalHomePage = msg.GetMapiProperty("3A50") as string;
            contact.Telephones.BusinessTelephoneNumber = c.BusinessTelephoneNumber;
            contact.Telephones.PrimaryTelephoneNumber = c.PrimaryTelephoneNumber;
            contact.Telephones.MobileTelephoneNumber = c.CellularTelephoneNumber;
            contact.Telephones.HomeTelephoneNumber = c.HomeTelephoneNumber;
            contact.Telephones.OtherTelephoneNumber = c.OtherTelephoneNumber;
            contact.Telephones.PagerTelephoneNumber = c.BeeperTelephoneNumber;
            contact.Telephones.AssistantTelephoneNumber = c.AssistantTelephoneNumber;
            contact.Telephones.Home2TelephoneNumber = c.HomeTelephoneNumber2;
            contact.ElectronicAddresses.BusinessFax.FaxNumber = c.BusinessFaxNumber;
            contact.ElectronicAddresses.HomeFax.FaxNumber = c.HomeFaxNumber;
            contact.ElectronicAddresses.DefaultEmailAddress.EmailAddress = c.Email1EmailAddress;
            contact.ElectronicAddresses.Email1.EmailAddress = c.Email1EmailAddress;
            contact.ElectronicAddresses.Email2.EmailAddress = c.Email2EmailAddress;
            contact.ElectronicAddresses.Email3.EmailAddress = c.Email3EmailAddress;
            SetAddress(contact.PhysicalAddresses.WorkAddress, c.BusinessAddressStreet, c.BusinessAddressCity, c.BusinessAddressState, c.BusinessAddressPostalCode, c.BusinessAddressCountry, c.WorkAddress);
            SetAddress(contact.PhysicalAddresses.HomeAddress, c.HomeAddressStreet, c.HomeAddressCity, c.HomeAddressState, c.HomeAddressPostalCode, c.HomeAddressCountry, c.HomeAddress);
            if (c.Birthday.HasValue) contact.Events.Birthday = c.Birthday.Value.DateTime;
            if (c.WeddingAnniversary.HasValue) contact.Events.WeddingAnniversary = c.WeddingAnniversary.Value.DateTime;
            contact.Attachments.AddRange(m.Attachments);
            return contact;
        }

        private static void SetAddress(ContactAddress address, string street, string city, string state, string postalCode, string country, string full)
        {
            address.Street = street;
            address.City = city;
            address.StateOrProvince = state;
            address.PostalCode = postalCode;
            address.Country = country;
            address.Address = full;
        }

        /// <summary>A vCard 3.0 with the fields that are set.</summary>
        private string ToVCard()
        {
            List<string> lines = new List<string> { "BEGIN:VCARD", "VERSION:3.0" };
            Action<string, string> add = (name, value) => { if (!string.IsNullOrEmpty(value)) lines.Add(name + ":" + value); };
            add("FN", Escape(NameInfo.DisplayName ?? string.Join(" ", new[] { NameInfo.GivenName, NameInfo.Surname }.Where(s => !string.IsNullOrEmpty(s)))));
            lines.Add("N:" + Escape(NameInfo.Surname) + ";" + Escape(NameInfo.GivenName) + ";" + Escape(NameInfo.MiddleName) + ";;");
            add("NICKNAME", Escape(NameInfo.Nickname));
            if (!string.IsNullOrEmpty(ProfessionalInfo.CompanyName) || !string.IsNullOrEmpty(ProfessionalInfo.DepartmentName))
            {
                lines.Add("ORG:" + Escape(ProfessionalInfo.CompanyName) + (string.IsNullOrEmpty(ProfessionalInfo.DepartmentName) ? "" : ";" + Escape(ProfessionalInfo.DepartmentName)));
            }
            add("TITLE", Escape(ProfessionalInfo.Title));
            add("TEL;TYPE=WORK,VOICE", Escape(Telephones.BusinessTelephoneNumber));
            if (Telephones.PrimaryTelephoneNumber != Telephones.BusinessTelephoneNumber) add("TEL;TYPE=PREF,VOICE", Escape(Telephones.PrimaryTelephoneNumber));
            add("TEL;TYPE=CELL,VOICE", Escape(Telephones.MobileTelephoneNumber));
            add("TEL;TYPE=HOME,VOICE", Escape(Telephones.HomeTelephoneNumber));
            add("TEL;TYPE=HOME,VOICE", Escape(Telephones.Home2TelephoneNumber));
            add("TEL;TYPE=VOICE", Escape(Telephones.OtherTelephoneNumber));
            add("TEL;TYPE=PAGER", Escape(Telephones.PagerTelephoneNumber));
            add("TEL;TYPE=WORK,FAX", Escape(ElectronicAddresses.BusinessFax.FaxNumber));
            add("TEL;TYPE=HOME,FAX", Escape(ElectronicAddresses.HomeFax.FaxNumber));
            foreach (string email in new[] { ElectronicAddresses.DefaultEmailAddress.EmailAddress, ElectronicAddresses.Email1.EmailAddress, ElectronicAddresses.Email2.EmailAddress, ElectronicAddresses.Email3.EmailAddress }.Where(e => !string.IsNullOrEmpty(e)).Distinct())
            {
                add("EMAIL;TYPE=INTERNET", Escape(email));
            }
            AddAddress(lines, "WORK", PhysicalAddresses.WorkAddress);
            AddAddress(lines, "HOME", PhysicalAddresses.HomeAddress);
            if (Events.Birthday != default(DateTime)) add("BDAY", Events.Birthday.ToString("yyyy-MM-dd"));
            add("URL", Escape(PersonalInfo.PersonalHomePage));
            add("NOTE", Escape(Body ?? PersonalInfo.Notes));
            lines.Add("END:VCARD");
            return string.Join("\r\n", lines) + "\r\n";
        }

        private static void AddAddress(List<string> lines, string type, ContactAddress a)
        {
            string[] parts = { a.Street, a.City, a.StateOrProvince, a.PostalCode, a.Country };
            if (parts.Any(p => !string.IsNullOrEmpty(p)))
            {
                lines.Add("ADR;TYPE=" + type + ":;;" + string.Join(";", parts.Select(Escape)));
            }
        }

        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
