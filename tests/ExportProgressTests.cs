using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MsgReader.Outlook;
using PrineRex;
using Xunit;
using static Tests.TestDb;

namespace Tests
{
    /// <summary>Each test runs the program through its start, then checks the files it wrote.</summary>
    public class ExportProgressTests
    {
        private static string Mail = Path.Combine(Samples, "mail.nsf");

        /// <summary>
        /// Runs Program.Main with these arguments and a new destination folder; whileOpen is called
        /// with the open window and the output folder. Gives the output folder.
        /// </summary>
        private static string Run(Action<Form, string> whileOpen, string option, string format, string naming, params string[] rest)
        {
            string dest = TempDir();
            Thread ui = new Thread(() => Program.Main(new[] { option, format, naming, dest }.Concat(rest).ToArray()));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (whileOpen != null)
            {
                whileOpen(WaitFor(() => Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Text == "Export Progress")), Path.Combine(dest, "NordeLix"));
            }
            Assert.True(ui.Join(120000), "the export window did not close");
            return Path.Combine(dest, "NordeLix");
        }

        private static T WaitFor<T>(Func<T> found)
        {
            for (int i = 0; i < 1200; i++)
            {
                T value = found();
                if (value != null && !value.Equals(false))
                {
                    return value;
                }
                Thread.Sleep(25);
            }
            throw new TimeoutException();
        }

        private static int Count(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.msg", SearchOption.AllDirectories).Length : 0;
        }

        private static string LongDb()
        {
            return Write("long.nsf", Enumerable.Range(0, 30).SelectMany(v => new[] { "V" + v, Docs(20, i => "Item " + i) }).ToArray());
        }

