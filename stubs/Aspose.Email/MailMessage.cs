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
        internal readonly List<MailboxAddress> ToList = new List<MailboxAddress>();
        internal readonly List<MailboxAddress> CCList = new List<MailboxAddress>();
        internal readonly List<MailboxAddress> BccList = new List<MailboxAddress>();
        internal MailboxAddress FromAddress;

        public string Subject { get; set; }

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
            MimeMessage mime = MimeMessage.Load(stream);
            MailMessage msg = new MailMessage();
            msg.Subject = mime.Subject;
            msg.FromAddress = mime.From.Mailboxes.FirstOrDefault();
            msg.ToList.AddRange(mime.To.Mailboxes);
            msg.CCList.AddRange(mime.Cc.Mailboxes);
            msg.BccList.AddRange(mime.Bcc.Mailboxes);
            msg.Date = mime.Date.DateTime;
            msg.Body = mime.TextBody;
            msg.HtmlBody = mime.HtmlBody;
            foreach (MimePart part in mime.Attachments.OfType<MimePart>())
            {
                MemoryStream data = new MemoryStream();
                part.Content.DecodeTo(data);
                msg.Attachments.Add(new Attachment(new MemoryStream(data.ToArray()), part.FileName ?? "attachment"));
            }
            return msg;
        }

        public void Save(string path, SaveOptions options)
        {
            MapiMessage.FromMailMessage(this).Save(path, options);
        }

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
        public EmlSaveOptions(MailMessageSaveType saveType)
            : base("emlx")
        {
        }
    }

    /// <summary>Address lists as the project writes them: comma-separated, Notes names kept.</summary>
    internal static class Addresses
    {
        internal static IEnumerable<MailboxAddress> Parse(string list)
        {
            foreach (string entry in (list ?? string.Empty).Split(',').Select(e => e.Trim()).Where(e => e.Length > 0))
            {
                MailboxAddress address;
                yield return MailboxAddress.TryParse(entry, out address) ? address : new MailboxAddress(entry, entry);
            }
        }

        internal static void Set(List<MailboxAddress> target, string list)
        {
            target.Clear();
            target.AddRange(Parse(list));
        }

        internal static string Join(List<MailboxAddress> list)
        {
            return string.Join(",", list.Select(a => a.Name == a.Address ? a.Address : a.ToString()));
        }
    }
}
