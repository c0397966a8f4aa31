/*
 * Parses the command line and opens each named Notes database through one Domino session. It
 * builds a TreeView with one root per database and one child per view, and tags each node with an
 * NSFInfo that names the file and the view. The tree, the session and the parsed options then go
 * to an ExportProgress dialog, which is shown modally and disposed once it closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Domino;

namespace PrineRex
{
    /// <summary>
    /// The start: builds the tree of databases and views that the export window walks, from
    /// the command line:
    /// PrineRex.exe &lt;all|selected|contacts|calendars&gt; &lt;msg|eml|rtf|mhtml&gt; &lt;naming convention&gt;
    /// &lt;destination folder&gt; &lt;database&gt;... [--folders NAME,...] [--from yyyy-MM-dd --to yyyy-MM-dd]
    /// [--exclude-all] [--logs]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("PrineRex.exe <all|selected|contacts|calendars> <msg|eml|rtf|mhtml> <naming convention> <destination folder> <database>... [--folders NAME,...] [--from yyyy-MM-dd --to yyyy-MM-dd] [--exclude-all] [--logs]");
                return;
            }
            List<string> databases = new List<string>();
            string[] folders = null;
            bool dateFilter = false, excludeAll = false, logs = false;
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            // From args[4] on, anything that is not an option is a database path. An option takes
            // the next argument as its value, so a trailing option with no value throws
            // IndexOutOfRangeException, and a date not in yyyy-MM-dd form throws FormatException.
            for (int i = 4; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--folders": folders = args[++i].Split(','); break;
                    // Either bound given alone turns the filter on while the other bound stays at
                    // DateTime.MinValue or MaxValue, so --from alone gives a range with no upper
                    // end.
                    case "--from": from = DateTime.ParseExact(args[++i], "yyyy-MM-dd", CultureInfo.InvariantCulture); dateFilter = true; break;
                    case "--to": to = DateTime.ParseExact(args[++i], "yyyy-MM-dd", CultureInfo.InvariantCulture); dateFilter = true; break;
                    case "--exclude-all": excludeAll = true; break;
                    case "--logs": logs = true; break;
                    default: databases.Add(args[i]); break;
                }
            }
            NotesSession session = new NotesSession();
            TreeView tree = new TreeView();
            foreach (string path in databases)
            {
                TreeNode root = tree.Nodes.Add(Path.GetFileName(path));
                root.Tag = new NSFInfo { File = path, Title = Path.GetFileName(path) };
                foreach (NotesView view in session.GetDatabase("", path, false).Views)
                {
                    TreeNode node = root.Nodes.Add(view.Name, view.Name);
                    node.Tag = new NSFInfo { File = path, Title = view.Name };
                    // A view starts checked when --folders is absent or lists its name. The
                    // comparison is exact and case-sensitive, and the split names are not trimmed,
                    // so "--folders Inbox, Sent" never checks a view named Sent.
                    node.Checked = folders == null || folders.Contains(view.Name);
                }
            }
            // The licence stand-in validates nothing, so the export runs in its demo mode.
            using (ExportProgress progress = new ExportProgress(session, tree, args[2], args[3], args[0], args[1], true, dateFilter, from, to, excludeAll, logs))
            {
                progress.ShowDialog();
            }
        }
    }
}
