/*
 * Runs a Notes database export on a worker thread and reports its progress in a small window. The
 * constructor stores the caller's choices and creates the output root. Load then starts
 * StartExportingThread, which picks a path by Option: contacts and calendars walk their own trees,
 * while selected and all go through ExportByFormat to one of four recursive walkers. Each walker
 * calls ExportFolder for checked nodes that have a view, and ExportFolder converts every document
 * with NSFUtility, names it by subject and naming convention, and saves it through SaveAs or
 * SaveCalendar. Control updates from the worker go through Invoke, the Pause and Abort buttons act
 * on the worker thread directly, and each log line is appended by opening and closing the log file
 * anew.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Domino;
using NordeLix;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TreeksLicensingLibrary2.EasyIntegration;

namespace PrineRex
{
    public partial class ExportProgress : Form
    {
        #region Variables
        /// <summary>
        /// Set by the caller; when true, every folder loop stops after 20 items and the progress
        /// bar maximum is capped at 20.
        /// </summary>
        private bool Demo;
        /// <summary>
        /// Set by IsNodeSelected once a checked node is found, and read in the selected branch of
        /// StartExportingThread.
        /// </summary>
        public bool IsNodesSelected { get; private set; }
        private long FileSize;
        private int SplitCount = 1;
        private Hashtable CalendarIdTable = new Hashtable();
        private PersonalStorage PST;
        private TLLInterface tlli = new TLLInterface(Properties.Resources.NSFtoMsgConverter, "YOUR_LICENSE_KEY", false);
        private NotesDatabase NSFDatabase = null;
        /// <summary>
        /// Tree built by the caller and read from the worker thread: top-level nodes are databases,
        /// and their descendants are folders whose Tag holds an NSFInfo and whose Name is passed to
        /// GetView as the view name.
        /// </summary>
        private TreeView DatabaseTree;
        /// <summary>
        /// Worker that runs StartExportingThread; it is created in Load, and the button handlers
        /// suspend, resume, abort and join it.
        /// </summary>
        private Thread ExportingThread = null;
        /// <summary>
        /// folderName and folderId are shared by the recursive walkers; each call overwrites them
        /// for its own node before it recurses, and SearchFolder matches against folderName.
        /// </summary>
        private string folderName;
        private string folderId;
        private FolderInfo Folder;
        private string DestinationPath;
        /// <summary>
        /// Expected to be eml, rtf or mhtml; any other value exports as msg, see ExportByFormat.
        /// </summary>
        private string Format;
        private string NSFFilePath;
        /// <summary>
        /// Matched exactly against the case labels in ExportFolder; an unknown value falls to the
        /// default subject-then-date name.
        /// </summary>
        private string NamingConvention;
        /// <summary>
        /// Expected to be contacts, calendars, selected or all; any other value goes straight to
        /// the completion block.
        /// </summary>
        private string Option;
        private bool SinglePST;
        /// <summary>
        /// When DateFilter is set, only dates inside DateFrom..DateTo inclusive are exported,
        /// compared by date with the time of day dropped.
        /// </summary>
        private bool DateFilter; private DateTime DateFrom; private DateTime DateTo;
        /// <summary>
        /// When true, folders titled exactly All are skipped by the walkers and by ExportFolder.
        /// </summary>
        private bool ExcludeAll;
        private bool CreateLogs;
        public string LogFilePath { get; set; }
        NotesSession Session;
        /// <summary>
        /// Converts a Notes document into the mail library's contact, calendar, note, task or
        /// message object, using the session given to the constructor.
        /// </summary>
        private NSFUtility NSF;

        //Array that contains the chars replaced in filenames
        char[] invalidFileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '^', '`', '~', '?', '\t', '\n' };
        #endregion
        /// <summary>
        /// Stores the options and prepares the output root before the form is shown; nothing is
        /// exported until Load.
        /// </summary>
        public ExportProgress(NotesSession session, TreeView tree, string nameconvention, string path, string option,
            string format, bool demo, bool datefilter, DateTime from, DateTime to, bool excludeall, bool logs)
        {
            InitializeComponent();
            Session = session;
            DatabaseTree = tree;
            NamingConvention = nameconvention;
            DestinationPath = path;
            Option = option;
            Format = format;
            Demo = demo;
            DateFilter = datefilter;
            DateFrom = from;
            DateTo = to; ExcludeAll = excludeall;
            CreateLogs = logs;
            NSF = new NSFUtility(session);
            // All output goes under a NordeLix subfolder of the chosen path, and one folder per
            // database is created beneath it later.
            DestinationPath += "\\NordeLix";
            // CreateDirectory makes any missing parent folders and returns the existing folder
            // when it is already there, so a rerun writes into the same tree.
            DirectoryInfo destination = Directory.CreateDirectory(DestinationPath);
            if (CreateLogs)
            {
                // The name embeds the current long time with colons and slashes stripped, so that
                // it is a legal file name; a time shown as 14:05:09 gives logs (140509 ).log. Runs
                // started in the same second share a file, since every writer opens it in append
                // mode.
                LogFilePath = destination.FullName + "/logs (" + DateTime.Now.ToLongTimeString().Replace(":", "").Replace("/", "") + " ).log";
            }
        }
        #region
        /// <summary>
        /// The export runs off the UI thread so the window keeps repainting; by the time Load fires
        /// the form has a handle, which the worker's Invoke calls need.
        /// </summary>
        private void ExportProgress_Load(object sender, EventArgs e)
        {
            ExportingThread = new Thread(new ThreadStart(StartExportingThread));
            ExportingThread.Start();
        }
        private void btnAbort_Click(object sender, EventArgs e)
        {
            // A paused export is resumed first, as a suspended thread cannot be aborted.
            if ((ExportingThread.ThreadState & ThreadState.Suspended) != 0)
                ExportingThread.Resume();
            // Abort raises ThreadAbortException in the worker at its current call, and the using
            // blocks it is inside still dispose their writers as it unwinds.
            ExportingThread.Abort();
            // The worker closes its log writer as it unwinds; wait for it before this handler writes to the same log.
            ExportingThread.Join();
            // This is written after Join, so it is the last line in the log.
            if (CreateLogs)
            {
                using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                    logwriter.WriteLine(DateTime.Now.ToString() + ":: Error: Aborted by User!");
            }
            Close();
        }
        /// <summary>
        /// Entry point of the worker thread. It logs a start line and then runs one branch chosen
        /// by Option. The contacts and calendars branches report their result and return on their
        /// own, while selected and all fall through to the shared completion block, which fills the
        /// bar and closes the form.
        /// </summary>
        private void StartExportingThread()
        {
            if (CreateLogs)
            {
                using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                    logwriter.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export... ]");
            }
            //
            // //    Export Contacts
            //
            if (Option == "contacts")
            {
                // Counts the address-book databases found; zero leads to the warning path.
                int nsfcount = 0;

                if (CreateLogs)
                {
                    using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                        logwriter.WriteLine(DateTime.Now.ToString() + ":: Exporting Contacts...");
                }
                foreach (TreeNode Root in DatabaseTree.Nodes)
                {
                    // A root counts as an address book when its text without .nsf contains names;
                    // for example names.nsf and oldnames.nsf both match.
                    if (Root.Text.Replace(".nsf", "").Contains("names"))
                    {
                        // One folder per matching database, named after the node text without its
                        // extension.
                        string contactpath = DestinationPath + "\\" + Path.GetFileNameWithoutExtension(Root.Text);
                        if (!Directory.Exists(contactpath))
                            Directory.CreateDirectory(contactpath);
                        // Each direct child is walked recursively by ExportContacts, which writes
                        // vCard files.
                        foreach (TreeNode Node in Root.Nodes)
                            ExportContacts(Node, contactpath);
                        nsfcount++;
                    }
                }
                if (nsfcount <= 0)
                {
                    // The try keeps a failing Invoke, such as on a closed form, from ending the
                    // thread before the finish line is logged.
                    try
                    {
                        if (CreateLogs)
                        {
                            using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                                logwriter.WriteLine(DateTime.Now + "::Error: No NSF with contacts added to the application!");
                        }
                        MessageBox.Show("No NSF with contacts added to the application!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        // Closing with DialogResult None lets the caller tell this outcome apart
                        // from a completed export.
                        this.Invoke((MethodInvoker)(() => { DialogResult = DialogResult.None; Close(); }));
                    }
                    catch (Exception)
                    { }
                    if (CreateLogs)
                    {
                        using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                            logwriter.WriteLine(DateTime.Now + "::Exporting Contacts Finished!");
                    }
                    return;
                }
                if (CreateLogs)
                {
                    using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                        logwriter.WriteLine(DateTime.Now + "::Exporting Contacts Finished!");
                }
                // Setting DialogResult on a form shown with ShowDialog closes it, so the window
                // ends here without running the completion block below.
                this.Invoke((MethodInvoker)(() => DialogResult = DialogResult.OK));
                return;
            }
            //
            // //    Export calendar
            //
            else if (Option == "calendars")
            {
                // Counts the calendar nodes exported across all databases.
                int nsfcount = 0;

                if (CreateLogs)
                {
                    using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                        logwriter.WriteLine(DateTime.Now + ":: Exporting Calendar...");
                }
                foreach (TreeNode Root in DatabaseTree.Nodes)
                {
                    foreach (TreeNode Node in Root.Nodes)
                    {
                        // Only direct children of each root are checked, and a node is treated as
                        // a calendar when its text contains Calendar, case sensitive.
                        if (Node.Text.Contains("Calendar"))
                        {
                            NSFInfo rootInfo = (NSFInfo)Root.Tag;
                            // Unlike the contacts branch, the folder is named from the file stored
                            // in the root's NSFInfo, not from the node text.
                            string CalendarFolder = DestinationPath + "\\" + Path.GetFileNameWithoutExtension(rootInfo.File);
                            if (!Directory.Exists(CalendarFolder))
                                Directory.CreateDirectory(CalendarFolder);

                            ExportCalendar(Node, CalendarFolder);
                            nsfcount++;
                        }
                    }
                }
                // No calendar node was found in any database, so the user is warned and the form
                // closes without a result.
                if (nsfcount <= 0)
                {
                    if (CreateLogs)
                    {
                        using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                            logwriter.WriteLine(DateTime.Now + "::Error: No NSF with Calendar added to the application!");
                    }
                    MessageBox.Show("No NSF with Calendar added to the application!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    this.Invoke((MethodInvoker)(() => { DialogResult = DialogResult.None; Close(); }));
                    return;
                }
                if (CreateLogs)
                {
                    using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                        logwriter.WriteLine(DateTime.Now + "::Exporting Calendar Finished!");
                }
                // As in the contacts branch, setting the result ends the dialog here.
                this.Invoke((MethodInvoker)(() => DialogResult = DialogResult.OK));
                return;
            }
            //
            // // Export selected folders
            //
            else if (Option == "selected")
            {
                if (CreateLogs)
                {
                    using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                        logwriter.WriteLine(DateTime.Now.ToString() + "::Exporting selected folders!");
                }
                this.Invoke((MethodInvoker)(() =>
            {
                ProgressExport.Value = 1;
                labelProgress.Text = "[ Starting Export ....]";
            }));
                if (CreateLogs)
                {
                    using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                        logwriter.WriteLine(DateTime.Now.ToString() + "::[ Starting Export to MSG ....]");

                }
                this.Invoke((MethodInvoker)(() =>
                {
                    ProgressExport.Value = 1;
                    labelProgress.Text = "[ Starting Export to MSG ....]";
                }));
                // Each root gets its own folder, even when none of its nodes ends up exported.
                foreach (TreeNode Root in DatabaseTree.Nodes)
                {
                    string rootFolder = DestinationPath + "\\" + Path.GetFileNameWithoutExtension(Root.Text);
                    Directory.CreateDirectory(rootFolder);

                    foreach (TreeNode Node in Root.Nodes)
                    {
                        // IsNodeSelected only ever sets the flag, so once any child of any root
                        // holds a checked node, every later child is passed on as well; the
                        // walkers still skip unchecked nodes themselves.
                        IsNodeSelected(Node);
                        if (IsNodesSelected)
                            ExportByFormat(Node, rootFolder);
                    }
                }
            }
            else if (Option == "all")
            {

                // Every child is handed to ExportByFormat, but the walkers write only nodes whose
                // check box is set, so this branch also follows the tree's checks.
                foreach (TreeNode Root in DatabaseTree.Nodes)
                {
                    string allitemFolder = DestinationPath + "\\" + Path.GetFileNameWithoutExtension(Root.Text);
                    Directory.CreateDirectory(allitemFolder);
                    foreach (TreeNode Node in Root.Nodes)
                        ExportByFormat(Node, allitemFolder);
                }
            }
            // The try swallows the exception Invoke throws when the form is already closed, so the
            // thread ends quietly.
            try
            {
                if (CreateLogs)
                {
                    using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                        logwriter.WriteLine(DateTime.Now.ToString() + "::[ Export Completed! ]");
                }
                this.Invoke((MethodInvoker)(() =>
            {
                labelProgress.Text = "[ Export Completed! ]";
                // The bar is filled before the close so the last frame shows completion.
                ProgressExport.Value = ProgressExport.Maximum;
                DialogResult = DialogResult.OK;
                Close();
            }));
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Walks a contact node and writes each document of its view as a vCard under path/Title/.
        /// Nodes titled Folders or To do's act as containers: their own view is not read, and their
        /// children are walked instead. Any other node has its view exported first, and then its
        /// children are walked into the same new folder.
        /// </summary>
        private void ExportContacts(TreeNode Node, string path)
        {
            int folderitemscount = 0;
            NSFInfo nodeInfo = (NSFInfo)Node.Tag;
            string folderName = nodeInfo.Title;
            // The trailing slash matters, because SaveContacts appends the display name directly
            // to this path.
            string folderPath = path + "/" + folderName + "/";
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            if (!folderName.Equals("Folders") && !folderName.Equals("To do's") && Node.Tag != null)
            {

                // Opens the database named in the node's NSFInfo on the local machine (empty
                // server name), once for each folder visited.
                NotesDatabase db = Session.GetDatabase("", nodeInfo.File, false);
                NotesView view = db.GetView(Node.Name);
                this.Invoke((MethodInvoker)(() =>
            {
                // Demo caps the bar; for example, a view with 57 entries gives a maximum of 20,
                // matching the loop's break at 20 items.
                ProgressExport.Maximum = Demo && (view.EntryCount > 20) ? 20 : view.EntryCount;
                ProgressExport.Value = 0;
                labelProgress.Text = "[ Exporting Items Inside : " + folderName + " ]";
            }));
                #region
                if (view.EntryCount > 0)
                {
                    NotesDocument curdoc = view.GetFirstDocument();
                    while (curdoc != null)
                    {
                        try
                        {
                            //
                            // Validate Demo
                            //
                            if (Demo && folderitemscount >= 20)
                                break;
                            // Conversion or save failures fall to the catch, which logs them and
                            // moves to the next document, so one bad item does not stop the
                            // folder.
                            var message = NSF.ToMapiContact(curdoc);
                            SaveContacts(message, folderPath);
                            this.Invoke((MethodInvoker)(() =>
                            {
                                // The guard keeps Value within Maximum, since setting it higher
                                // raises an exception.
                                if (ProgressExport.Value < ProgressExport.Maximum)
                                    ProgressExport.Value++;
                            }));
                            folderitemscount++;
                            curdoc = view.GetNextDocument(curdoc);
                        }
                        catch (Exception ex)
                        {
                            if (CreateLogs)
                            {
                                using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                                    logwriter.WriteLine(DateTime.Now + ":: File Path : " + nodeInfo.File
                                    + ", Folder : " + folderName + ", Message Index : " + folderitemscount.ToString() + ", Error : " + ex.Message);
                            }
                            // Advancing here as well keeps the loop from retrying the same
                            // document forever.
                            curdoc = view.GetNextDocument(curdoc);
                        }
                    }
                    folderitemscount = 0;
                }
                #endregion
            }
            else if (Node.Nodes.Count > 0)
            {
                foreach (TreeNode childNode in Node.Nodes)
                {
                    ExportContacts(childNode, folderPath);
                }
            }
            // Folders and To do's have had their children exported above.
            if (Node.Nodes.Count > 0 && !folderName.Equals("Folders") && !folderName.Equals("To do's"))
            {
                foreach (TreeNode childNode in Node.Nodes)
                {
                    ExportContacts(childNode, folderPath);
                }
            }
        }
        /// <summary>
        /// Same walk as ExportContacts, but each document becomes a calendar item saved by
        /// SaveCalendar with a .msg extension. The file is named by its subject, and SaveCalendar
        /// also applies the date filter on the end date.
        /// </summary>
        private void ExportCalendar(TreeNode Node, string path)
        {
            int folderitemscount = 0;
            NSFInfo nodeInfo = (NSFInfo)Node.Tag;
            string folderName = nodeInfo.Title;
            string folderPath = path + "/" + folderName + "/";
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            if (!folderName.Equals("Folders") && !folderName.Equals("To do's") && Node.Tag != null)
            {
                NotesDatabase db = Session.GetDatabase("", nodeInfo.File, false);
                NotesView view = db.GetView(Node.Name);
                this.Invoke((MethodInvoker)(() =>
            {
                ProgressExport.Maximum = Demo && (view.EntryCount > 20) ? 20 : view.EntryCount;
                ProgressExport.Value = 0;
                labelProgress.Text = "[ Exporting Items Inside : " + folderName + " ]";
            }));
                #region
                if (view.EntryCount > 0)
                {
                    // Created before the loop so that the catch can read Subject even when the
                    // first conversion fails.
                    MapiCalendar calendar = new MapiCalendar();
                    NotesDocument curdoc = view.GetFirstDocument();
                    while (curdoc != null)
                    {
                        try
                        {
                            //
                            // Validate Demo
                            //
                            if (Demo && folderitemscount >= 20)
                                break;
                            // The subject is passed on uncleaned; SaveCalendar replaces the listed
                            // characters with a dash and uses (no subject) when it is empty.
                            calendar = NSF.ToCalendar(curdoc);
                            var subject = calendar.Subject;
                            SaveCalendar(calendar, folderPath, ".msg", subject);
                            this.Invoke((MethodInvoker)(() =>
                            {
                                if (ProgressExport.Value < ProgressExport.Maximum)
                                    ProgressExport.Value++;
                            }));
                            folderitemscount++;
                            curdoc = view.GetNextDocument(curdoc);
                        }
                        catch (Exception ex)
                        {
                            if (CreateLogs)
                            {
                                using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                                    logwriter.WriteLine(DateTime.Now + ":: File Path : " + nodeInfo.File
                                    + ", Folder : " + folderName + ", Message Subject: " + calendar.Subject +
                               ", Message Index : " + folderitemscount.ToString() + ", Error : " + ex.Message);
                            }
                            curdoc = view.GetNextDocument(curdoc);
                        }
                    }
                    folderitemscount = 0;
                    CalendarIdTable.Clear();
                }
                #endregion 
            }
            else if (Node.Nodes.Count > 0)
            {
                foreach (TreeNode childNode in Node.Nodes)
                {
                    ExportCalendar(childNode, folderPath);
                }
            }
            // Folders and To do's have had their children exported above.
            if (Node.Nodes.Count > 0 && !folderName.Equals("Folders") && !folderName.Equals("To do's"))
            {
                foreach (TreeNode childNode in Node.Nodes)
                {
                    ExportCalendar(childNode, folderPath);
                }
            }
        }
        /// <summary>
        /// Exports every document of one view into path. For each document it picks a converter
        /// from the file name, node text and node name, applies the date filter, and names the file
        /// by convention. The four walkers call it with their own format string. The exported and
        /// failed counts are logged at the end, even when the view was skipped.
        /// </summary>
        private void ExportFolder(NotesView view, TreeNode Node, string format, string path)
        {


            int folderitemscount = 0;
            int failedcount = 0;

            NSFInfo nodeInfo = (NSFInfo)Node.Tag;
            string folderName = nodeInfo.Title;
            // A null view or an excluded All folder writes nothing but still gets a zero-count log
            // line below.
            if (view != null && !(ExcludeAll && folderName == "All"))
            {
                if (CreateLogs)
                {
                    using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                        logwriter.WriteLine(DateTime.Now.ToString() + "::[ Creating Folder : " + folderName + " ]");
                }
                // The folder is created even when the view is empty, so empty Notes folders appear
                // in the output.
                Directory.CreateDirectory(path);
                if (view.EntryCount > 0)
                {
                    try
                    {
                        // The try ignores an Invoke failure on a closed form, and the export
                        // itself carries on.
                        this.Invoke((MethodInvoker)(() =>
                    {
                        ProgressExport.Maximum = Demo && (view.EntryCount > 20) ? 20 : view.EntryCount;
                        ProgressExport.Value = 0;
                        labelProgress.Text = "[ Exporting Items Inside : " + folderName + " ]";
                    }));
                    }
                    catch (Exception)
                    { }


                    if (CreateLogs)
                    {
                        using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                            logwriter.WriteLine(DateTime.Now.ToString() + "::[ Exporting Items Inside : " + folderName + " ]");
                    }
                    // Both objects are created before the loop so that the subject choice and the
                    // catch always have an object to read.
                    MapiCalendar calendar = new MapiCalendar();
                    MapiMessage message = new MapiMessage();
                    NotesDocument curdoc = view.GetFirstDocument();
                    while (curdoc != null)
                    {
                        try
                        {
                            //
                            // Validate Demo
                            //
                            if (Demo && folderitemscount >= 20)
                                break;

                            // The converter is chosen in this order: a file name containing names
                            // gives contacts, node text containing Calendar gives calendar items,
                            // a file name containing notebook gives notes, a node name containing
                            // To do's gives tasks, and anything else is mail. The first match
                            // wins, so a Calendar node inside names.nsf is still read as contacts.
                            if (nodeInfo.File.Contains("names"))
                            {
                                message = NSF.ToMapiContact(curdoc);

                            }
                            else if (Node.Text.Contains("Calendar"))
                            {
                                calendar = NSF.ToCalendar(curdoc);


                            }
                            else if (nodeInfo.File.Contains("notebook"))
                            {

                                message = NSF.ToMapiNote(curdoc);
                            }
                            else if (Node.Name.Contains("To do's"))
                            {
                                message = NSF.ToMapiTask(curdoc);
                            }
                            else
                            {
                                message = NSF.ToMapiMessage(curdoc);
                            }
                            // The subject is taken from the calendar object only when the view
                            // itself is a calendar view; otherwise it is read from message.
                            var subject = view.IsCalendar ? calendar.Subject : message.Subject;
                            if (subject == "" || subject == null)
                                subject = "(no subject)";
                            else
                            {
                                // Each listed character becomes a dash, so Re: a/b turns into Re-
                                // a-b.
                                for (int index = 0; index < invalidFileNameChars.Length; index++)
                                {
                                    subject = subject.Replace(invalidFileNameChars[index], '-');
                                }
                            }
                            // The subject is cut to 25 characters after cleaning, so long subjects
                            // that share a start map to the same name, and
                            // AppendFileNumberIfExists then adds a counter.
                            subject = subject.Length > 25 ? subject.Substring(0, 25) : subject;
                            this.Invoke((MethodInvoker)(() =>
                            {
                                labelProgress.Text = "[ Exporting : " + folderName + " / " + subject + " ]";
                            }));
                            // Calendar views go to SaveCalendar, whose file extension is the
                            // chosen format while the content is saved with the appointment Msg
                            // format.
                            if (view.IsCalendar)
                            {
                                if (DateFilter)
                                {
                                    // Here the whole appointment must lie in the range: it must
                                    // start on or after DateFrom and end on or before DateTo, by
                                    // date only. SaveCalendar then checks the end date again.
                                    if ((calendar.StartDate.Date >= DateFrom.Date && calendar.EndDate.Date <= DateTo.Date))
                                        SaveCalendar(calendar, path + "/", "." + format, subject);
                                    else
                                    {
                                        // Skipped items are not counted and do not move the bar,
                                        // so the bar may stop short of full.
                                        curdoc = view.GetNextDocument(curdoc);
                                        continue;
                                    }
                                }
                                else
                                    SaveCalendar(calendar, path + "/", "." + format, subject);
                            }
                            else
                            {
                                if (DateFilter)
                                {
                                    // Messages are kept when their delivery date falls in
                                    // DateFrom..DateTo inclusive; with both set to the same day,
                                    // only that day's mail is written.
                                    if (!(message.DeliveryTime.Date >= DateFrom.Date && message.DeliveryTime.Date <= DateTo.Date))
                                    {
                                        curdoc = view.GetNextDocument(curdoc);
                                        continue;
                                    }
                                }
                                // Format s gives yyyy-MM-ddTHH:mm:ss, so its first 10 characters
                                // are the ISO date. Format d follows the current culture, and its
                                // slashes are turned into dashes. The final Replace turns any
                                // colon left in the name into a dash.
                                switch (NamingConvention)
                                {
                                    //
                                    // Subject
                                    case "Subject":
                                        SaveAs(message, path + "/" + subject, format);
                                        break;
                                    //
                                    // Subject + Date
                                    case "Subject+Date(YYYY-MM-DD)":
                                        SaveAs(message, path + "/" + (subject + " " + "(" + message.DeliveryTime.ToString("s").Substring(0, 10) + ")").Replace(":", "-"), format);
                                        break;
                                    case "Subject+Date(DD-MM-YYYY)":
                                        SaveAs(message, path + "/" + (subject + " " + "(" + message.DeliveryTime.ToString("d").Replace('/', '-') + ")").Replace(":", "-"), format);
                                        break;
                                    //
                                    // Date + Subject
                                    case "Date(YYYY-MM-DD)+Subject":
                                        // The leading space before the date ends up at the start
                                        // of the file name.
                                        SaveAs(message, path + "/" + (" " + "(" + message.DeliveryTime.ToString("s").Substring(0, 10) + ") " + subject).Replace(":", "-"), format);
                                        break;
                                    //
                                    // From + Subject + Date
                                    case "From+Subject+Date(DD-MM-YYYY)":

                                        // In the sender address, each \OU= sequence is turned into
                                        // an underscore before the address is used in the name.
                                        SaveAs(message, path + "/" + (message.SenderEmailAddress.Replace(@"\OU=", "_")
                                            + "-" + subject + " " + "(" + message.DeliveryTime.ToString("d").Replace('/', '-') + ")").Replace(":", "-"), format);
                                        break;
                                    case "From+Subject+Date(YYYY-MM-DD)":

                                        SaveAs(message, path + "/" + (message.SenderEmailAddress.Replace(@"\OU=", "_") + "-" +
                                          subject + " " + "(" + message.DeliveryTime.ToString("s").Substring(0, 10) + ")").Replace(":", "-"), format);
                                        break;
                                    //
                                    // Date + From + Subject
                                    case "Date(DD-MM-YYYY)+From+Subject":
                                        SaveAs(message, path + "/" + (" " + "(" + message.DeliveryTime.ToString("d").Replace('/', '-') + ") "
                                        + message.SenderEmailAddress.Replace(@"\OU=", "_") + "-" + subject).Replace(":", "-"), format);
                                        break;
                                    case "Date(YYYY-MM-DD)+From+Subject":
                                        SaveAs(message, path + "/" + (" " + "(" + message.DeliveryTime.ToString("s").Substring(0, 10) + ") "
                                            + message.SenderEmailAddress.Replace(@"\OU=", "_") + subject).Replace(":", "-"), format);
                                        break;
                                    // Any unmatched convention uses the subject followed by the
                                    // culture's short date.
                                    default:
                                        SaveAs(message, path + "/" + (subject + " " + "(" + message.DeliveryTime.ToString("d").Replace('/', '-') + ")").Replace(":", "-"), format);
                                        break;
                                }
                            }

                            this.Invoke((MethodInvoker)(() =>
                            {
                                if (ProgressExport.Value < ProgressExport.Maximum)
                                    ProgressExport.Value++;
                            }));
                            folderitemscount++;
                            curdoc = view.GetNextDocument(curdoc);
                        }
                        catch (Exception ex)
                        {
                            // The failure is counted for the summary line, and the loop moves on.
                            failedcount++;

                            if (CreateLogs)
                            {
                                using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                                    logwriter.WriteLine(DateTime.Now.ToString() + ":: File Path : " + nodeInfo.File + ", Folder : "
                                        + folderName + ", Message Subject: " + message.Subject + ", Message Index : " + folderitemscount.ToString() + ", Error : " + ex.Message);
                            }
                            curdoc = view.GetNextDocument(curdoc);
                        }
                    }
                    CalendarIdTable.Clear();
                    this.Invoke((MethodInvoker)(() =>
                {
                    // The bar is reset after each view, so the next folder starts at zero.
                    ProgressExport.Value = 0;
                }));
                }
            }

            // This line is written for every call, including views that were null, excluded or
            // empty.
            if (CreateLogs)
            {
                using (StreamWriter logwriter = new StreamWriter(LogFilePath, true))
                    logwriter.WriteLine(DateTime.Now.ToString() + ":: File Path : " + nodeInfo.File + ", Folder : "
                        + folderName + ", Items: Exported Successfuly = " + folderitemscount.ToString() + ", Failed = " + failedcount.ToString());
            }
        }
        /// <summary>
        /// Maps Format to a walker. The walkers differ only in the format string they give
        /// ExportFolder, and ExportMsg is the only one that logs folder creation.
        /// </summary>
        private void ExportByFormat(TreeNode Node, string path)
        {
            switch (Format)
            {
                case "eml": ExportEml(Node, path); break;
                case "rtf": ExportRtf(Node, path); break;
                case "mhtml": ExportMhtml(Node, path); break;
                default: ExportMsg(Node, path); break;
            }
        }
        /// <summary>
        /// Recursive walk for msg output. A checked node that is not an excluded All folder gets a
        /// subfolder named by its title; if the node has a view name, that view is exported into
        /// the subfolder, and its children are walked inside it. An unchecked node writes nothing
        /// and walks its children with the same path, so a checked child of an unchecked parent
        /// lands directly in the grandparent's folder.
        /// </summary>
        private void ExportMsg(TreeNode Node, string path)
        {
            NSFInfo nodeInfo = (NSFInfo)Node.Tag;
            folderName = nodeInfo.Title;
            if (Node.Checked && !(ExcludeAll && folderName == "All"))
            {
                string newpath = path + "/" + folderName;

                // Tag != (object)"" compares references, not text. A node with a Name gets its
                // view exported; otherwise folderId is cleared and only the folder is created.
                if (Node.Tag != null && Node.Name != null && Node.Tag != (object)"")
                {
                    folderId = Node.Name;
                }
                else { folderId = null; this.Invoke((MethodInvoker)(() => labelProgress.Text = "[ Creating Folder : " + folderName + " ]")); if (CreateLogs) { using (StreamWriter logwriter = new StreamWriter(LogFilePath, true)) logwriter.WriteLine(DateTime.Now.ToString() + "::[ Creating Folder : " + folderName + " ]"); } if (!Directory.Exists(newpath)) Directory.CreateDirectory(newpath); }

                // folderId is a shared field, read here before the recursion below overwrites it.
                if (folderId != null && folderId != "")
                {
                    // NSFDatabase is reassigned for each node from the file in that node's
                    // NSFInfo.
                    NSFDatabase = Session.GetDatabase("", nodeInfo.File, false);
                    ExportFolder(NSFDatabase.GetView(folderId), Node, "msg", newpath);
                    if (Node.Nodes.Count > 0)
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            ExportMsg(childNode, newpath);
                        }
                }
                else
                {
                    if (Node.Nodes.Count > 0)
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            ExportMsg(childNode, newpath);
                        }
                }
            }
            else
            {
                if (Node.Nodes.Count > 0)
                    foreach (TreeNode childNode in Node.Nodes)
                    {
                        ExportMsg(childNode, path);
                    }
            }
        }
        /// <summary>
        /// Same walk as ExportMsg with eml output, except that folder creation is not logged.
        /// </summary>
        private void ExportEml(TreeNode Node, string path)
        {
            NSFInfo nodeInfo = (NSFInfo)Node.Tag;
            folderName = nodeInfo.Title;
            if (Node.Checked && !(ExcludeAll && folderName == "All"))
            {
                string newpath = path + "/" + folderName;

                if (Node.Tag != null && Node.Name != null && Node.Tag != (object)"")
                {
                    folderId = Node.Name;
                }
                else { folderId = null; this.Invoke((MethodInvoker)(() => labelProgress.Text = "[ Creating Folder : " + folderName + " ]")); if (!Directory.Exists(newpath)) Directory.CreateDirectory(newpath); }

                if (folderId != null && folderId != "")
                {
                    NSFDatabase = Session.GetDatabase("", nodeInfo.File, false);
                    ExportFolder(NSFDatabase.GetView(folderId), Node, "eml", newpath);
                    if (Node.Nodes.Count > 0)
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            ExportEml(childNode, newpath);
                        }
                }
                else
                {
                    if (Node.Nodes.Count > 0)
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            ExportEml(childNode, newpath);
                        }
                }
            }
            else
            {
                if (Node.Nodes.Count > 0)
                    foreach (TreeNode childNode in Node.Nodes)
                    {
                        ExportEml(childNode, path);
                    }
            }
        }
        /// <summary>
        /// Same walk as ExportMsg, handing rtf to ExportFolder, where SaveAs writes only the
        /// message body text.
        /// </summary>
        private void ExportRtf(TreeNode Node, string path)
        {
            NSFInfo nodeInfo = (NSFInfo)Node.Tag;
            folderName = nodeInfo.Title;
            if (Node.Checked && !(ExcludeAll && folderName == "All"))
            {
                string newpath = path + "/" + folderName;

                if (Node.Tag != null && Node.Name != null && Node.Tag != (object)"")
                {
                    folderId = Node.Name;
                }
                else { folderId = null; this.Invoke((MethodInvoker)(() => labelProgress.Text = "[ Creating Folder : " + folderName + " ]")); if (!Directory.Exists(newpath)) Directory.CreateDirectory(newpath); }

                if (folderId != null && folderId != "")
                {
                    NSFDatabase = Session.GetDatabase("", nodeInfo.File, false);
                    ExportFolder(NSFDatabase.GetView(folderId), Node, "rtf", newpath);
                    if (Node.Nodes.Count > 0)
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            ExportRtf(childNode, newpath);
                        }
                }
                else
                {
                    if (Node.Nodes.Count > 0)
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            ExportRtf(childNode, newpath);
                        }
                }
            }
            else
            {
                if (Node.Nodes.Count > 0)
                    foreach (TreeNode childNode in Node.Nodes)
                    {
                        ExportRtf(childNode, path);
                    }
            }
        }
        /// <summary>
        /// Same walk as ExportMsg, with mhtml output through the mail library's default MHTML save
        /// options.
        /// </summary>
        private void ExportMhtml(TreeNode Node, string path)
        {
            NSFInfo nodeInfo = (NSFInfo)Node.Tag;
            folderName = nodeInfo.Title;
            if (Node.Checked && !(ExcludeAll && folderName == "All"))
            {
                string newpath = path + "/" + folderName;

                if (Node.Tag != null && Node.Name != null && Node.Tag != (object)"")
                {
                    folderId = Node.Name;
                }
                else { folderId = null; this.Invoke((MethodInvoker)(() => labelProgress.Text = "[ Creating Folder : " + folderName + " ]")); if (!Directory.Exists(newpath)) Directory.CreateDirectory(newpath); }

                if (folderId != null && folderId != "")
                {
                    NSFDatabase = Session.GetDatabase("", nodeInfo.File, false);
                    ExportFolder(NSFDatabase.GetView(folderId), Node, "mhtml", newpath);
                    if (Node.Nodes.Count > 0)
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            ExportMhtml(childNode, newpath);
                        }
                }
                else
                {
                    if (Node.Nodes.Count > 0)
                        foreach (TreeNode childNode in Node.Nodes)
                        {
                            ExportMhtml(childNode, newpath);
                        }
                }
            }
            else
            {
                if (Node.Nodes.Count > 0)
                    foreach (TreeNode childNode in Node.Nodes)
                    {
                        ExportMhtml(childNode, path);
                    }
            }
        }
        /// <summary>
        /// Saves a converted message as path plus the extension for Format, with a counter added
        /// when the name is taken. rtf is the only format written by hand: the Body text goes into
        /// a new file. Unknown formats save as eml.
        /// </summary>
        private void SaveAs(MapiMessage Msg, string path, string Format)
        {
            switch (Format)
            {
                case "emlx":
                    Msg.Save(AppendFileNumberIfExists(path + ".emlx", ".emlx"), new Aspose.Email.EmlSaveOptions(Aspose.Email.MailMessageSaveType.EmlxFormat)); break;
                case "eml":
                    Msg.Save(AppendFileNumberIfExists(path + ".eml", ".eml"), Aspose.Email.SaveOptions.DefaultEml); break;
                case "msg":
                    Msg.Save(AppendFileNumberIfExists(path + ".msg", ".msg"), Aspose.Email.SaveOptions.DefaultMsg); break;
                case "html":
                    Msg.Save(AppendFileNumberIfExists(path + ".html", ".html"), Aspose.Email.SaveOptions.DefaultHtml); break;
                case "mhtml":
                    Msg.Save(AppendFileNumberIfExists(path + ".mhtml", ".mhtml"), Aspose.Email.SaveOptions.DefaultMhtml); break;
                case "rtf":
                    // FileMode.Create replaces any existing file, but AppendFileNumberIfExists has
                    // already returned a name that was free at the time of the check.
                    StreamWriter rtfWriter = new StreamWriter(new FileStream(AppendFileNumberIfExists(path + ".rtf", ".rtf"), FileMode.Create));
                    rtfWriter.Write(Msg.Body);
                    rtfWriter.Close();
                    break;
                default:
                    Msg.Save(AppendFileNumberIfExists(path + ".eml", ".eml"), Aspose.Email.SaveOptions.DefaultEml); break;

            }
        }
        /// <summary>
        /// Same mapping for the library's MailMessage type, except that there is no emlx case and
        /// an unknown format saves as msg.
        /// </summary>
        private void SaveAs(Aspose.Email.MailMessage Msg, string path, string format)
        {
            switch (format)
            {
                case "msg":
                    Msg.Save(AppendFileNumberIfExists(path + ".msg", ".msg"), Aspose.Email.SaveOptions.DefaultMsg); break;
                case "eml":
                    Msg.Save(AppendFileNumberIfExists(path + ".eml", ".eml"), Aspose.Email.SaveOptions.DefaultEml); break;
                case "html":
                    Msg.Save(AppendFileNumberIfExists(path + ".html", ".html"), Aspose.Email.SaveOptions.DefaultHtml); break;
                case "mhtml":
                    Msg.Save(AppendFileNumberIfExists(path + ".mhtml", ".mhtml"), Aspose.Email.SaveOptions.DefaultMhtml); break;
                case "rtf":
                    StreamWriter rtfWriter = new StreamWriter(new FileStream(AppendFileNumberIfExists(path + ".rtf", ".rtf"), FileMode.Create));
                    rtfWriter.Write(Msg.Body);
                    rtfWriter.Close();
                    break;
                default:
                    Msg.Save(AppendFileNumberIfExists(path + ".msg", ".msg"), Aspose.Email.SaveOptions.DefaultMsg); break;
            }
        }

        /// <summary>
        /// The file is named path plus the display name with pipes removed plus .vcf, so path must
        /// end with a separator. AppendFileNumberIfExists is not used here, so the names are not
        /// made unique.
        /// </summary>
        private void SaveContacts(MapiMessage message, string path)
        {
            var contacts = (MapiContact)message.ToMapiMessageItem();
            contacts.Save(path + contacts.NameInfo.DisplayName.Replace("|", "") + ".vcf", Aspose.Email.Mapi.ContactSaveFormat.VCard);
        }
        /// <summary>
        /// Cleans the subject the same way ExportFolder does, then saves only when no date filter
        /// is set or when the end date falls in DateFrom..DateTo. The extension passed in is used
        /// only for the file name.
        /// </summary>
        private void SaveCalendar(MapiCalendar calendar, string path, string format, string sub)
        {
            string subj = sub;
            if (subj == "" || subj == null)
                subj = "(no subject)";
            else
            {
                for (int index = 0; index < invalidFileNameChars.Length; index++)
                {
                    subj = subj.Replace(invalidFileNameChars[index], '-');
                }
            }

            if (DateFilter)
            {
                if (calendar.EndDate.Date >= DateFrom.Date && calendar.EndDate.Date <= DateTo.Date)
                    calendar.Save(AppendFileNumberIfExists(path + subj + format, format), Aspose.Email.Calendar.AppointmentSaveFormat.Msg);
            }
            else
                calendar.Save(AppendFileNumberIfExists(path + subj + format, format), Aspose.Email.Calendar.AppointmentSaveFormat.Msg);

        }
        /// <summary>
        /// Returns a free path. The name is cut to 100 characters, and if that file exists, a
        /// counter in parentheses is added and raised until no file has that name. For example, if
        /// Report.msg is taken the result is Report (1).msg, then Report (2).msg. A name already
        /// ending in (3), such as Report (3).msg, is continued: the (3) is removed and counting
        /// starts at 4, giving Report (4).msg with no extra space added.
        /// </summary>
        private string AppendFileNumberIfExists(string file, string ext)
        {
            string directoryname = Path.GetDirectoryName(file);


            string fileName = Path.GetFileNameWithoutExtension(file);
            // The limit applies to the name without its extension, so the folder path and
            // extension add to the final length.
            fileName = fileName.Length > 100 ? fileName.Substring(0, 100) : fileName;
            file = directoryname + "/" + fileName + ext;
            if (File.Exists(file))
            {
                string extension = string.Empty;
                // An empty ext falls back to the extension already in file.
                if (ext == string.Empty)
                    extension = Path.GetExtension(file);
                else
                    extension = ext;
                int count = 0;

                // Matches a number in parentheses at the very end of the name, such as (12).
                var regex = new System.Text.RegularExpressions.Regex(@"\(([0-9]+)\)$");
                System.Text.RegularExpressions.Match match = regex.Match(fileName);
                string space = " ";
                if (match.Success)
                {
                    space = string.Empty;
                    string number = match.Groups[1].Captures[0].Value;
                    count = int.Parse(number);
                    fileName = fileName.Replace("(" + number + ")", "");
                }
                do
                {
                    ++count;
                    // Builds name, optional space, counter in parentheses, then extension, for
                    // example Report, a space, (1) and .msg.
                    file = Path.Combine(directoryname, string.Format("{0}{3}({1}){2}", fileName, count, extension, space));
                } while (File.Exists(file)); // this is slow. every time we do this
                // we do a linear search on the number of files already created
                // so if we about to create 10 files, we do the linear search
                // 10 times (might be slow.... might now be)
            }
            return file;
        }
        private void ProgressExport_Click(object sender, EventArgs e)
        {

        }
        private void labelProgress_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Depth-first search through the folder's subfolders for one whose display name equals the
        /// shared folderName. A match is stored in Folder and its own subfolders are not searched,
        /// and a later match overwrites an earlier one.
        /// </summary>
        private void SearchFolder(FolderInfo folderInfo)
        {
            if (folderInfo.HasSubFolders)
            {
                foreach (FolderInfo subFolder in folderInfo.GetSubFolders())
                {
                    if (subFolder.DisplayName == folderName)
                    {
                        Folder = subFolder;
                    }
                    else
                        SearchFolder(subFolder);
                }
            }
        }
        /// <summary>
        /// Sets IsNodesSelected when Node or any descendant is checked, and the recursion stops at
        /// the first checked node on each branch. The flag is never set back to false here, so it
        /// stays true after the first hit.
        /// </summary>
        private void IsNodeSelected(TreeNode Node)
        {
            if (Node.Checked)
            {
                IsNodesSelected = true;
                return;
            }
            if (Node.Nodes.Count > 0)
            {
                foreach (TreeNode node in Node.Nodes)
                {
                    IsNodeSelected(node);
                }
            }
        }
        /// <summary>
        /// Hover swaps the button's two colors, and MouseLeave restores the colors set in
        /// InitializeComponent.
        /// </summary>
        private void btnPause_MouseEnter(object sender, EventArgs e)
        {
            btnPause.BackColor = Color.FromArgb(67, 130, 197);
            btnPause.ForeColor = Color.White;
        }
        private void btnPause_MouseLeave(object sender, EventArgs e)
        {
            btnPause.BackColor = Color.White;
            btnPause.ForeColor = Color.FromArgb(67, 130, 197);
        }
        /// <summary>
        /// The same hover color swap as the Pause button, for Abort.
        /// </summary>
        private void btnAbort_MouseEnter(object sender, EventArgs e)
        {
            btnAbort.BackColor = Color.FromArgb(67, 130, 197);
            btnAbort.ForeColor = Color.White;
        }
        private void btnAbort_MouseLeave(object sender, EventArgs e)
        {
            btnAbort.BackColor = Color.White;
            btnAbort.ForeColor = Color.FromArgb(67, 130, 197);
        }
        /// <summary>
        /// The button text holds the state: Pause suspends the worker and shows Resume, and Resume
        /// continues the worker and shows Pause again. Abort resumes a suspended worker before
        /// aborting it.
        /// </summary>
        private void btnPause_Click(object sender, EventArgs e)
        {
            if (btnPause.Text == "Pause")
            {
                btnPause.Text = "Resume";
                ExportingThread.Suspend();
            }
            else
            {
                btnPause.Text = "Pause";
                ExportingThread.Resume();
            }
        }
        #endregion
    }
}
