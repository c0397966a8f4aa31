/*
 * Converts a Notes document into a MapiMessage by filling an intermediate MailMessage. The
 * document is exported to DXL XML. The XML is then edited in place: signature children are
 * removed, embedded image resources are replaced by image elements that point to cid: ids, and
 * text runs are wrapped in HTML tags built from their style node. HtmlFromRichText then renders
 * the notedata children into the HTML body. Image bytes gathered from the resources, or from Body
 * customdata through ReadImageResources, become linked resources under the same ids. Recipients,
 * subject, sender, dates and attachments are read from document items before
 * MapiMessage.FromMailMessage builds the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Aspose.Email.Mapi;
using Domino;
using Aspose.Email;

namespace NordeLix
{
    public partial class NSFUtility
    {
        /// <summary>
        /// Steps after the DXL parse mostly sit in their own try blocks. A failing step leaves its
        /// part of the message unset and the conversion goes on. Failures in the export or parse,
        /// in the signature pass and in the rendition-list block have no catch of their own, so
        /// they leave the method through the finally. If FromMailMessage is never reached, the
        /// empty MapiMessage created first is returned.
        /// </summary>
        private MapiMessage ConvertNotesMessage(Domino.NotesDocument notesMsg)
        {
            // Stays an empty message unless FromMailMessage succeeds further down.
            MapiMessage mapiMsg = new MapiMessage();
            MailMessage mailMsg = new MailMessage();
            try
            {
                // ConvertMime stays false through the DXL export and the HTML rendering, and is
                // set back to true before the recipient items are read.
                Session.ConvertMime = false;
                notesMsg.GetFirstItem("Form");
                string msgFormat = string.Empty;
                NotesDXLExporter dxlExp = Session.CreateDXLExporter();
                // Bitmaps are exported as GIF, so they arrive as gif elements that the resource
                // scan below recognises.
                dxlExp.ConvertNotesbitmapsToGIF = true;
                dxlExp.OutputDOCTYPE = false;
                string dxlDocument = dxlExp.Export(notesMsg);
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, nothing outside the DXL string is fetched while it is parsed,
                // including a DTD; OutputDOCTYPE is already off.
                xmlDoc.XmlResolver = null;
                xmlDoc.InnerXml = dxlDocument;
                List<ResItem> lstResource = new List<ResItem>();
                XmlNodeList resourcesNodeList = xmlDoc.GetElementsByTagName("resources");
                // Counts resources elements across the whole document so that each one gets its
                // own content id suffix.
                int loopindex = 0;
                // Only signature elements under a signatures container are removed here; any
                // others are handled later by cutting their markup out of the HTML.
                foreach (XmlNode signature in xmlDoc.GetElementsByTagName("signatures"))
                {
                	foreach (XmlNode sigNode in signature.ChildNodes.Cast<XmlNode>().ToList())
                    {
                        if (sigNode.Name == "signature")
                		{
                			// The walk runs over a copy of ChildNodes, so removing a child here
                			// skips none of its siblings.
                			signature.RemoveChild(sigNode);
                		}
                    }
                }
                //For embedded image
                if (resourcesNodeList.Count > 0)
                {
                	try
                	{
                		// Each resources element gives at most one ResItem: its first gif, jpeg or
                		// bmp child, because of the break. Example: with UniversalID "U", the
                		// first resources element gets "U0" and the second gets "U1". A resources
                		// element with no image child still uses up an index.
                		foreach (XmlNode resources in resourcesNodeList)
                		{
                			string id = notesMsg.UniversalID;
                			string contentID = id + loopindex++.ToString();
                			foreach (XmlNode resource in resources.ChildNodes)
                			{
                				if (resource.Name == "gif" || resource.Name == "jpeg" || resource.Name == "bmp")
                				{
                					lstResource.Add(new ResItem(resource.Name, contentID, resource.InnerText.Trim('\n'), resources, resources.Attributes));
                					break;
                				}
                			}
                		}
                		// Each collected resources node is emptied and refilled with a single
                		// image element whose src is "cid:" plus the content id. The HTML can then
                		// point at the image by the same id that its LinkedResource gets further
                		// down.
                		foreach (ResItem resource in lstResource)
                		{
                			XmlElement embedElem = xmlDoc.CreateElement("image");
                			// RemoveAll clears both children and attributes of the resources node.
                			// ResItem keeps its own copies of the attributes, so they outlive it.
                			resource.rNode.RemoveAll();

                			XmlAttribute contentIDAttr = xmlDoc.CreateAttribute("src");
                			contentIDAttr.Value = "cid:" + resource.contentID;
                			embedElem.Attributes.Append(contentIDAttr);
                			// The copied attributes are those of the resources node, not of the
                			// image child.
                			foreach (XmlAttribute attr in resource.imageAttrib)
                			{
                				embedElem.Attributes.Append(attr);
                			}
                			resource.rNode.AppendChild(embedElem);
                		}
                	}
                	catch (Exception ex1)
                	{ }                	
                }

                try
                {
                    // For each text element, its first child is taken as the style node and
                    // removed. That node's size and inline-block attributes become CSS, and the
                    // remaining content is wrapped in a tag chosen by the node's type attribute.
                    // Example: size="12" with type="bold" around "Hi" gives <b
                    // style='font-size:12px;'>Hi</b>.
                    XmlNodeList texts = xmlDoc.GetElementsByTagName("text");
                    string style = string.Empty;
                    foreach (XmlNode text in texts)
                    {
                        try
                        {
                            // Reset for each text element so that CSS does not carry over from the
                            // previous one.
                            style = string.Empty;
                            // A text element with no children gives null here, so RemoveChild
                            // throws; the catch below then leaves that element as it was.
                            XmlNode styleNode = text.FirstChild;
                            text.RemoveChild(styleNode);
                            foreach (XmlAttribute attr in styleNode.Attributes)
                            {
                                switch (attr.Name)
                                {
                                    case "size":
                                        style += "font-size:" + attr.Value + "px;";
                                        break;
                                    case "inline-block":
                                        // When inline-block is "TRUE", this emits
                                        // "display:inline-block;". Any other value is copied into
                                        // the display property as given.
                                        style += "display:" + (attr.Value == "TRUE" ? "inline-block" : attr.Value) + ";";
                                        break;
                                }
                            }

                            // A type value not listed in the switch adds no wrapper, but the style
                            // node has already been removed. No type attribute at all falls
                            // through to the font wrapper.
                            if (styleNode.Attributes.GetNamedItem("type") != null)
                            {
                                switch (styleNode.Attributes.GetNamedItem("type").Value)
                                {
                                    case "strong":
                                        // Assigning InnerXml reparses the whole string, so the
                                        // style goes inside single quotes and the existing inner
                                        // markup is put back unchanged.
                                        text.InnerXml = "<strong style='" + style + "'>" + text.InnerXml + "</strong>";
                                        break;
                                    case "font":
                                        text.InnerXml = "<font style='" + style + "'>" + text.InnerXml + "</font>";
                                        break;
                                    case "underline":
                                        text.InnerXml = "<u style='" + style + "'>" + text.InnerXml + "</u>";
                                        break;
                                    case "italic":
                                        text.InnerXml = "<i style='" + style + "'>" + text.InnerXml + "</i>";
                                        break;
                                    case "bold":
                                        text.InnerXml = "<b style='" + style + "'>" + text.InnerXml + "</b>";
                                        break;
                                    case "span":
                                        text.InnerXml = "<span style='" + style + "'>" + text.InnerXml + "</span>";
                                        break;
                                    case "default":
                                        text.InnerXml = "<p style='" + style + "'>" + text.InnerXml + "</p>";
                                        break;
                                }
                            }
                            else
                            {
                                text.InnerXml = "<font style='" + style + "'>" + text.InnerXml + "</font>";
                            }
                        }
                        catch (Exception ex)
                        {}
                    }
                    // All notedata children are rendered in document order into one HTML string.
                    XmlNodeList dataNodes = xmlDoc.GetElementsByTagName("notedata");
                    foreach (XmlNode dataNode in dataNodes)
                    {
                        foreach (XmlNode data in dataNode.ChildNodes)
                        {
                            // HTML is produced by HtmlFromRichText for every child of each notedata
                            // element and appended in document order.
                            msgFormat += HtmlFromRichText(data);
                        }
                        // Runs once per notedata element over the whole accumulated string; the
                        // repeats change nothing that was already normalised.
                        msgFormat = msgFormat.Replace("<br />", "<br/>");
                    }

                    // This removal works only where HtmlFromRichText copied a signature node's
                    // markup into the HTML exactly as OuterXml prints it.
                    foreach (XmlNode signature in xmlDoc.GetElementsByTagName("signature"))
                    {
                        //As images from signature not required so removing it from dxl document
                        msgFormat = msgFormat.Replace(signature.OuterXml, string.Empty);
                    }
                    //Some more code e clean up
                    msgFormat = msgFormat.Replace("<br></br>", "<br/>");
                    // Empties an empty paragraph inside a table cell so it does not add height to
                    // the cell.
                    msgFormat=msgFormat.Replace("<td><span ><p></p></span></td>","<td><span ></span></td>");
                    // Inserts a break between adjacent paragraphs.
                    msgFormat=msgFormat.Replace("</p><p>","</p></br><P>");
                    // If any step above throws, msgFormat keeps what was built so far and the BODY
                    // wrapper may be missing.
                    msgFormat = "<BODY>" + msgFormat + "</BODY>";
                }
                catch (Exception e)
                {}

                #region HTMLFormat
                // Resource images are attached only when the HTML contains an img tag. Their
                // content ids match the cid: sources written into the image elements above.
                if (msgFormat.Contains("<img"))
                {
                	foreach (ResItem resource in lstResource)
                	{
                		try
                		{
                			// Data that is not valid base64 throws here, and only that image is
                			// skipped. The MIME type is "image/" plus the element name, for
                			// example "image/gif".
                			byte[] buffer = Convert.FromBase64String(resource.data);
                			MemoryStream memstr = new MemoryStream(buffer);
                			LinkedResource img = new LinkedResource(memstr, "image/" + resource.type);
                			img.ContentId = resource.contentID;
                			mailMsg.LinkedResources.Add(img);
                		}
                		catch (Exception e)
                		{ }
                	}
                }

                // A rendition-list in the HTML switches image collection to the Body customdata.
                // lstResource is replaced there, so content ids become "0", "1" and so on, not the
                // UniversalID-based ones.
                if (msgFormat.Contains("rendition-list"))
                {
                	string imageNode = string.Empty;
                	foreach (XmlNode customData in xmlDoc.GetElementsByTagName("customdata"))
                	{
                		// A customdata element with no name attribute is not a Body one.
                		if (customData.Attributes.GetNamedItem("name") != null && customData.Attributes.GetNamedItem("name").InnerText == "Body")
                		{
                			// Each matching customdata adds the inner XML of its first child
                			// followed by an empty richtext element, with every xmlns declaration
                			// removed so the pieces can be parsed together.
                			imageNode += RemoveXmlns(customData.FirstChild.InnerXml + "<richtext/>");
                		}
                	}
                	lstResource = ReadImageResources(imageNode);

                	foreach (ResItem resource in lstResource)
                	{
                		try
                		{
                			// Same decoding and registration as for the resource images, using the
                			// ids that ReadImageResources assigned.
                			byte[] buffer = Convert.FromBase64String(resource.data);
                			MemoryStream memstr = new MemoryStream(buffer);
                			LinkedResource img = new LinkedResource(memstr, "image/" + resource.type);
                			img.ContentId = resource.contentID;
                			mailMsg.LinkedResources.Add(img);
                		}
                		catch (Exception e)
                		{ }
                	}
                }

                // The DXL namespace string is handed to RemoveXmlns along with the HTML, which
                // drops its declarations from the nodes copied out of the DXL.
                mailMsg.HtmlBody = RemoveXmlns(msgFormat, "http://www.lotus.com/dxl");
                #endregion

                #region Bcc

                // MIME conversion is switched back on here, after the HTML body is finished.
                Session.ConvertMime = true;
                // The recipient parsing repeated below, for Bcc, CC and To, strips "CN=" and "|".
                // If no '@' remains, every '/' becomes '@'. Example: "CN=Box/Unit" gives
                // "Box@Unit". Entries are joined with leading commas, and the outer commas,
                // periods and semicolons are trimmed, so ",a,b" gives "a,b".
                try
                {
                    string cc = string.Empty;
                    string person = string.Empty;
                    object[] arr = null;
                    // The Bcc item is only checked for presence; its values are read from
                    // BlindCopyTo first.
                    if (notesMsg.GetItemValue("Bcc") != null)
                    {
                        arr = notesMsg.GetItemValue("BlindCopyTo");
                        foreach (string str in arr)
                        {
                            if (str.StartsWith("CN="))
                            {
                                person = str.Replace("CN=", string.Empty).Replace("|", "");
                                if (person.IndexOf('@') < 0)
                                {
                                    person = person.Replace('/', '@');
                                }
                                cc += "," + person;
                            }
                            else
                            {
                                cc += "," + str;
                            }
                        }
                        cc = cc.TrimEnd(new char[] { '.', ',' });
                        cc = cc.TrimStart(new char[] { '.', ',', ';' });
                    }
                    // Falls back to the Bcc values when BlindCopyTo gave nothing or gave
                    // noticeably more entries than the parsed list. Example: 4 values against
                    // "a,b" means 4 > 2 + 1, so the fallback runs. When the first branch was
                    // skipped, cc is still empty, so arr.Length is never read.
                    if ((cc == string.Empty) || (arr.Length > cc.Split(new char[] { ',' }).Length + 1))
                    {
                        cc = string.Empty;
                        arr = notesMsg.GetItemValue("Bcc");

                        foreach (string str in arr)
                        {
                            if (str.StartsWith("CN="))
                            {
                                person = str.Replace("CN=", string.Empty).Replace("|", "");
                                if (person.IndexOf('@') < 0)
                                {
                                    person = person.Replace('/', '@');
                                }
                                cc += "," + person;
                            }
                            else
                            {
                                cc += "," + str;
                            }
                        }
                        cc = cc.TrimEnd(new char[] { '.', ',' });
                        cc = cc.TrimStart(new char[] { '.', ',', ';' });
                    }
                    // The last resort takes the Bcc item's Text as one string and applies the CN
                    // cleanup only once, at its start.
                    if (cc == string.Empty)
                    {
                        cc = notesMsg.GetFirstItem("Bcc").Text;
                        if (cc.StartsWith("CN="))
                        {
                            cc = cc.Replace("CN=", string.Empty).Replace("|", "");
                            if (cc.IndexOf('@') < 0)
                            {
                                cc = cc.Replace('/', '@');
                            }
                        }

                    }
                    mailMsg.Bcc = cc;
                }
                catch (System.Exception ex)
                { }

                #endregion

                #region CC

                // Same three-stage scheme as Bcc: the CC item is checked, values are read from
                // CopyTo, the CC values are the fallback, and the CC item's Text is the last
                // resort.
                try
                {
                    string cc = string.Empty;
                    string person = string.Empty;
                    object[] arr = null;
                    if (notesMsg.GetItemValue("CC") != null)
                    {
                        arr = notesMsg.GetItemValue("CopyTo");
                        foreach (string str in arr)
                        {
                            if (str.StartsWith("CN="))
                            {
                                person = str.Replace("CN=", string.Empty).Replace("|", "");
                                if (person.IndexOf('@') < 0)
                                {
                                    person = person.Replace('/', '@');
                                }
                                cc += "," + person;
                            }
                            else
                            {
                                cc += "," + str;
                            }
                        }
                        cc = cc.TrimEnd(new char[] { '.', ',' });
                        cc = cc.TrimStart(new char[] { '.', ',', ';' });
                    }
                    // Example: CopyTo with 3 values that parse to "a" means 3 > 1 + 1, so the list
                    // is rebuilt from the CC item.
                    if ((cc == string.Empty) || (arr.Length > cc.Split(new char[] { ',' }).Length + 1))
                    {
                        cc = string.Empty;
                        arr = notesMsg.GetItemValue("CC");
                        foreach (string str in arr)
                        {
                            if (str.StartsWith("CN="))
                            {
                                person = str.Replace("CN=", string.Empty).Replace("|", "");
                                if (person.IndexOf('@') < 0)
                                {
                                    person = person.Replace('/', '@');
                                }
                                cc += "," + person;
                            }
                            else
                            {
                                cc += "," + str;
                            }

                        }
                        cc = cc.TrimEnd(new char[] { '.', ',' });
                        cc = cc.TrimStart(new char[] { '.', ',', ';' });
                    }
                    if (cc == string.Empty)
                    {
                        cc = notesMsg.GetFirstItem("CC").Text;
                        if (cc.StartsWith("CN="))
                        {
                            cc = cc.Replace("CN=", string.Empty).Replace("|", "");
                            if (cc.IndexOf('@') < 0)
                            {
                                cc = cc.Replace('/', '@');
                            }
                        }

                    }
                    mailMsg.CC = cc;
                }
                catch (System.Exception ex)
                { }

                #endregion

                #region Subject

                try
                {

                    // A missing Subject item gives an empty subject, not an unset one.
                    if (notesMsg.GetFirstItem("Subject") != null)
                    {
                        mailMsg.Subject = this.DisplayString(notesMsg.GetItemValue("Subject"));
                    }
                    else
                    {
                        mailMsg.Subject = string.Empty;
                    }
                }
                catch (System.Exception ex)
                { }

                #endregion

                #region From
                try
                {

                    string From = string.Empty;
                    // A From value that still begins with "CN=" is replaced by the InetFrom item.
                    if (notesMsg.GetItemValue("From") != null)
                    {
                        From = this.DisplayString(notesMsg.GetItemValue("From"));
                        if(From.StartsWith("CN="))
                        {
                            From = this.DisplayString(notesMsg.GetItemValue("InetFrom"));
                        }
                    }
                    // When this fallback is used, only "CN=" and "|" are stripped; unlike the
                    // recipient lists, '/' is kept.
                    if (From == string.Empty)
                    {
                        From = notesMsg.GetFirstItem("From").Text;
                        if (From.StartsWith("CN="))
                        {
                            From = From.Replace("CN=", string.Empty).Replace("|", "");
                        }
                    }
                    mailMsg.From = From;
                }
                catch (System.Exception ex)
                { }

                #endregion

                #region To

                try
                {
                    string To = string.Empty;
                    string person = string.Empty;
                    object[] arr = null;
                    // Principal is checked for presence, the values come from SendTo, and
                    // Principal supplies both the fallback list and the last-resort Text.
                    if (notesMsg.GetItemValue("Principal") != null)
                    {
                        arr = notesMsg.GetItemValue("SendTo");
                        foreach (string str in arr)
                        {
                            if (str.StartsWith("CN="))
                            {
                                person = str.Replace("CN=", string.Empty).Replace("|", "");
                                if (person.IndexOf('@') < 0)
                                {
                                    person = person.Replace('/', '@');
                                }
                                To += "," + person;
                            }
                            else
                            {
                                To += "," + str;
                            }
                        }
                        To = To.TrimEnd(new char[] { '.', ',' });
                        To = To.TrimStart(new char[] { '.', ',', ';' });
                    }
                    // Example: 5 SendTo values that parse to "a,b,c" means 5 > 4, so the list is
                    // rebuilt from Principal.
                    if ((To == string.Empty) || (arr.Length > To.Split(new char[] { ',' }).Length + 1))
                    {
                        To = string.Empty;
                        arr = notesMsg.GetItemValue("Principal");
                        foreach (string str in arr)
                        {
                            if (str.StartsWith("CN="))
                            {
                                person = str.Replace("CN=", string.Empty).Replace("|", "");
                                if (person.IndexOf('@') < 0)
                                {
                                   person = person.Replace('/', '@');
                                }
                                To += "," + person;
                            }
                            else
                            {
                                To += "," + str;
                            }

                        }
                        To = To.TrimEnd(new char[] { '.', ',' });
                        To = To.TrimStart(new char[] { '.', ',', ';' });
                    }
                    if (To == string.Empty)
                    {
                        To = notesMsg.GetFirstItem("Principal").Text;
                        if (To.StartsWith("CN="))
                        {
                            To = To.Replace("CN=", string.Empty).Replace("|", "");
                            if (To.IndexOf('@') < 0)
                            {
                                To = To.Replace('/', '@');
                            }
                        }

                    }
                    mailMsg.To = To;

                    // The date comes from PostedDate when it converts; otherwise DeliveredDate is
                    // tried.
                    try
                    {
                        mailMsg.Date = Convert.ToDateTime(this.DisplayString(notesMsg.GetItemValue("PostedDate")));
                    }
                    catch (System.Exception e)
                    {
                        mailMsg.Date = Convert.ToDateTime(this.DisplayString(notesMsg.GetItemValue("DeliveredDate")));
                    }
                }
                catch (System.Exception ex)
                { }

                #endregion

                try
                {
                    // A PostedDate that converts overwrites the date set above. If it fails, the
                    // earlier value, possibly from DeliveredDate, stays.
                    mailMsg.Date = Convert.ToDateTime(this.DisplayString(notesMsg.GetItemValue("PostedDate")));
                }
                catch (System.Exception ex)
                {
                }

                try
                {
                    // Attachments are only looked for when the document reports embedded objects.
                    if (notesMsg.HasEmbedded)
                    {
                        Object[] items = notesMsg.Items;
                        string fileName = string.Empty;
                        for (int i = 0; i < items.Length; i++)
                        {
                            NotesItem item = items[i] as NotesItem;
                            // Attachment names are taken from the values of every item named $FILE.
                            // Any value that does not name an attachment throws inside and is
                            // skipped.
                            if (item.Name.Equals("$FILE"))
                            {
                                Object[] vals = item.Values;
                                for (int j = 0; j < vals.Length; j++)
                                {
                                    try
                                    {
                                        NotesEmbeddedObject embedObj = notesMsg.GetAttachment(vals[j].ToString());
                                        // Each file is extracted to a random temp file, read into
                                        // memory under its cleaned name, then the file is deleted.
                                        fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                                        embedObj.ExtractFile(fileName);
                                        // The MemoryStream holds the whole file, so the temp file
                                        // can be deleted right after. The attachment name is the
                                        // embedded object's name with the DXL namespace
                                        // declaration text removed.
                                        mailMsg.AddAttachment(new Attachment(new MemoryStream(File.ReadAllBytes(fileName)), RemoveXmlns(embedObj.Name, "http://www.lotus.com/dxl")));
                                        File.Delete(fileName);
                                    }
                                    catch (Exception ex)
                                    { }
                                }
                            }
                        }
                    }
                    // The conversion must happen before mailMsg is disposed in the finally block.
                    // Attachments and linked images have to be in place by this point.
                    mapiMsg = MapiMessage.FromMailMessage(mailMsg);
                    // Every message is flagged as Internet-origin; the attachment flag is added
                    // only when at least one attachment was added.
                    if (mailMsg.Attachments.Count > 0)
                    {
                        mapiMsg.SetMessageFlags(MapiMessageFlags.MSGFLAG_ORIGIN_INTERNET);
                        mapiMsg.SetMessageFlags(MapiMessageFlags.MSGFLAG_HASATTACH);
                    }
                    else
                    {
                        mapiMsg.SetMessageFlags(MapiMessageFlags.MSGFLAG_ORIGIN_INTERNET);
                    }
                    try
                    {
                        mapiMsg.DeliveryTime = Convert.ToDateTime(this.DisplayString(notesMsg.GetItemValue("PostedDate")));
                    }
                    catch (System.Exception e)
                    {
                        // DeliveredDate is used when PostedDate cannot be converted; a failure here
                        // escapes to the outer catch and skips ClientSubmitTime.
                        mapiMsg.DeliveryTime = Convert.ToDateTime(this.DisplayString(notesMsg.GetItemValue("DeliveredDate")));
                    }
                    try
                    {
                        // ClientSubmitTime only uses PostedDate, with no DeliveredDate fallback,
                        // so it stays unset when PostedDate fails to convert.
                        mapiMsg.ClientSubmitTime = Convert.ToDateTime(this.DisplayString(notesMsg.GetItemValue("PostedDate")));
                    }
                    catch (System.Exception ex)
                    { }
                }
                catch (System.Exception ex)
                { }
            }
            finally
            {
                // Runs on every path, including exceptions from the steps that have no catch.
                // mapiMsg has already been built from mailMsg by the time this runs.
                mailMsg.Dispose();
            }
            return mapiMsg;
        }

        /// <summary>
        /// Returns text without the declarations xmlns="ns" that nodes copied out of the DXL carry.
        /// </summary>
        private string RemoveXmlns(string text, string ns)
        {
            // Matches only the exact text: one leading space, xmlns, and the value in double
            // quotes. Example: with ns "X", "<b xmlns=\"X\">" becomes "<b>". Prefixed or
            // single-quoted declarations are left as they are.
            return text.Replace(" xmlns=\"" + ns + "\"", string.Empty);
        }

        /// <summary>
        /// Returns text without any xmlns declaration.
        /// </summary>
        private string RemoveXmlns(string text)
        {
            // Removes the whitespace before each xmlns or xmlns:prefix attribute whose value is in
            // double quotes. Example: "<a xmlns:p=\"u\" b=\"1\">" becomes "<a b=\"1\">".
            return System.Text.RegularExpressions.Regex.Replace(text, "\\s+xmlns(:\\w+)?=\"[^\"]*\"", string.Empty);
        }

        /// <summary>
        /// Reads the cleaned customdata fragment and gives one ResItem for each gif, jpeg, png or
        /// bmp element in it, numbered in the order they stand.
        /// </summary>
        private List<ResItem> ReadImageResources(string fragment)
        {
            List<ResItem> items = new List<ResItem>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // The wrapper root lets several top-level elements parse as one document. A malformed
            // fragment makes LoadXml throw an XmlException to the caller.
            doc.LoadXml("<fragment>" + fragment + "</fragment>");
            foreach (XmlElement image in doc.DocumentElement.SelectNodes("//*").OfType<XmlElement>())
            {
                if (image.Name == "gif" || image.Name == "jpeg" || image.Name == "png" || image.Name == "bmp")
                {
                    // The id is the number of items found so far, so the first image gets "0" and
                    // the second "1". Unlike the resources scan, png elements are accepted here.
                    items.Add(new ResItem(image.Name, items.Count.ToString(), image.InnerText.Trim('\n'), image.ParentNode, image.Attributes));
                }
            }
            return items;
        }
    }
}
