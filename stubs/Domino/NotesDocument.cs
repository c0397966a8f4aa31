// Stand-in for Lotus Notes/Domino (the host program, not rebuilt): a document is a <document>
// element of the XML database, its items are its <item> elements. See README.md.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Domino
{
    public class NotesDocument
    {
        private readonly XmlElement element;

        internal NotesDocument(XmlElement element)
        {
            this.element = element;
        }

        internal XmlElement Element
        {
            get { return element; }
        }

        public string UniversalID
        {
            get { return element.GetAttribute("unid"); }
        }

        /// <summary>The document's items, in order.</summary>
        public object[] Items
        {
            get { return element.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "item").Select(e => (object)new NotesItem(e)).ToArray(); }
        }

        /// <summary>True when the document has a $FILE item.</summary>
        public bool HasEmbedded
        {
            get { return GetFirstItem("$FILE") != null; }
        }

        /// <summary>The item's values; a missing item gives { "" }, as Notes answers.</summary>
        public object[] GetItemValue(string name)
        {
            NotesItem item = GetFirstItem(name);
            return item == null ? new object[] { "" } : item.Values;
        }

        public NotesItem GetFirstItem(string name)
        {
            return Items.Cast<NotesItem>().FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The attached file of that name, or null when missing.</summary>
        public NotesEmbeddedObject GetAttachment(string fileName)
        {
            XmlElement file = element.GetElementsByTagName("file").OfType<XmlElement>().FirstOrDefault(f => f.GetAttribute("name") == fileName);
            return file == null ? null : new NotesEmbeddedObject(fileName, file.InnerText);
        }

        /// <summary>The MIME entity stored in that item, or null unless the item holds MIME.</summary>
        public NotesMIMEEntity GetMIMEEntity(string itemName)
        {
            NotesItem item = GetFirstItem(itemName);
            XmlElement mime = item == null ? null : item.Element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "mime");
            return mime == null ? null : NotesMIMEEntity.Parse(mime.InnerText, null);
        }
    }

    public class NotesItem
    {
        private readonly XmlElement element;

        internal NotesItem(XmlElement element)
        {
            this.element = element;
        }

        internal XmlElement Element
        {
            get { return element; }
        }

        public string Name
        {
            get { return element.GetAttribute("name"); }
        }

        /// <summary>
        /// An object[], as Notes gives: text and text lists their strings, numbers a double and
        /// dates a DateTime; rich text its text; a $FILE item the names of its files.
        /// </summary>
        public object[] Values
        {
            get
            {
                XmlElement value = element.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                if (value == null)
                {
                    return new object[] { "" };
                }
                if (value.LocalName == "object")
                {
                    return value.GetElementsByTagName("file").OfType<XmlElement>().Select(f => (object)f.GetAttribute("name")).ToArray();
                }
                XmlElement[] parts = value.LocalName.EndsWith("list") ? value.ChildNodes.OfType<XmlElement>().ToArray() : new[] { value };
                return parts.Select(Convert).ToArray();
            }
        }

        /// <summary>The values as text, a list joined with ";".</summary>
        public string Text
        {
            get { return string.Join(";", Values.Select(v => v.ToString())); }
        }

        private static object Convert(XmlElement value)
        {
            switch (value.LocalName)
            {
                case "number":
                    return double.Parse(value.InnerText, CultureInfo.InvariantCulture);
                case "datetime":
                    return DateTime.Parse(value.InnerText, CultureInfo.InvariantCulture);
                default:
                    return value.InnerText;
            }
        }
    }

    public class NotesEmbeddedObject
    {
        private readonly string data;

        internal NotesEmbeddedObject(string name, string data)
        {
            Name = name;
            this.data = data;
        }

        public string Name { get; private set; }

        /// <summary>Writes the decoded bytes of the file to path.</summary>
        public void ExtractFile(string path)
        {
            File.WriteAllBytes(path, System.Convert.FromBase64String(data.Trim()));
        }
    }

    public class NotesDXLExporter
    {
        public bool ConvertNotesbitmapsToGIF { get; set; }

        public bool OutputDOCTYPE { get; set; }

        /// <summary>The document's XML as it stands in the database file.</summary>
        public string Export(NotesDocument doc)
        {
            return doc.Element.OuterXml;
        }
    }
}
