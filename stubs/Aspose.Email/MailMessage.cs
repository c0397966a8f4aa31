// Replaces Aspose.Email for this project (the package is not served here): a MIME mail message,
// read and written through MimeKit. Only the members the project calls. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;
using MimeKit;

namespace Aspose.Email
{
    public class MailMessage : IDisposable
    {
        internal readonly List<AddressEntry> ToList = new List<AddressEntry>();
        internal readonly List<AddressEntry> CCList = new List<AddressEntry>();
        internal readonly List<AddressEntry> BccList = new List<AddressEntry>();
        internal AddressEntry FromAddress;

        public string Subject { get; set; }

        /// <summary>
        /// From is a plain string here and keeps only the first address parsed from the value it is
        /// given; in Aspose.Email, From is a MailAddress.
        /// </summary>
        public string From
        {
            get { return FromAddress == null ? null : FromAddress.ToString(); }
            set { FromAddress = Addresses.Parse(value).FirstOrDefault(); }
        }

        /// <summary>A comma-separated list; an entry that is no valid address is kept as it stands.</summary>
        public string To
        {
            get { return Addresses.Join(ToList); }
            set { Addresses.Set(ToList, value); }
        }

        public string CC
        {
            get { return Addresses.Join(CCList); }
            set { Addresses.Set(CCList, value); }
        }

        public string Bcc
        {
            get { return Addresses.Join(BccList); }
            set { Addresses.Set(BccList, value); }
        }

        public DateTime Date { get; set; }

        public string Body { get; set; }

        public string HtmlBody { get; set; }

        public List<Attachment> Attachments { get; } = new List<Attachment>();

        public List<LinkedResource> LinkedResources { get; } = new List<LinkedResource>();

        public void AddAttachment(Attachment attachment)
        {
            Attachments.Add(attachment);
        }

        /// <summary>Parses a MIME message: subject, addresses, date, bodies and attachments.</summary>
        public static MailMessage Load(Stream stream)
        {
            // Only MIME input is parsed here, through MimeKit; Aspose.Email's MailMessage.Load
            // also detects and reads other formats, such as Outlook .msg.
            MimeMessage mime = MimeMessage.Load(stream);
            MailMessage msg = new MailMessage();
            msg.Subject = mime.Subject;
            msg.FromAddress = mime.From.Mailboxes.Select(m => new AddressEntry(m.Name, m.Address)).FirstOrDefault();
            msg.ToList.AddRange(mime.To.Mailboxes.Select(m => new AddressEntry(m.Name, m.Address)));
            msg.CCList.AddRange(mime.Cc.Mailboxes.Select(m => new AddressEntry(m.Name, m.Address)));
            msg.BccList.AddRange(mime.Bcc.Mailboxes.Select(m => new AddressEntry(m.Name, m.Address)));
            msg.Date = mime.Date == DateTimeOffset.MinValue ? default(DateTime) : mime.Date.LocalDateTime;
            msg.Body = mime.TextBody;
            msg.HtmlBody = mime.HtmlBody;
            foreach (MimePart part in mime.Attachments.OfType<MimePart>())
            {
                MemoryStream data = new MemoryStream();
                part.Content.DecodeTo(data);
                data.Position = 0;
                msg.Attachments.Add(new Attachment(data, part.FileName ?? "attachment"));
            }
            return msg;
        }

        public void Save(string path, SaveOptions options)
        {
            MapiMessage.FromMailMessage(this).Save(path, options);
        }

        /// <summary>
        /// Dispose does nothing in this stub because attachments hold byte arrays rather than open
        /// streams; Aspose.Email's MailMessage releases its resources here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Attachment
    {
        internal readonly string Name;
        internal readonly byte[] Data;

        public Attachment(string filePath)
            : this(new MemoryStream(File.ReadAllBytes(filePath)), Path.GetFileName(filePath))
        {
        }

        public Attachment(Stream contentStream, string name)
        {
            MemoryStream data = new MemoryStream();
            contentStream.CopyTo(data);
            Name = name;
            Data = data.ToArray();
        }

        public static Attachment CreateAttachmentFromString(string content, string name)
        {
            return new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(content)), name);
        }
    }

    public class LinkedResource
    {
        internal readonly byte[] Data;
        internal readonly string MediaType;

        public LinkedResource(Stream contentStream, string mediaType)
        {
            Data = new Attachment(contentStream, null).Data;
            MediaType = mediaType;
        }

        public string ContentId { get; set; }
    }

    public class SaveOptions
    {
        internal readonly string Kind;

        internal SaveOptions(string kind)
        {
            Kind = kind;
        }

        public static SaveOptions DefaultMsg { get { return new SaveOptions("msg"); } }

        public static SaveOptions DefaultEml { get { return new SaveOptions("eml"); } }

        public static SaveOptions DefaultHtml { get { return new SaveOptions("html"); } }

        public static SaveOptions DefaultMhtml { get { return new SaveOptions("mhtml"); } }
    }

    public enum MailMessageSaveType
    {
        EmlxFormat
    }

    public class EmlSaveOptions : SaveOptions
    {
        /// <summary>
        /// The save type passed in is ignored and the kind is always emlx; in Aspose.Email, the
        /// type passed in chooses the format.
        /// </summary>
        public EmlSaveOptions(MailMessageSaveType saveType)
            : base("emlx")
        {
        }
    }

    /// <summary>A name and an address; the address may be a Notes name that is no valid address.</summary>
    internal sealed class AddressEntry
    {
        internal readonly string Name;
        internal readonly string Address;

        internal AddressEntry(string name, string address)
        {
            Name = name ?? string.Empty;
            Address = address ?? string.Empty;
        }

        /// <summary>The entry as header text: a valid address formatted, any other kept as it stands.</summary>
        public override string ToString()
        {
            MailboxAddress mailbox;
            if (!MailboxAddress.TryParse(Address, out mailbox))
            {
                return Address;
            }
            mailbox.Name = Name == Address ? string.Empty : Name;
            return mailbox.ToString();
        }
    }

    /// <summary>Address lists as the project writes them: comma-separated, Notes names kept.</summary>
    internal static class Addresses
    {
        internal static IEnumerable<AddressEntry> Parse(string list)
        {
            foreach (string entry in (list ?? string.Empty).Split(',').Select(e => e.Trim()).Where(e => e.Length > 0))
            {
                MailboxAddress address;
                yield return MailboxAddress.TryParse(entry, out address) ? new AddressEntry(address.Name, address.Address) : new AddressEntry(string.Empty, entry);
            }
        }

        internal static void Set(List<AddressEntry> target, string list)
        {
            target.Clear();
            target.AddRange(Parse(list));
        }

        internal static string Join(IEnumerable<AddressEntry> list)
        {
            return string.Join(", ", list);
        }
    }
}
