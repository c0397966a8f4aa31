/*
 * Converts a Domino mail document into an Aspose MapiMessage and holds helpers for encoded
 * headers, charsets and address lists. ToMapiMessage switches the shared session's MIME conversion
 * off and reads the ($BODY) MIME entity tree. WriteMessageEntities and WriteMailEntity write that
 * tree as raw MIME text into a memory stream, which is loaded as a MailMessage. Documents without
 * that entity go to ConvertNotesMessage instead. The parsed attachments are then dropped and
 * replaced by files extracted from the document's items. Conversion is switched back on before the
 * result is returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Domino;
using Aspose.Email.Mapi;
using Aspose.Email;
using System.Collections;

namespace NordeLix
    {
    public partial class NSFUtility
        {
        /// <summary>
        /// Set once by the constructor; ToMapiMessage toggles its ConvertMime flag, which is
        /// session-wide state.
        /// </summary>
        private NotesSession Session;
        private Hashtable htHeaders = new Hashtable();
        // Repeat-occurrence counters of the calendar conversions, keyed by subject and dates.
        private Hashtable mapiCalendarItemOccurrences = new Hashtable();
        private Hashtable mapiCalendarOccurrences = new Hashtable();
        private Hashtable calendarOccurrences = new Hashtable();
        /// <summary>
        /// Parallel to replace_with: the character at index i maps to the one at index i, and both
        /// arrays hold 27 entries, so a change to one must keep the other in step; e.g. index 3 'é'
        /// maps to 'e', and upper-case letters such as 'À' map to lower case 'a'.
        /// </summary>
        private char[] search_for = new char[] { 'â', 'à', 'ç', 'é', 'è', 'ê', 'ë', 'î', 'ï', 'ô', 'ù', 'û', 'ü', 'À', 'Â', 'Ä', 'Ç', 'È', 'É', 'Ê', 'Ë', 'Î', 'Ï', 'Ô', 'Ù', 'Û', 'Ü' };
        private char[] replace_with = new char[] { 'a', 'a', 'c', 'e', 'e', 'e', 'e', 'i', 'i', 'o', 'u', 'u', 'u', 'a', 'a', 'a', 'c', 'e', 'e', 'e', 'e', 'i', 'i', 'o', 'u', 'u', 'u' };

        public NSFUtility(NotesSession session)
            {
            this.Session = session;
            }
        //Decodes headers that are encoded in some other character set
        //Headers encoded in another character set(cs) are in the format
        //ISO-Encoding =? {cs} ? {encoding} ? {stuff} ?= , remove this 
        //Headers encoded in UTF-8 are like this 
        //=?UTF-8?B?QXZrX3N0YXQyMDA3bXNhaGFfUmVwb3J0LnR4dA==?=ISO-8859-1LW5m?=
        //Finally fix it so that generic .net decoding works
        private string GetDecodedHeader(string strHeaderValue, string strEncoding)
            {
            // An unknown charset name makes GetEncoding throw before any decoding is done.
            System.Text.Encoding enconv = System.Text.Encoding.GetEncoding(strEncoding);
            // Matches case-insensitive encoded words of the form =?cs?B?text?= or =?cs?Q?text?=,
            // where the text part may hold only letters, digits, '+', '/', '=' or '|'.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"(?i)=\?" + strEncoding + @"\?[B|Q]\?[a-z|0-9|+|/|=]+\?=");
            string[] sa;
            List<byte> ba = new List<byte>();
            System.Text.RegularExpressions.Match m = r.Match(strHeaderValue);
            while (m.Success)
            {
                // Splitting on '?' gives the encoding in sa[2] and the encoded text in sa[3]: B is
                // base64, and Q writes a byte as '=' and a hex pair.
                sa = m.Value.Split(new char[] { '?' });
                ba.Clear();
                if (sa[2].ToUpper() == "B")
                {
                    // The base64 bytes are decoded below with the charset named in the header.
                    ba.AddRange(System.Convert.FromBase64String(sa[3]));
                }
                else if (sa[2].ToUpper() == "Q")
                {
                    // Worked example: "=E9t=E9" gives the bytes E9, 't', E9, which ISO-8859-1
                    // turns into "été"; a '=' with fewer than two characters after it makes
                    // Substring throw out of the method.
                    for (int i = 0; i < sa[3].Length; i++)
                    {
                        if (sa[3][i] == '=')
                        {
                            ba.Add(System.Convert.ToByte(sa[3].Substring(i + 1, 2), 16));
                            // Together with the loop's i++, this steps past the '=' and both hex
                            // digits.
                            i += 2;
                        }
                        else
                        {
                            // Any other character is taken as its own byte value, keeping only its
                            // low 8 bits.
                            ba.Add((byte)sa[3][i]);
                        }
                    }
                }
                string s = enconv.GetString(ba.ToArray());
                // Replace changes every copy of the same encoded word at once, while NextMatch
                // keeps scanning the string as it was when Match ran, so these edits do not shift
                // later matches.
                strHeaderValue = strHeaderValue.Replace(m.Value, s);
                m = m.NextMatch();
            }
            // Moves the '?' in front of the charset name, e.g. "ISO-8859-1?" becomes
            // "?ISO-8859-1".
            strHeaderValue = strHeaderValue.Replace(strEncoding + "?", "?" + strEncoding + "");
            // The lazy ".+?" removes each marker from "=?ISO" to the nearest "?=", keeping any
            // text between two markers.
            System.Text.RegularExpressions.Regex rIdentifier = new System.Text.RegularExpressions.Regex(@"=\?(?i)ISO.+?\?=");
            m = rIdentifier.Match(strHeaderValue);
            while (m.Success)
            {
                strHeaderValue = strHeaderValue.Replace(m.Value, string.Empty);
                m = m.NextMatch();
            }
            return strHeaderValue;
        }

        private string ConvertCharset(string strText, String strOriginalCharset)
            {
            // An unknown charset name throws here.
            Encoding originalCharset = Encoding.GetEncoding(strOriginalCharset);
            Encoding unicodeCharset = Encoding.Unicode;
            byte[] u8Bytes = Encoding.UTF8.GetBytes(strText);
            // The UTF-8 bytes of the text are read as if written in the original charset and
            // converted to UTF-16; plain ASCII comes back unchanged, while 'é' (UTF-8 C3 A9) read
            // as ISO-8859-1 yields two characters.
            byte[] convertedBytes = Encoding.Convert(originalCharset, unicodeCharset, u8Bytes);
            return unicodeCharset.GetString(convertedBytes);
            }

        /// <summary>
        /// Walks the header once per occurrence of the marker string and builds a ContactAndMail
        /// from the common name, the address in angle brackets and the text that follows it;
        /// parsing stops at the first failure and keeps the contacts found so far.
        /// </summary>
        private List<ContactAndMail> GetContactsFromHeader(string headerVal)
            {
            List<ContactAndMail> lstUserWithEMail = new List<ContactAndMail>();
            int indexOfEmailHeaderStarting = -1;
            indexOfEmailHeaderStarting = headerVal.IndexOf("<email@email.com>");
            //Loop as long as we have found a header thats an email.
            //It should be either CC or TO as we are getting only these two.
            while (indexOfEmailHeaderStarting > -1)
                {
                try
                    {
                    headerVal = headerVal.Substring(indexOfEmailHeaderStarting);
                    int indexOfEmail = headerVal.IndexOf("<email@email.com>");
                    string headerName = headerVal.Substring(0, indexOfEmail) + ";";
                    headerVal = headerVal.Substring(indexOfEmail);
                    // If "8bit" is missing, IndexOf returns -1 and IndexOf(" ", -1) throws, which
                    // ends the loop through the catch.
                    indexOfEmailHeaderStarting = headerVal.IndexOf(" ", headerVal.IndexOf("8bit"));
                    indexOfEmail = headerVal.IndexOf("\"");
                    string strCN = headerVal.Substring(indexOfEmailHeaderStarting, indexOfEmail - indexOfEmailHeaderStarting);
                    // The common name runs from that space to the next double quote, with every
                    // "=22" and then every remaining '=' stripped.
                    strCN = strCN.Replace("=22", string.Empty).Replace("=", string.Empty);
                    headerVal = headerVal.Substring(indexOfEmail);
                    string strEmail = headerVal.Substring(headerVal.IndexOf('<') + 1, headerVal.IndexOf('>') - headerVal.IndexOf('<') - 1);
                    // Skips the '>' and four more characters before the text that follows the
                    // address.
                    indexOfEmailHeaderStarting = headerVal.IndexOf('>') + 5;
                    indexOfEmail = headerVal.IndexOf(headerName);
                    string allEmails = headerVal.Substring(indexOfEmailHeaderStarting, indexOfEmail - indexOfEmailHeaderStarting);
                    headerVal = headerVal.Substring(indexOfEmailHeaderStarting);
                    indexOfEmail = allEmails.LastIndexOf("=");
                    // Keeps the text up to and including its last '='; with no '=' present,
                    // LastIndexOf gives -1 and the text becomes empty.
                    allEmails = allEmails.Substring(0, indexOfEmail + 1);
                    lstUserWithEMail.Add(new ContactAndMail(strCN, strEmail, allEmails, null, null));
                    // Continues six characters past the next ';' to find the next marker.
                    headerVal = headerVal.Substring(headerVal.IndexOf(";") + 6);
                    indexOfEmailHeaderStarting = headerVal.IndexOf("<email@email.com>");
                    }
                catch (Exception exc)
                    {
                    // Malformed input ends the walk quietly, returning a partial or empty list.
                    break;
                    }
                }
            return lstUserWithEMail;
            }

        /// <summary>
        /// Writes one top-level entity: an optional default encoding line, its headers, a blank
        /// line, a non-blank body, each child through WriteMailEntity, then the closing boundary;
        /// any exception is swallowed, leaving what was already written in the stream.
        /// </summary>
        private void WriteMessageEntities(StreamWriter writer, NotesMIMEEntity entity)
            {
            try
                {
                string strBody = null;
                string strHeaders = entity.Headers;

                // Contains is case-sensitive, so a header spelled in other case gets the default
                // line added as well.
                if (!strHeaders.Contains("Content-Transfer-Encoding:"))
                    {
                    writer.WriteLine("Content-Transfer-Encoding: quoted-printable");
                    }

                writer.WriteLine(strHeaders);
                // The blank line separates the headers from the body, as MIME requires.
                writer.WriteLine();
                strBody = entity.ContentAsText;
                if (strBody != null && strBody.Trim().Length > 0)
                    {
                    writer.WriteLine(strBody);
                    }
                NotesMIMEEntity childEntity = entity.GetFirstChildEntity();
                while (childEntity != null)
                    {
                    WriteMailEntity(writer, childEntity);
                    childEntity = childEntity.GetNextSibling();
                    }
                writer.WriteLine(entity.BoundaryEnd);
                // Pushes the writer's buffer into the memory stream; ToMapiMessage loads that
                // stream after rewinding it, so text left in the buffer would be missing from the
                // message.
                writer.Flush();
                }
            catch (Exception exc)
                {
                }
            }

        /// <summary>
        /// Writes one part framed by its start and end boundaries and descends into the children of
        /// multipart content; errors are swallowed so a failing part does not stop its siblings.
        /// </summary>
        private void WriteMailEntity(StreamWriter writer, NotesMIMEEntity entity)
            {
            try
                {
                string contentType = entity.ContentType;
                string strHeaders = entity.Headers;
                if (entity.Encoding == MIME_ENCODING.ENC_IDENTITY_BINARY)
                    {
                    // Binary content is re-encoded as base64 so it can be written as text, and the
                    // headers are read again so the written headers match the new encoding.
                    entity.EncodeContent(MIME_ENCODING.ENC_BASE64);
                    strHeaders = entity.Headers;
                    }

                writer.Write(entity.BoundaryStart);
                writer.WriteLine(strHeaders);
                writer.WriteLine();
                writer.Write(entity.ContentAsText);
                // Only content types beginning with "multi" descend; the children are written in
                // sibling order before this part's end boundary.
                if (contentType.StartsWith("multi")) {

                    Domino.NotesMIMEEntity childEntity = entity.GetFirstChildEntity();
                    while (childEntity != null)
                        {
                        try
                            {
                            WriteMailEntity(writer, childEntity);
                            // If the recursive call throws before this line, childEntity does not
                            // advance and the loop repeats on the same entity. The recursive call
                            // has written the child's own children, so the walk goes on with its
                            // next sibling.
                            childEntity = childEntity.GetNextSibling();
                            }
                        catch (Exception exc)
                            {
                            }
                        }

                    }
                writer.Write(entity.BoundaryEnd);
                }
            catch (Exception exc)
                {
                }
            }

        //converts the notesdocument to mapimessage
        public MapiMessage ToMapiMessage(NotesDocument Mail)
            {

            MailMessage msg = new MailMessage();

            Session.ConvertMime = false;//to get the original headers and attachments in mime

            MemoryStream ms = new MemoryStream();

            StreamWriter msWriter = new StreamWriter(ms);
            try
                {
                NotesMIMEEntity child = Mail.GetMIMEEntity("($BODY)");
                if (child == null)
                    {
                    // The finally block still runs on this return, so ConvertMime is restored.
                    return ConvertNotesMessage(Mail);
                    }
                while (child != null)
                    {
                    try
                        {
                        WriteMessageEntities(msWriter, child);
                        }
                    catch (Exception exc)
                        {
                        }
                    // The writers have written the entity's children, so only its siblings are
                    // walked here.
                    child = child.GetNextSibling();
                    }

                // Rewinds the stream so Load reads the MIME text from its start.
                ms.Position = 0;
                msg = MailMessage.Load(ms);
                // Attachments parsed from the MIME text are dropped and rebuilt below from the
                // document's embedded files.
                msg.Attachments.Clear();
                // Conversion is switched back on before reading items and attachments, and is set
                // again in the finally block because the early return for documents without a
                // body skips this line.
                Session.ConvertMime = true;
                try
                    {
                    if (Mail.HasEmbedded)
                        {
                        object[] items = Mail.Items;

                        string fileName = string.Empty;
                        for (int i = 0; i < items.Length; i++)
                            {
                            NotesItem item = (NotesItem)items[i];
                            // Only items whose name equals this string are read, and each of their
                            // values is taken as an attachment name.
                            if (item.Name.Equals("It should be a file name")) {
                                object[] vals = item.Values;
                                for (int j = 0; j < vals.Length; j++)
                                    {
                                    try
                                        {
                                        NotesEmbeddedObject part = Mail.GetAttachment(vals[j].ToString());
                                        // GetFileName strips any directory part, and names that
                                        // end up empty, "." or ".." are skipped.
                                        string attachmentName = System.IO.Path.GetFileName(ConvertCharset(part.Name,"Any Method To Decode The File Name"));
                                        if (string.IsNullOrEmpty(attachmentName) || attachmentName == "." || attachmentName == "..")
                                            {
                                            continue;
                                            }
                                        // Files go straight into the temp folder under their own
                                        // names, are read into memory and deleted again.
                                        fileName = System.IO.Path.GetTempPath() + attachmentName;
                                        part.ExtractFile(fileName);
                                        // The file is read fully into memory before it is deleted,
                                        // so the attachment no longer needs the file on disk.
                                        msg.AddAttachment(new Attachment(new MemoryStream(File.ReadAllBytes(fileName)), attachmentName));
                                        File.Delete(fileName);
                                        }
                                    catch (Exception exc)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                catch (Exception exc)
                    {
                    }

                }
            finally
                {
                // The writer is disposed before the stream it writes into.
                msWriter.Dispose();
                ms.Dispose();
                Session.ConvertMime = true;
                }
            // The loaded MailMessage, with its rebuilt attachments, is converted to the MAPI form
            // returned to the caller.
            MapiMessage resultMsg = MapiMessage.FromMailMessage(msg);
            Session.ConvertMime = true;
            return resultMsg;
            }
        }
    }
