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

        private static NotesView Sample(string db, string view)
        {
            return new NotesSession().GetDatabase("", Path.Combine(Samples, db), false).GetView(view);
        }

        private const string FileItem = "<item name=\"$FILE\"><object><file name=\"r.bin\"><filedata>AAEC/w==</filedata></file></object></item>";

        /// <summary>Checks that the message, written as .eml, holds FileItem's file and nothing else.</summary>
        private static void AssertHoldsFileItem(MapiMessage message)
        {
            var part = (MimeKit.MimePart)ReadEml(message).Attachments.Single();
            var data = new MemoryStream();
            part.Content.DecodeTo(data);
            Assert.Equal("r.bin", part.FileName);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, data.ToArray());
        }

        private static Storage.Message ReadMsg(Action<string> save)
        {
            string path = Path.Combine(TempDir(), "item.msg");
            save(path);
            return new Storage.Message(path);
        }

        [Fact]
        public void MimeMailKeepsSubjectSenderRecipientsAndHtml()
        {
            MapiMessage msg = nsf.ToMapiMessage(Sample("mail.nsf", "Inbox").GetFirstDocument());
            Assert.Equal("Budget 2021", msg.Subject);
            Assert.Equal("ann.lee@example.com", msg.SenderEmailAddress);
            var eml = ReadEml(msg);
            Assert.Equal(new[] { "bob.roe@example.com", "carol@example.com" }, eml.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("dan@example.com", eml.Cc.Mailboxes.Single().Address);
            Assert.Contains("the budget for <b>2021</b> is attached to the meeting notes.", eml.HtmlBody);
            Assert.Contains("the budget for 2021 is attached", eml.TextBody);

            DateTime sent = new DateTime(2021, 6, 15, 15, 40, 0, DateTimeKind.Utc);
            MapiMessage offset = nsf.ToMapiMessage(Doc("<item name=\"($BODY)\"><mime>Subject: x\r\nDate: Tue, 15 Jun 2021 16:40:00 +0100\r\nContent-Type: text/plain\r\n\r\nx</mime></item>"));
            Assert.Equal(sent, ReadMsg(p => offset.Save(p, Aspose.Email.SaveOptions.DefaultMsg)).SentOn.Value.UtcDateTime);
            Assert.Equal(sent, ReadEml(offset).Date.UtcDateTime);
        }

        [Fact]
        public void ItemMailTurnsNotesNamesIntoAddressesAndCarriesTheTable()
        {
            NotesView inbox = Sample("mail.nsf", "Inbox");
            MapiMessage msg = nsf.ToMapiMessage(inbox.GetNextDocument(inbox.GetFirstDocument()));
            Assert.Equal("Team rota", msg.Subject);
            Assert.Equal("ann.lee@example.com", msg.SenderEmailAddress);
            Assert.Equal(new DateTime(2021, 3, 5, 9, 0, 0), msg.DeliveryTime);
            var eml = ReadEml(msg);
            Assert.Equal("Bob Roe@O=Acme, Carol Poe@O=Acme", eml.Headers["To"]);
            Assert.Contains("<tr style = 'background-color:#12;'><td style='width:2in;'><div>Monday</div></td><td style='width:3in;'><div>Bob</div></td></tr>", eml.HtmlBody);
            Assert.StartsWith("<BODY><table>", eml.HtmlBody);
            Assert.DoesNotContain("xmlns", eml.HtmlBody);
        }

        [Fact]
        public void ContactSurvivesMsgWithNamesPhonesAndEmail()
        {
            NotesDocument doc = Sample("names.nsf", "Contacts").GetFirstDocument();
            MapiContact contact = (MapiContact)nsf.ToMapiContact(doc).ToMapiMessageItem();
            MapiContact item = nsf.ToMapiContactItem(doc);
            foreach (MapiContact c in new[] { contact, item })
            {
                Assert.Equal("Ann", c.NameInfo.DisplayName);
                Assert.Equal("Lee", c.NameInfo.Surname);
                Assert.Equal("Acme", c.ProfessionalInfo.CompanyName);
                Assert.Equal("+1 555 0100", c.Telephones.BusinessTelephoneNumber);
                Assert.Equal("+1 555 0101", c.Telephones.MobileTelephoneNumber);
                Assert.Equal("ann.lee@example.com", c.ElectronicAddresses.Email1.EmailAddress);
                Assert.Equal("Springfield", c.PhysicalAddresses.WorkAddress.City);
                Assert.Equal("Met at the 2020 fair.", c.Body.Trim());
            }

            NotesDocument named = Doc(Item("FirstName", "Cy") + Item("Nickname", "Ceej") + Item("LastName", "Dunn") + Item("Shortname", "cdunn") + Item("MiddleName", "Jo"));
            foreach (MapiContact c in new[] { (MapiContact)nsf.ToMapiContact(named).ToMapiMessageItem(), nsf.ToMapiContactItem(named) })
            {
                Assert.Equal("Ceej", c.NameInfo.Nickname);
                Assert.Equal("Dunn", c.NameInfo.Surname);
                Assert.Equal("Jo", c.NameInfo.MiddleName);
                Assert.Null(c.ElectronicAddresses.Email3.EmailAddress);
            }
        }

        [Fact]
        public void CalendarTypesPickTheirItemKind()
        {
            string common = Item("Subject", "Review") + Item("StartDateTime", "2021-03-10T09:00:00", "datetime") + Item("EndDateTime", "2021-03-10T10:00:00", "datetime");
            MapiCalendar allDay = nsf.ToMapiCalendarItem(Doc(common + Item("AppointmentType", "2")));
            Assert.True(allDay.IsAllDay);
            Assert.Equal("IPTYPEEVENT", allDay.Body);
            Assert.Equal("IPTYPEANCHOR", nsf.ToMapiCalendarItem(Doc(common + Item("AppointmentType", "7"))).Body);
            MapiCalendar meeting = nsf.ToMapiCalendarItem(Doc(common + Item("AppointmentType", "3") + Item("From", "CN=Ann Lee/O=Acme") + Item("SendTo", "CN=Bob Roe/O=Acme") + Item("RequiredAttendees", "CN=Bob Roe/O=Acme") + Item("Categories", "Work")));
            Assert.Equal("IPTYPEMEETING", meeting.Body);
            Assert.Equal(new[] { "Work" }, meeting.Categories);
            Storage.Message msg = ReadMsg(p => meeting.Save(p, Aspose.Email.Calendar.AppointmentSaveFormat.Msg));
            Assert.Equal("Ann Lee O=Acme", msg.Sender.DisplayName);
            Assert.Equal("Bob Roe O=Acme", msg.Recipients.Single().Email);
            Assert.Equal(new DateTime(2021, 3, 10, 9, 0, 0).ToUniversalTime(), msg.Appointment.Start.Value.UtcDateTime);

            MapiMessage converted = nsf.ToMapiCalendar(Doc(common + Item("AppointmentType", "3") + Item("From", "CN=Ann Lee/OU=Sales/O=Acme") + Item("Location", "Room 2")));
            Assert.Equal("Ann Lee@Acme", converted.SenderEmailAddress);
            MapiCalendar calendar = (MapiCalendar)converted.ToMapiMessageItem();
            Assert.Equal("Room 2", calendar.Location);
            Assert.Equal("Appointment", calendar.Body.Trim());

            MapiMessage allDayEntry = nsf.ToMapiCalendar(Doc(common + Item("AppointmentType", "2") + Item("From", "lea@harbour.test")));
            Assert.Equal("lea@harbour.test", ReadMsg(p => allDayEntry.Save(p, Aspose.Email.SaveOptions.DefaultMsg)).Sender.Email);

            NotesDocument undated = Doc(Item("Subject", "Someday") + Item("AppointmentType", "0"));
            Assert.Equal(default(DateTime), nsf.ToMapiCalendarItem(undated).StartDate);
        }

        [Fact]
        public void ToCalendarFailsOnTheHiddenItemNames()
        {
            Assert.Throws<NotSupportedException>(() => nsf.ToCalendar(Sample("mail.nsf", "Calendar").GetFirstDocument()));
        }

        [Fact]
        public void NoteSavesAsStickyNoteWithSubjectBodyAndDate()
        {
            NotesView notes = Sample("notebook.nsf", "Notes");
            NotesDocument doc = notes.GetNextDocument(notes.GetFirstDocument());
            Storage.Message msg = ReadMsg(p => nsf.ToMapiNote(doc).Save(p, Aspose.Email.SaveOptions.DefaultMsg));
            Assert.Equal(MessageType.StickyNote, msg.Type);
            Assert.Equal("Ideas", msg.Subject);
            Assert.Equal("Paint the fence.", msg.BodyText.Trim());
            Assert.Equal(new DateTime(2021, 2, 3, 7, 30, 0).ToUniversalTime(), msg.CreationTime.Value.UtcDateTime);
            Assert.Equal(new[] { "Home" }, nsf.ToMapiNoteItem(doc).Categories);
        }

        [Fact]
        public void TaskSavesAsTaskWithSubjectBodyAndDates()
        {
            NotesDocument doc = Sample("mail.nsf", "To do's").GetFirstDocument();
            Storage.Message msg = ReadMsg(p => nsf.ToMapiTask(doc).Save(p, Aspose.Email.SaveOptions.DefaultMsg));
            Assert.Equal(MessageType.Task, msg.Type);
            Assert.Equal("Send the figures", msg.Subject);
            Assert.Equal("Send the 2021 figures to Bob.", msg.BodyText.Trim());
            Assert.Equal(new DateTime(2021, 3, 8, 9, 0, 0).ToUniversalTime(), msg.Task.StartDate.Value.UtcDateTime);
            Assert.Equal(new DateTime(2021, 3, 12, 17, 0, 0).ToUniversalTime(), msg.Task.DueDate.Value.UtcDateTime);
            Assert.Equal(new[] { "Finance" }, nsf.ToMapiTaskItem(doc).Categories);
        }

        [Fact]
        public void ExchangeTaskKeepsAttachmentBytes()
        {
            var task = nsf.ToMapiETask(Doc(Item("Subject", "Report") + FileItem));
            Assert.Equal("Report", task.Subject);
            var mail = new Aspose.Email.MailMessage();
            mail.AddAttachment(task.Attachments.Single());
            AssertHoldsFileItem(MapiMessage.FromMailMessage(mail));
        }

        [Fact]
        public void ItemMailFallsBackToPrincipalCcAndTheFromText()
        {
            MapiMessage msg = nsf.ToMapiMessage(Doc(Item("Subject", "x") + Item("Principal", "CN=Ann Lee/O=Acme") + Item("CC", "CN=Dan Poe/O=Acme") + Item("From", "CN=Ann Lee/O=Acme")));
            Assert.Equal("Ann Lee/O=Acme", msg.SenderEmailAddress);
            var eml = ReadEml(msg);
            Assert.Equal("Ann Lee@O=Acme", eml.Headers["To"]);
            Assert.Equal("Dan Poe@O=Acme", eml.Headers["Cc"]);
        }

        [Fact]
        public void ItemMailCarriesItsFileAttachments()
        {
            AssertHoldsFileItem(nsf.ToMapiMessage(Doc(Item("Subject", "x") + FileItem)));
        }

        [Fact]
        public void RepeatOccurrenceCountersTakeTheNextInstance()
        {
            string dates = "<item name=\"StartDateTime\"><datetimelist><datetime>2021-03-01T09:00:00</datetime><datetime>2021-03-08T09:00:00</datetime></datetimelist></item>"
                + "<item name=\"EndDateTime\"><datetimelist><datetime>2021-03-01T10:00:00</datetime><datetime>2021-03-08T10:00:00</datetime></datetimelist></item>";
            NotesDocument item = Doc(Item("Subject", "Standup") + dates + Item("AllDayEvent", "0") + Item("EnteredDates", "2021-03-01"));
            MapiCalendar first = nsf.ToMapiCalendarItem(item);
            Assert.Equal(new DateTime(2021, 3, 1, 9, 0, 0).ToUniversalTime(), first.StartDate);
            Assert.Equal(DateTimeKind.Utc, first.StartDate.Kind);
            Assert.Equal(new DateTime(2021, 3, 8, 9, 0, 0).ToUniversalTime(), nsf.ToMapiCalendarItem(item).StartDate);

            NotesDocument message = Doc(Item("Subject", "Standup") + dates + Item("CalendarDateTime", "1") + Item("DayOfWeekMask", "1"));
            Assert.Equal(new DateTime(2021, 3, 1, 10, 0, 0).ToUniversalTime(), ((MapiCalendar)nsf.ToMapiCalendar(message).ToMapiMessageItem()).EndDate);
            Assert.Equal(new DateTime(2021, 3, 8, 10, 0, 0).ToUniversalTime(), ((MapiCalendar)nsf.ToMapiCalendar(message).ToMapiMessageItem()).EndDate);
        }

        [Fact]
        public void TableColourSizeAndWidthRules()
        {
            string text = "<text><style/>v</text>";
            string table = "<notedata><table><tablecolumn/>"
                + "<tablecell bgcolor=\"1\" BORDERCOLOR=\"FFFFFF\"><body bgcolor=\"7\" size=\"12\">" + text + "</body><body size=\"1\">" + text + "</body></tablecell>"
                + "<tablecell bgcolor=\"00FF00\"><body bgcolor=\"FF\" size=\"12pt\">" + text + "</body></tablecell>"
                + "<tablecell><body BORDERCOLOR=\"ABCDEF\">" + text + "</body></tablecell></table></notedata>";
            string html = ReadEml(nsf.ToMapiMessage(Doc(Item("Subject", "t") + table + "<notedata><data>rendition-list</data></notedata><customdata/>"))).HtmlBody;
            Assert.Contains("<tr style = 'border-color:#FFFFFF;'><td style='width:0;background-color:#7;Font-Size:12;'><div>v</div></td><td style='width:0;'><div>v</div></td></tr>", html);
            Assert.Contains("</tr><tr style = 'background-color:#00FF00;'><td style='width:0;background-color:#FF;'><div>v</div></td></tr>", html);
            Assert.Contains("</tr><tr style = ''><td style='width:0;border-color:ABCDEF;'><div>v</div></td></tr></table><div>rendition-list</div></BODY>", html);
        }

        [Fact]
        public void DisplayStringGivesTheFirstValueAndEmptyForMissing()
        {
            NotesDocument doc = Doc("<item name=\"Tags\"><textlist><text>a</text><text>b</text></textlist></item>");
            Assert.Equal("", nsf.DisplayString(doc.GetItemValue("Missing")));
            Assert.Equal("", nsf.DisplayString(null));
            Assert.Equal("a", nsf.DisplayString(doc.GetItemValue("Tags")));
            Assert.Equal("b", nsf.DisplayStringByIndex(doc.GetItemValue("Tags"), 1));
        }
    }
}
