// Stand-in for Lotus Notes/Domino (the host program, not rebuilt): a MIME entity over the raw MIME
// text stored in an item. Bodies are kept as stored (still transfer-encoded); the boundaries are
// the parent's delimiter line before a part and a multipart's close delimiter after it, so that
// writing the tree out again gives back the stored message. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Domino
{
    public enum MIME_ENCODING
    {
        ENC_NONE,
        ENC_QUOTED_PRINTABLE,
        ENC_BASE64,
        ENC_IDENTITY_7BIT,
        ENC_IDENTITY_8BIT,
        ENC_IDENTITY_BINARY
    }

    public class NotesMIMEEntity
    {
        private readonly NotesMIMEEntity parent;
        private readonly List<NotesMIMEEntity> children = new List<NotesMIMEEntity>();
        private readonly string boundary;
        private string body;

        private NotesMIMEEntity(string headers, string body, NotesMIMEEntity parent)
        {
            Headers = headers;
            this.body = body;
            this.parent = parent;
            Match type = Regex.Match(HeaderValue("Content-Type"), @"^\s*([\w-]+)");
            ContentType = type.Success ? type.Groups[1].Value.ToLowerInvariant() : "text";
            Match b = Regex.Match(HeaderValue("Content-Type"), "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (ContentType == "multipart" && b.Success)
            {
                boundary = b.Groups[1].Value.Trim();
                SplitParts();
            }
        }

        internal static NotesMIMEEntity Parse(string raw, NotesMIMEEntity parent)
        {
            string[] lines = raw.Replace("\r\n", "\n").Split('\n');
            int blank = Array.FindIndex(lines, l => l.Length == 0);
            if (blank < 0)
            {
                blank = lines.Length;
            }
            return new NotesMIMEEntity(string.Join("\r\n", lines.Take(blank)), string.Join("\r\n", lines.Skip(blank + 1)), parent);
        }

        /// <summary>The major type, such as "multipart" or "text".</summary>
        public string ContentType { get; private set; }

        /// <summary>The entity's header lines.</summary>
        public string Headers { get; private set; }

        /// <summary>The body as stored, still transfer-encoded; a multipart's is its preamble.</summary>
        public string ContentAsText
        {
            get { return boundary != null ? Preamble : body; }
        }

        public string Preamble { get; private set; } = string.Empty;

        public MIME_ENCODING Encoding
        {
            get
            {
                switch (HeaderValue("Content-Transfer-Encoding").Trim().ToLowerInvariant())
                {
                    case "base64": return MIME_ENCODING.ENC_BASE64;
                    case "quoted-printable": return MIME_ENCODING.ENC_QUOTED_PRINTABLE;
                    case "8bit": return MIME_ENCODING.ENC_IDENTITY_8BIT;
                    case "binary": return MIME_ENCODING.ENC_IDENTITY_BINARY;
                    default: return MIME_ENCODING.ENC_IDENTITY_7BIT;
                }
            }
        }

        /// <summary>The parent's delimiter line that comes before this entity.</summary>
        public string BoundaryStart
        {
            get { return parent == null ? string.Empty : "\r\n--" + parent.boundary + "\r\n"; }
        }

        /// <summary>A multipart's close delimiter; empty for other entities.</summary>
        public string BoundaryEnd
        {
            get { return boundary == null ? string.Empty : "\r\n--" + boundary + "--\r\n"; }
        }

        public NotesMIMEEntity GetFirstChildEntity()
        {
            return children.FirstOrDefault();
        }

        /// <summary>The next entity with the same parent; null after the last one.</summary>
        public NotesMIMEEntity GetNextSibling()
        {
            return parent == null ? null : parent.children.ElementAtOrDefault(parent.children.IndexOf(this) + 1);
        }

        /// <summary>Re-encodes the body (base64 or identity) and sets its header to match.</summary>
        public void EncodeContent(MIME_ENCODING encoding)
        {
            byte[] data = Encoding == MIME_ENCODING.ENC_BASE64 ? Convert.FromBase64String(body) : System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(body);
            string name;
            if (encoding == MIME_ENCODING.ENC_BASE64)
            {
                body = Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks);
                name = "base64";
            }
            else
            {
                body = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(data);
                name = encoding == MIME_ENCODING.ENC_IDENTITY_BINARY ? "binary" : encoding == MIME_ENCODING.ENC_IDENTITY_8BIT ? "8bit" : "7bit";
            }
            Regex header = new Regex(@"^Content-Transfer-Encoding:.*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Headers = header.IsMatch(Headers) ? header.Replace(Headers, "Content-Transfer-Encoding: " + name) : Headers + "\r\nContent-Transfer-Encoding: " + name;
        }

        private string HeaderValue(string name)
        {
            Match m = Regex.Match(Headers, "^" + name + @":(.*(?:\r\n[ \t].*)*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value.Replace("\r\n", " ").TrimEnd('\r') : string.Empty;
        }

        private void SplitParts()
        {
            StringBuilder preamble = new StringBuilder();
            List<string> part = null;
            foreach (string line in body.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                string delimiter = line.TrimEnd();
                if (delimiter == "--" + boundary || delimiter == "--" + boundary + "--")
                {
                    if (part != null)
                    {
                        children.Add(Parse(string.Join("\r\n", part), this));
                    }
                    if (delimiter.Length > boundary.Length + 2)
                    {
                        break;
                    }
                    part = new List<string>();
                }
                else if (part != null)
                {
                    part.Add(line);
                }
                else
                {
                    preamble.Append(preamble.Length > 0 ? "\r\n" : "").Append(line);
                }
            }
            Preamble = preamble.ToString();
        }
    }
}
