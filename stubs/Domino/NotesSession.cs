// Stand-in for Lotus Notes/Domino (the host program, not rebuilt): a database is an XML file in
// the DXL namespace whose <view> elements hold <document> elements. See README.md.
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Domino
{
    public class NotesSession
    {
        /// <summary>Kept for the callers; the stand-in stores MIME as it is either way.</summary>
        public bool ConvertMime { get; set; }

        /// <summary>Opens the XML database file at path; the server is ignored.</summary>
        public NotesDatabase GetDatabase(string server, string path, bool createOnFail)
        {
            return new NotesDatabase(path);
        }

        public NotesDXLExporter CreateDXLExporter()
        {
            return new NotesDXLExporter();
        }
    }

    public class NotesDatabase
    {
        private readonly List<NotesView> views = new List<NotesView>();

        internal NotesDatabase(string path)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.Load(path);
            foreach (XmlElement view in xml.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "view"))
            {
                views.Add(new NotesView(view));
            }
        }

        /// <summary>The views in file order.</summary>
        public object[] Views
        {
            get { return views.ToArray(); }
        }

        /// <summary>The view of that name, or null when there is none.</summary>
        public NotesView GetView(string name)
        {
            return views.FirstOrDefault(v => v.Name == name);
        }
    }

    public class NotesView
    {
        private readonly List<NotesDocument> documents;

        internal NotesView(XmlElement view)
        {
            Name = view.GetAttribute("name");
            IsCalendar = view.GetAttribute("calendar") == "true";
            documents = view.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "document").Select(e => new NotesDocument(e)).ToList();
        }

        public string Name { get; private set; }

        public bool IsCalendar { get; private set; }

        public int EntryCount
        {
            get { return documents.Count; }
        }

        public NotesDocument GetFirstDocument()
        {
            return documents.FirstOrDefault();
        }

        /// <summary>The document after doc, or null after the last.</summary>
        public NotesDocument GetNextDocument(NotesDocument doc)
        {
            int next = documents.IndexOf(doc) + 1;
            return next > 0 && next < documents.Count ? documents[next] : null;
        }
    }
}
