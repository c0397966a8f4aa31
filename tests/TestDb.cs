using System;
using System.IO;
using System.Linq;
using Domino;
using MimeKit;

namespace Tests
{
    /// <summary>Small Lotus Notes stand-in databases written from strings.</summary>
    internal static class TestDb
    {
        internal static string Samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples");

        internal static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "prinerex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a database with one view per (name, documents) pair.</summary>
        internal static string Write(string fileName, params string[] viewsAndDocs)
        {
            string xml = "<database xmlns=\"http://www.lotus.com/dxl\">";
            for (int i = 0; i < viewsAndDocs.Length; i += 2)
            {
                xml += "<view name=\"" + viewsAndDocs[i] + "\"" + (viewsAndDocs[i] == "Calendar" ? " calendar=\"true\"" : "") + ">" + viewsAndDocs[i + 1] + "</view>";
            }
            string path = Path.Combine(TempDir(), fileName);
            File.WriteAllText(path, xml + "</database>");
            return path;
        }

        /// <summary>The first document of a one-view database holding the given items.</summary>
        internal static NotesDocument Doc(string items)
        {
            return new NotesSession().GetDatabase("", Write("test.nsf", "View", "<document unid=\"U1\">" + items + "</document>"), false).GetView("View").GetFirstDocument();
        }

        internal static string Item(string name, string value, string type = "text")
        {
            return "<item name=\"" + name + "\"><" + type + ">" + value + "</" + type + "></item>";
        }

        internal static MimeMessage ReadEml(Aspose.Email.Mapi.MapiMessage message)
        {
            string path = Path.Combine(TempDir(), "m.eml");
            message.Save(path, Aspose.Email.SaveOptions.DefaultEml);
            return MimeMessage.Load(path);
        }
    }
}