        private static string[] Names(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        private static void Click(Form form, string button)
        {
            form.Invoke((MethodInvoker)(() => ((Button)form.Controls[button]).PerformClick()));
        }

        private static string Docs(int count, Func<int, string> subject)
        {
            return string.Concat(Enumerable.Range(0, count).Select(i => "<document unid=\"D" + i + "\">" + Item("Subject", subject(i)) + Item("From", "a@example.com") + Item("PostedDate", "2021-03-04T10:00:00", "datetime") + "</document>"));
        }

        [Fact]
        public void ExportsAllFoldersToMsg()
        {
            string root = Path.Combine(Run(null, "all", "msg", "Subject+Date(YYYY-MM-DD)", Mail), "mail");
            Assert.Equal(new[] { "Budget 2021 (2021-03-04).msg", "Q1- plans-ideas- -draft- (2021-03-06).msg", "Team rota (2021-03-05).msg" }, Names(Path.Combine(root, "Inbox")));
            Assert.Single(Names(Path.Combine(root, "Sent")));
            Assert.Single(Names(Path.Combine(root, "All")));
            Assert.Single(Names(Path.Combine(root, "To do's")));
            Assert.Empty(Names(Path.Combine(root, "Calendar")));
            using (Storage.Message msg = new Storage.Message(Path.Combine(root, "Inbox", "Budget 2021 (2021-03-04).msg")))
            {
                Assert.Equal("Budget 2021", msg.Subject);
                Assert.Equal("ann.lee@example.com", msg.Sender.Email);
                Assert.Contains("<b>2021</b>", msg.BodyHtml);
            }
        }

        [Fact]
        public void ExportsOnlyTheCheckedFolders()
        {
            string root = Path.Combine(Run(null, "selected", "msg", "Subject", Mail, "--folders", "Sent"), "mail");
            Assert.Equal(new[] { "Re- Budget 2021.msg" }, Names(Path.Combine(root, "Sent")));
            Assert.False(Directory.Exists(Path.Combine(root, "Inbox")));
        }

        [Theory]
        [InlineData("eml")]
        [InlineData("rtf")]
        [InlineData("mhtml")]
        public void ExportsToTheChosenFormat(string format)
        {
            string file = Path.Combine(Run(null, "all", format, "Subject", Mail, "--folders", "Inbox"), "mail", "Inbox", "Budget 2021." + format);
            if (format == "rtf")
            {
                Assert.Contains("the budget for 2021 is attached", File.ReadAllText(file));
                return;
            }
            MimeKit.MimeMessage mime = MimeKit.MimeMessage.Load(file);
            Assert.Equal("Budget 2021", mime.Subject);
            Assert.Contains("<b>2021</b>", mime.HtmlBody);
            Assert.Equal(format == "eml", mime.TextBody != null);
        }

        [Fact]
        public void ExportsNotesAndTasksAsTheirKinds()
        {
            string root = Run(null, "all", "msg", "Subject", Path.Combine(Samples, "notebook.nsf"), Mail, "--folders", "Notes,To do's");
            Assert.Equal(new[] { "Ideas.msg", "Shopping list.msg" }, Names(Path.Combine(root, "notebook", "Notes")));
            using (Storage.Message note = new Storage.Message(Path.Combine(root, "notebook", "Notes", "Ideas.msg")))
            using (Storage.Message task = new Storage.Message(Path.Combine(root, "mail", "To do's", "Send the figures.msg")))
            {
                Assert.Equal(MessageType.StickyNote, note.Type);
                Assert.Equal(MessageType.Task, task.Type);
                Assert.Equal(new DateTime(2021, 3, 12, 17, 0, 0).ToUniversalTime(), task.Task.DueDate.Value.UtcDateTime);
            }
        }

        [Fact]
        public void ExportsContactsToVCards()
        {
            string unnamed = Write("morenames.nsf", "Contacts", "<document unid=\"C1\">" + Item("LastName", "Nobody") + "</document>");
            string root = Run(null, "contacts", "msg", "Subject", Path.Combine(Samples, "names.nsf"), unnamed, "--logs");
            string folder = Path.Combine(root, "names", "Contacts");
            Assert.Equal(new[] { "Ann.vcf", "Bob.vcf" }, Names(folder));
            string log = File.ReadAllText(Directory.GetFiles(root, "*.log").Single());
            Assert.Contains("File Path : " + unnamed + ", Folder : Contacts, Message Index : 0, Error : ", log);
            Assert.Contains("::Exporting Contacts Finished!", log);
            string card = File.ReadAllText(Path.Combine(folder, "Ann.vcf"));
            Assert.StartsWith("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann\r\nN:Lee;Ann;;;", card);
            Assert.Contains("ORG:Acme\r\nTITLE:Manager\r\nTEL;TYPE=WORK,VOICE:+1 555 0100\r\nTEL;TYPE=CELL,VOICE:+1 555 0101", card);
            Assert.Contains("EMAIL;TYPE=INTERNET:ann.lee@example.com", card);
            Assert.Contains("ADR;TYPE=WORK:;;1 Main St;Springfield;;12345;USA", card);
        }

        [Theory]
        [InlineData("contacts", "No NSF with contacts added to the application!", "mail.nsf")]
        [InlineData("calendars", "No NSF with Calendar added to the application!", "names.nsf")]
        public void WarnsWhenNoFittingDatabaseIsGiven(string option, string text, string database)
        {
            string root = Run((form, output) =>
            {
                // Only a shown warning is closed, not one that is still opening or one left from an earlier run.
                Form warning = WaitFor(() => Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Text == "Warning" && f.Visible));
                warning.Invoke((MethodInvoker)(() => warning.Close()));
            }, option, "msg", "Subject", Path.Combine(Samples, database), "--logs");
            Assert.Contains(text, File.ReadAllText(Directory.GetFiles(root, "*.log").Single()));
            Assert.False(Directory.Exists(Path.Combine(root, "names")));
        }

        [Fact]
        public void DateFilterKeepsMailsWithinBothBounds()
        {
            string inbox = Path.Combine(Run(null, "all", "msg", "Subject", Mail, "--folders", "Inbox", "--from", "2021-03-05", "--to", "2021-03-06"), "mail", "Inbox");
            Assert.Equal(new[] { "Q1- plans-ideas- -draft-.msg", "Team rota.msg" }, Names(inbox));
        }

