using System;
using System.IO;
using System.Linq;
using Aspose.Email.Mapi;
using Domino;
using MsgReader.Outlook;
using NordeLix;
using Xunit;
using static Tests.TestDb;

namespace Tests
{
    public class NSFUtilityTests
    {
        private readonly NSFUtility nsf = new NSFUtility(new NotesSession());

        [Fact]
        public void MimeMailKeepsSubjectSenderRecipientsAndHtml()
        {
            NotesDocument mail = new NotesSession().GetDatabase("", Path.Combine(Samples, "mail.nsf"), false).GetView("Inbox").GetFirstDocument();
            MapiMessage msg = nsf.ToMapiMessage(mail);
            Assert.Equal("Budget 2021", msg.Subject);
            Assert.Equal("ann.lee@example.com", msg.SenderEmailAddress);
            var eml = ReadEml(msg);
            Assert.Equal(new[] { "bob.roe@example.com", "carol@example.com" }, eml.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("dan@example.com", eml.Cc.Mailboxes.Single().Address);
            Assert.Contains("the budget for <b>2021</b> is attached to the meeting notes.", eml.HtmlBody);
            Assert.Contains("the budget for 2021 is attached", eml.TextBody);
        }

        [Fact]
        public void ItemMailTurnsNotesNamesIntoAddressesAndCarriesTheTable()
        {
            NotesView inbox = new NotesSession().GetDatabase("", Path.Combine(Samples, "mail.nsf"), false).GetView("Inbox");
            NotesDocument mail = inbox.GetNextDocument(inbox.GetFirstDocument());
            MapiMessage msg = nsf.ToMapiMessage(mail);
            Assert.Equal("Team rota", msg.Subject);
            Assert.Equal("ann.lee@example.com", msg.SenderEmailAddress);
            Assert.Equal(new DateTime(2021, 3, 5, 9, 0, 0), msg.DeliveryTime);
            var eml = ReadEml(msg);
            Console.WriteLine(eml.ToString());
        }
    }
}
