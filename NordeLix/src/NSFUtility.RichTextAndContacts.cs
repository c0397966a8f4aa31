/*
 * Turns Domino rich-text XML into HTML, and Notes contact documents into Aspose MAPI contacts.
 * HtmlFromRichText walks a node recursively. It wraps data and text nodes in div elements and
 * passes table nodes to HtmlFromTable, which calls HtmlFromRichText again for each cell body, so
 * the two methods recurse together through nested tables. ToMapiContactItem and ToMapiContact copy
 * named Notes items into MapiContact fields one at a time, each in its own try block, so a failing
 * item leaves only that field unset. Both then copy $FILE attachments through temporary files.
 * ToMapiContact also builds multi-line work and home addresses and round-trips the contact through
 * an in-memory MSG stream to return a MapiMessage.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Domino;
using Aspose.Email.Mapi;
namespace NordeLix
{
    /// <summary>
    /// Represents NSF domino file utility functions.
    /// </summary>
    public partial class NSFUtility
    {
        #region Helper
        /// <summary>
        /// Extracts html from the data, text and table nodes of a rich text xml node.
        /// </summary>
        /// <returns>string</returns>
        private string HtmlFromRichText(XmlNode Nod)
        {
            // Starts empty, so a node whose name matches none of the branches below returns an
            // empty string and its content is dropped from the output.
            string html = string.Empty;
            // Names are compared with exact, case-sensitive string equality, so "Data" or "DATA"
            // would not take this branch.
            if (Nod.Name == "data")
            {
                // InnerXml keeps any child markup, so the node's content goes into the div as-is,
                // tags included, rather than as plain text.
                html = html + "<div>" + Nod.InnerXml + "</div>";

            }
            else if (Nod.Name == "body")
            {
                // The body and html branches do nothing themselves: they concatenate their
                // children's results in document order. For example, a body holding a text node
                // and then a table yields "<div>…</div><table>…</table>".
                foreach (XmlNode child in Nod.ChildNodes)
                {
                    html += HtmlFromRichText(child);

                }
            }
            else if (Nod.Name == "html")
            {
                foreach (XmlNode child in Nod.ChildNodes)
                {
                    html += HtmlFromRichText(child);
                }

            }
            else if (Nod.Name == "text")
            {
                // Only the first child's InnerText is used. A text node with no children has a
                // null FirstChild, and the resulting NullReferenceException propagates to the
                // caller.
                html = html + "<div>" + Nod.FirstChild.InnerText + "</div>";

            }
            else if (Nod.Name == "<text></text>")
            {
                html += Nod.OuterXml.Replace("<text></text>", "");

            }
            else if (Nod.Name == "table")
            {
                // HtmlFromTable closes the table itself.
                html = html + HtmlFromTable(Nod);

            }

            // The result is the concatenation built by whichever single branch matched, or empty
            // if none did.
            return html;
        }

        /// <summary>
        /// Generate html table format based on table properties.
        /// </summary>
        /// <returns>string</returns>
        private string HtmlFromTable(XmlNode Nod)
        {
            // The opening tag carries no attributes; all colour, border, width and size styling is
            // placed on the tr and td elements built below.
            string html = "<table>";
            // The table's direct children hold both tablecolumn and tablecell nodes at the same
            // level, so this one list is scanned twice, once per node kind.
            XmlNodeList trnodes = Nod.ChildNodes;
            // The fallback used when a BORDERCOLOR attribute is absent. It is not reassigned in
            // this method, so an absent attribute yields an empty border colour and no
            // border-color rule.
            string bordercolor = string.Empty;
            string color = string.Empty;
            string BorderColor = string.Empty;
            string size = string.Empty;
            string Style = string.Empty;

            List<string> columnWidths = new List<string>();
            foreach (XmlNode column in trnodes)
            {
                if (column.Name == "tablecolumn")
                {
                    XmlNode att = column.Attributes.GetNamedItem("width");
                    // A column without a width attribute is recorded as "0", so the list keeps one
                    // entry per tablecolumn, in document order.
                    columnWidths.Add(att != null ? att.Value : "0");

                }
            }

            // Each tablecell child of the table becomes one HTML row; children with any other
            // name, such as tablecolumn, are passed over in this loop.
            foreach (XmlNode row in trnodes)
            {
                // The try block wraps a single row, so an exception raised while building one row
                // is caught and the loop moves on to the next row.
                try
                {
                    if (row.Name == "tablecell")
                    {
                        // Reset at the start of every row so one row's colour, border or style
                        // cannot carry over into the next.
                        color = string.Empty;
                        BorderColor = string.Empty;
                        Style = string.Empty;
                        color = row.Attributes.GetNamedItem("bgcolor") != null ? row.Attributes.GetNamedItem("bgcolor").Value : string.Empty;
                        // A BORDERCOLOR of exactly "FFFFFF" gets a leading "#". Any other value is
                        // used exactly as written, and an absent attribute falls back to
                        // bordercolor.
                        BorderColor = row.Attributes.GetNamedItem("BORDERCOLOR") != null ? ((row.Attributes.GetNamedItem("BORDERCOLOR").Value == "FFFFFF") ? "#FFFFFF" : row.Attributes.GetNamedItem("BORDERCOLOR").Value) : bordercolor;
                        // The colour is read as hex, so a value such as "00FF00" is kept. A value of
                        // "0" or "1" is skipped, so only values above 1 produce a background
                        // colour.
                        if (color != string.Empty && Convert.ToInt32(color, 16) > 1)
                        {
                            Style = Style + "background-color:#" + color + ";";
                        }
                        if (BorderColor != string.Empty)
                        {
                            Style = Style + "border-color:" + BorderColor + ";";
                        }
                        // The row's style is written in single quotes. A row with no usable
                        // colours gives "<tr style = ''>".
                        html = html + "<tr style = '" + Style + "'>";
                        XmlNodeList data = row.ChildNodes;

                        // Only body children of the row become table cells; any other child node
                        // is skipped without output.
                        for (int i = 0; i < data.Count; i++)
                        {
                            // Cleared per cell so the row-level colour and border values just used
                            // for the tr are not reused in the td style.
                            color = string.Empty;
                            BorderColor = string.Empty;
                            size = string.Empty;
                            Style = string.Empty;
                            XmlNode cell = data[i];
                            if (cell.Name == "body")
                            {
                                if (cell.Attributes.GetNamedItem("align") != null)
                                {
                                    XmlNode al = cell.Attributes.GetNamedItem("align");
                                    string align = al.Value;
                                }
                                // A missing width becomes "0", and the value is copied into the
                                // style unchanged. For example, width "120" produces "width:120;",
                                // so every cell style begins with a width rule.
                                string width = cell.Attributes.GetNamedItem("width") != null ? cell.Attributes.GetNamedItem("width").Value : "0";
                                color = cell.Attributes.GetNamedItem("bgcolor") != null ? cell.Attributes.GetNamedItem("bgcolor").Value : string.Empty;
                                size = cell.Attributes.GetNamedItem("size") != null ? cell.Attributes.GetNamedItem("size").Value : string.Empty;
                                // Same rule as the row: exactly "FFFFFF" becomes "#FFFFFF", other
                                // values pass through, and absence falls back to bordercolor.
                                BorderColor = cell.Attributes.GetNamedItem("BORDERCOLOR") != null ? (cell.Attributes.GetNamedItem("BORDERCOLOR").Value == "FFFFFF" ? "#FFFFFF" : cell.Attributes.GetNamedItem("BORDERCOLOR").Value) : bordercolor;
                                Style = Style + "width:" + width + ";";
                                if (BorderColor != string.Empty)
                                {
                                    Style = Style + "border-color:" + BorderColor + ";";
                                }

                                // Same hex rule as the row colour. A value that is not valid hex
                                // makes Convert.ToInt32 throw a FormatException, which the
                                // row-level catch receives.
                                if (color != string.Empty && Convert.ToInt32(color, 16) > 1)
                                {
                                    Style = Style + "background-color:#" + color + ";";
                                }
                                // Size must parse as a base-10 integer, and only values above 1 are
                                // emitted. For example, size "12" adds "Font-Size:12;", and "12pt"
                                // adds nothing.
                                int fontSize;
                                if (size != string.Empty && int.TryParse(size, out fontSize) && fontSize > 1)
                                {
                                    Style = Style + "Font-Size:" + size + ";";
                                }
                                // Rules are appended in the order width, border-color,
                                // background-color, Font-Size. Trace: width "100", bgcolor
                                // "FF0000", no border, size "10" gives "<td
                                // style='width:100;background-color:#FF0000;Font-Size:10;'>".
                                html = html + "<td style='" + Style + "'>";
                                // The cell body is rendered through the general rich-text walker,
                                // so a table nested inside a cell comes back into HtmlFromTable
                                // recursively.
                                html = html + HtmlFromRichText(cell);
                                html += "</td>";
                            }
                        }
                        html += "</tr>";
                    }
                }
                catch (Exception ex)
                {

                }
            }
            // Appended after all rows, so a table with no tablecell children still yields
            // "<table></table>".
            html += "</table>";
            return html;

        }
        
        #endregion

        #region MapiContact
        /// <summary>
        /// Converts notes Mail to MapiContactItem.
        /// </summary>
        /// <returns>MapiContactItem</returns>
        public MapiContact ToMapiContactItem(NotesDocument Mail)
        {
            // A new contact; every field below is filled independently of the others, and any
            // field whose item cannot be read keeps its default.
            MapiContact contact = new MapiContact();

            try
            {
                // The rich-text Body item goes through DisplayString, and if that fails the contact body
                // stays empty.
                contact.Body = DisplayString(Mail.GetItemValue("Body"));
            }
            catch (Exception ex) { }
            // Each item is read in its own try block, so a failure on one Notes item, such as an
            // absent or unreadable item, skips only that field and processing continues.
            try
            {
                contact.NameInfo.Nickname = Mail.GetFirstItem("Nickname").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.CompanyName = Mail.GetFirstItem("CompanyName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.Title = Mail.GetFirstItem("Title").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.DepartmentName = Mail.GetFirstItem("Department").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PersonalInfo.Location = Mail.GetFirstItem("MapURL").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PersonalInfo.Notes = Mail.GetFirstItem("Comment").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.Assistant = Mail.GetFirstItem("AssistantName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.ManagerName = Mail.GetFirstItem("ManagerName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PersonalInfo.SpouseName = Mail.GetFirstItem("Spouse").Text;
            }
            catch (Exception ex) { }
            try
            {
                // OfficePhoneNumber fills both the business number here and the primary number in
                // the next block.
                contact.Telephones.BusinessTelephoneNumber = Mail.GetFirstItem("OfficePhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.PrimaryTelephoneNumber = Mail.GetFirstItem("OfficePhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                // The fax number is written into the contact's BusinessFax entry; a failure there
                // leaves the business fax empty.
                contact.ElectronicAddresses.BusinessFax.FaxNumber = Mail.GetFirstItem("OffFaxPhonenumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.MobileTelephoneNumber = Mail.GetFirstItem("CellPhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.HomeTelephoneNumber = Mail.GetFirstItem("HomePhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ElectronicAddresses.HomeFax.FaxNumber = Mail.GetFirstItem("HomeFaxPhone").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PersonalInfo.PersonalHomePage = Mail.GetFirstItem("HomeWebpageURL").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.PostalCode = Mail.GetFirstItem("OfficeZIP").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.Country = Mail.GetFirstItem("OfficeCountry").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.PostalCode = Mail.GetFirstItem("HomeZip").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.Country = Mail.GetFirstItem("HomeCountry").Text;
            }
            catch (Exception ex) { }
            try
            {
                // Convert.ToDateTime parses the item text with the current culture. Text that does
                // not parse, including an empty string, throws a FormatException and leaves
                // Birthday unset.
                contact.Events.Birthday = Convert.ToDateTime(Mail.GetFirstItem("Birthday").Text);
            }
            catch (Exception ex) { }
            try
            {
                // The display name is taken from the FirstName item alone; the same item also
                // fills GivenName further down.
                contact.NameInfo.DisplayName = Mail.GetFirstItem("FirstName").Text;

            }
            catch (Exception ex) { }
            try
            {
                // The AreaCode item's text is stored as the contact's other telephone number.
                contact.Telephones.OtherTelephoneNumber = Mail.GetFirstItem("AreaCode").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.PagerTelephoneNumber = Mail.GetFirstItem("Pager").Text;
            }

            catch (Exception ex) { }
            try
            {
                // Parsed like Birthday: text that Convert.ToDateTime cannot parse leaves the
                // anniversary unset.
                contact.Events.WeddingAnniversary = Convert.ToDateTime(Mail.GetFirstItem("Anniversary").Text);
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Nickname = Mail.GetFirstItem("Nickname").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Surname = Mail.GetFirstItem("LastName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.Street = Mail.GetFirstItem("OfficeStreetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.City = Mail.GetFirstItem("OfficeCity").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.StateOrProvince = Mail.GetFirstItem("OfficeState").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.Street = Mail.GetFirstItem("HomeStreetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.City = Mail.GetFirstItem("HomeCity").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.StateOrProvince = Mail.GetFirstItem("HomeState").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.GivenName = Mail.GetFirstItem("FirstName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Initials = Mail.GetFirstItem("MiddleInitial").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Surname = Mail.GetFirstItem("LastName").Text;
            }
            catch (Exception ex) { }
            try
            {
                // InternetAddress fills both the default address here and Email1 in the next
                // block, so the two always match when the item is readable.
                contact.ElectronicAddresses.DefaultEmailAddress.EmailAddress = Mail.GetFirstItem("InternetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ElectronicAddresses.Email1.EmailAddress = Mail.GetFirstItem("InternetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                // OtherInternetAddress goes to the second address slot, independently of the
                // first.
                contact.ElectronicAddresses.Email2.EmailAddress = Mail.GetFirstItem("OtherInternetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.MiddleName = Mail.GetFirstItem("MiddleName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.AssistantTelephoneNumber = Mail.GetFirstItem("AssistantPhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.Home2TelephoneNumber = Mail.GetFirstItem("OtherPhone").Text;
            }
            catch (Exception ex) { }
            try
            {
                // A constant setting, applied regardless of what the document contains.
                contact.ElectronicAddresses.UseAutocomplete = true;
            }
            catch (Exception ex) { }
            // Attachments are looked at only when the document reports embedded objects; otherwise
            // the contact is returned with no attachments.
            if (Mail.HasEmbedded)
            {
                // Items comes back as an object array, and each element is treated as a NotesItem
                // in the loop below.
                Object[] field = (Object[])Mail.Items;

                foreach (NotesItem a in field)
                {
                    // Only items named exactly "$FILE" are considered. Their Values array holds
                    // one attachment name per entry, and each name is resolved through
                    // GetAttachment.
                    if (a.Name.Equals("$FILE"))
                    {
                        Object[] fileNames = (Object[])a.Values;

                        for (int i = 0; i < fileNames.Length; ++i)
                        {
                            // A random file name in the temp folder gives each attachment its own
                            // path, so attachments with the same name do not overwrite each other
                            // on disk.
                            string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                            // The attachment is extracted to disk and read back as bytes. It is
                            // added under the attachment object's own Name, not the temp file
                            // name.
                            Mail.GetAttachment(fileNames[i].ToString()).ExtractFile(tempFile);
                            contact.Attachments.Add(Mail.GetAttachment(fileNames[i].ToString()).Name, File.ReadAllBytes(tempFile));
                            // The temp file is removed once its bytes are held by the contact's
                            // attachment collection.
                            File.Delete(tempFile);
                        }
                    }
                }
            }
            // The contact is returned with whatever fields and attachments were filled.
            return contact;
        }

        /// <summary>
        /// Converts notes Mail to MapiContact.
        /// </summary>
        /// <returns>MapiMessage</returns>
        public MapiMessage ToMapiContact(NotesDocument Mail)
        {
            // Fills the same fields from the same items as ToMapiContactItem. It then composes the
            // full address text and returns a MapiMessage instead of the contact itself.
            MapiContact contact = new MapiContact();

            // Body text comes from DisplayString over the rich-text Body item, as in
            // ToMapiContactItem.
            try
            {
                contact.Body = DisplayString(Mail.GetItemValue("Body"));
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Nickname = Mail.GetFirstItem("Nickname").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.CompanyName = Mail.GetFirstItem("CompanyName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.Title = Mail.GetFirstItem("Title").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.DepartmentName = Mail.GetFirstItem("Department").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PersonalInfo.Location = Mail.GetFirstItem("MapURL").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PersonalInfo.Notes = Mail.GetFirstItem("Comment").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.Assistant = Mail.GetFirstItem("AssistantName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ProfessionalInfo.ManagerName = Mail.GetFirstItem("ManagerName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PersonalInfo.SpouseName = Mail.GetFirstItem("Spouse").Text;
            }
            catch (Exception ex) { }
            try
            {
                // As in ToMapiContactItem, one office number fills both business and primary
                // telephone fields.
                contact.Telephones.BusinessTelephoneNumber = Mail.GetFirstItem("OfficePhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.PrimaryTelephoneNumber = Mail.GetFirstItem("OfficePhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ElectronicAddresses.BusinessFax.FaxNumber = Mail.GetFirstItem("OffFaxPhonenumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.MobileTelephoneNumber = Mail.GetFirstItem("CellPhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.HomeTelephoneNumber = Mail.GetFirstItem("HomePhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ElectronicAddresses.HomeFax.FaxNumber = Mail.GetFirstItem("HomeFaxPhone").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PersonalInfo.PersonalHomePage = Mail.GetFirstItem("HomeWebpageURL").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.PostalCode = Mail.GetFirstItem("OfficeZIP").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.Country = Mail.GetFirstItem("OfficeCountry").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.PostalCode = Mail.GetFirstItem("HomeZip").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.Country = Mail.GetFirstItem("HomeCountry").Text;
            }
            catch (Exception ex) { }
            try
            {
                // Culture-dependent date parse; unparseable text leaves Birthday at its default.
                contact.Events.Birthday = Convert.ToDateTime(Mail.GetFirstItem("Birthday").Text);
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.DisplayName = Mail.GetFirstItem("FirstName").Text;

            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.OtherTelephoneNumber = Mail.GetFirstItem("AreaCode").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.PagerTelephoneNumber = Mail.GetFirstItem("Pager").Text;
            }

            catch (Exception ex) { }
            try
            {
                contact.Events.WeddingAnniversary = Convert.ToDateTime(Mail.GetFirstItem("Anniversary").Text);
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Nickname = Mail.GetFirstItem("Nickname").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Surname = Mail.GetFirstItem("LastName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.Street = Mail.GetFirstItem("OfficeStreetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.City = Mail.GetFirstItem("OfficeCity").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.StateOrProvince = Mail.GetFirstItem("OfficeState").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.Street = Mail.GetFirstItem("HomeStreetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.City = Mail.GetFirstItem("HomeCity").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.StateOrProvince = Mail.GetFirstItem("HomeState").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.GivenName = Mail.GetFirstItem("FirstName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Initials = Mail.GetFirstItem("MiddleInitial").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.Surname = Mail.GetFirstItem("LastName").Text;
            }
            catch (Exception ex) { }
            try
            {
                // The same InternetAddress value goes to both the default address and Email1.
                contact.ElectronicAddresses.DefaultEmailAddress.EmailAddress = Mail.GetFirstItem("InternetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ElectronicAddresses.Email1.EmailAddress = Mail.GetFirstItem("InternetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.ElectronicAddresses.Email2.EmailAddress = Mail.GetFirstItem("OtherInternetAddress").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.NameInfo.MiddleName = Mail.GetFirstItem("MiddleName").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.AssistantTelephoneNumber = Mail.GetFirstItem("AssistantPhoneNumber").Text;
            }
            catch (Exception ex) { }
            try
            {
                contact.Telephones.Home2TelephoneNumber = Mail.GetFirstItem("OtherPhone").Text;
            }
            catch (Exception ex) { }
            try
            {
                // Must run after Street, City, StateOrProvince, PostalCode and Country have been
                // assigned above, since it reads those fields back. Moving it earlier would build
                // the address from unset parts.
                contact.PhysicalAddresses.WorkAddress.Address = contact.PhysicalAddresses.WorkAddress.Street;
            }
            catch (Exception ex) { }
            try
            {
                // Each later part is appended after a CRLF, even when that part is empty. For
                // example, Street "S", City "C" and empty state, postal code and country give
                // "S\r\nC\r\n\r\n\r\n".
                contact.PhysicalAddresses.WorkAddress.Address += "\r\n" + contact.PhysicalAddresses.WorkAddress.City;
            }
            catch (Exception ex) { }
            try
            {
                // The order Street, City, StateOrProvince, PostalCode, Country fixes the line
                // order of the composed work address.
                contact.PhysicalAddresses.WorkAddress.Address += "\r\n" + contact.PhysicalAddresses.WorkAddress.StateOrProvince;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.Address += "\r\n" + contact.PhysicalAddresses.WorkAddress.PostalCode;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.WorkAddress.Address += "\r\n" + contact.PhysicalAddresses.WorkAddress.Country;
            }
            catch (Exception ex) { }
            try
            {
                // The home address is composed the same way and in the same order as the work
                // address, from the home fields set earlier.
                contact.PhysicalAddresses.HomeAddress.Address = contact.PhysicalAddresses.HomeAddress.Street;
            }
            catch (Exception ex) { }
            try
            {
                // As with the work address, an empty part still adds its CRLF, so the home address
                // always has the same number of line breaks.
                contact.PhysicalAddresses.HomeAddress.Address += "\r\n" + contact.PhysicalAddresses.HomeAddress.City;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.Address += "\r\n" + contact.PhysicalAddresses.HomeAddress.StateOrProvince;
            }
            catch (Exception ex) { }
            try
            {
                contact.PhysicalAddresses.HomeAddress.Address += "\r\n" + contact.PhysicalAddresses.HomeAddress.PostalCode;
            }
            catch (Exception ex) { }
            try
            {
                // Country is the last line of the composed home address.
                contact.PhysicalAddresses.HomeAddress.Address += "\r\n" + contact.PhysicalAddresses.HomeAddress.Country;
            }
            catch (Exception ex) { }
            try
            {
                // Applied after all data fields, before attachments and serialisation.
                contact.ElectronicAddresses.UseAutocomplete = true;
            }
            catch (Exception ex) { }
            MemoryStream outputStream1;
            // The attachment copy is the same as in ToMapiContactItem: $FILE items are extracted
            // through temporary files and added as bytes.
            if (Mail.HasEmbedded)
            {
                Object[] field = (Object[])Mail.Items;

                foreach (NotesItem a in field)
                {
                    if (a.Name.Equals("$FILE"))
                    {
                        Object[] fileNames = (Object[])a.Values;

                        for (int i = 0; i < fileNames.Length; ++i)
                        {
                            // The random temp name keeps two attachments with the same name from
                            // colliding on disk.
                            string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                            Mail.GetAttachment(fileNames[i].ToString()).ExtractFile(tempFile);
                            contact.Attachments.Add(Mail.GetAttachment(fileNames[i].ToString()).Name, File.ReadAllBytes(tempFile));

                            // Each temp file is deleted after its bytes have been added to the
                            // contact.
                            File.Delete(tempFile);
                        }
                    }
                }
            }
            // The contact is serialised to memory in MSG format, so the result can be returned as
            // a message object rather than a contact.
            outputStream1 = new MemoryStream();
            contact.Save(outputStream1, ContactSaveFormat.Msg);
            // Save leaves the position at the end of the written bytes. Rewinding to 0 makes
            // FromStream read the MSG from its start.
            outputStream1.Position = 0;
            // The returned message is rebuilt from the MSG bytes, so it carries the contact fields
            // and attachments set above.
            return MapiMessage.FromStream(outputStream1);
        }

        #endregion
    }
}