        [Fact]
        public void ExcludeAllSkipsTheFolderAll()
        {
            string root = Path.Combine(Run(null, "all", "msg", "Subject", Mail, "--exclude-all"), "mail");
            Assert.False(Directory.Exists(Path.Combine(root, "All")));
            Assert.True(Directory.Exists(Path.Combine(root, "Sent")));
        }

        [Fact]
        public void DemoModeStopsAtTwentyItemsAFolder()
        {
            string db = Write("big.nsf", "Inbox", Docs(25, i => "Item " + i));
            Assert.Equal(20, Names(Path.Combine(Run(null, "all", "msg", "Subject", db), "big", "Inbox")).Length);
        }

        [Fact]
        public void LogsEachFolderAndTheEnd()
        {
            string root = Run(null, "all", "msg", "Subject", Mail, "--logs");
            string log = File.ReadAllText(Directory.GetFiles(root, "logs (*).log").Single());
            Assert.Contains("Folder : Inbox, Items: Exported Successfuly = 3, Failed = 0", log);
            Assert.Contains("Folder : Calendar, Items: Exported Successfuly = 0, Failed = 1", log);
            Assert.Contains("::[ Export Completed! ]", log);
        }

        [Fact]
        public void NumbersDuplicateFileNames()
        {
            string db = Write("dup.nsf", "Inbox", Docs(5, i => i < 3 ? "Same" : "Note (3)"));
            Assert.Equal(new[] { "Note (3).msg", "Note (4).msg", "Same (1).msg", "Same (2).msg", "Same.msg" }, Names(Path.Combine(Run(null, "all", "msg", "Subject", db), "dup", "Inbox")));
        }

        [Theory]
        [InlineData("Subject", "Budget 2021")]
        [InlineData("Subject+Date(YYYY-MM-DD)", "Budget 2021 (2021-03-04)")]
        [InlineData("Subject+Date(DD-MM-YYYY)", "Budget 2021 ({d})")]
        [InlineData("Date(YYYY-MM-DD)+Subject", " (2021-03-04) Budget 2021")]
        [InlineData("From+Subject+Date(DD-MM-YYYY)", "ann.lee@example.com-Budget 2021 ({d})")]
        [InlineData("From+Subject+Date(YYYY-MM-DD)", "ann.lee@example.com-Budget 2021 (2021-03-04)")]
        [InlineData("Date(DD-MM-YYYY)+From+Subject", " ({d}) ann.lee@example.com-Budget 2021")]
        [InlineData("Date(YYYY-MM-DD)+From+Subject", " (2021-03-04) ann.lee@example.comBudget 2021")]
        [InlineData("Anything else", "Budget 2021 ({d})")]
        public void NamingConventionsNameTheFiles(string naming, string expected)
        {
            string name = expected.Replace("{d}", new DateTime(2021, 3, 4, 10, 15, 0).ToString("d").Replace('/', '-')) + ".msg";
            Assert.Contains(name, Names(Path.Combine(Run(null, "all", "msg", naming, Mail, "--folders", "Inbox"), "mail", "Inbox")));
        }

        [Fact]
        public void PauseHoldsTheExportUntilResume()
        {
            string root = Run((form, output) =>
            {
                WaitFor(() => Count(output) > 0);
                Click(form, "btnPause");
                Assert.Equal("Resume", form.Controls["btnPause"].Text);
                Thread.Sleep(300);
                int held = Count(output);
                Thread.Sleep(700);
                Assert.Equal(held, Count(output));
                Click(form, "btnPause");
                Assert.Equal("Pause", form.Controls["btnPause"].Text);
            }, "all", "msg", "Subject", LongDb());
            Assert.Equal(600, Count(root));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AbortStopsTheExportAndLogsIt(bool paused)
        {
            string root = Run((form, output) =>
            {
                WaitFor(() => Count(output) > 0);
                if (paused)
                {
                    Click(form, "btnPause");
                }
                Click(form, "btnAbort");
            }, "all", "msg", "Subject", LongDb(), "--logs");
            Assert.Contains(":: Error: Aborted by User!", File.ReadAllText(Directory.GetFiles(root, "*.log").Single()));
            Assert.InRange(Count(root), 1, 599);
        }
    }
}
