/*
 * Converts one Domino calendar document into an Aspose MapiMessage. ToMapiCalendar reads the
 * document's recipients, sender, appointment type, reminder, identity, text and date items into a
 * MapiCalendar. It copies $FILE attachments through temporary files named by
 * GetCalendarAttachmentTempPath, then saves the calendar as MSG in memory and reloads it as a
 * message. Entries whose single start does not convert are dated through mapiCalendarOccurrences,
 * which lives outside the method, so the order in which documents are converted decides which date
 * each one gets.
 */
using System;
using System.IO;
using Domino;
using Aspose.Email.Mapi;
using Aspose.Email.Calendar;


namespace NordeLix
{
	public partial class NSFUtility
	{
		public MapiMessage ToMapiCalendar(NotesDocument Mail)
		{
			// This placeholder is replaced in every branch of the appointment-type chain below.
			MapiCalendar mapiCalendar = new MapiCalendar();
            MapiRecipientCollection mapiRecipientCollection = new MapiRecipientCollection();
            // One try wraps both loops, so a SendTo value that cannot be cast to object[] also
            // skips CopyTo.
            try
            {
                // Each name has its own try, so a name that fails to add is skipped and the rest
                // are still added.
                foreach (string str in (object[])Mail.GetItemValue("SendTo"))
                {
                    try
                    {

                        if (str != string.Empty)
                        {
                            // Example: "CN=Ann/O=Org" becomes "Ann@Org".
                            mapiRecipientCollection.Add(str.ToString().Replace("CN=", string.Empty).Replace("/O=", "@"), string.Empty, MapiRecipientType.MAPI_TO);
                        }
                    }
                    catch (Exception exception)
                    {
                    }
                }
                foreach (string str2 in (object[])Mail.GetItemValue("CopyTo"))
                {
                    try
                    {

                        if (str2 != string.Empty)
                        {
                            mapiRecipientCollection.Add(str2.ToString().Replace("CN=", string.Empty).Replace("/O=", "@"), string.Empty, MapiRecipientType.MAPI_CC);
                        }
                    }
                    catch (Exception exception2)
                    {
                    }
                }
            }
            catch (Exception exception3)
            {
            }
            // The sender address is set on the returned message at the end, because only the "3"
            // branch passes it to the calendar constructor.
            string email = DisplayString(Mail.GetItemValue("From"));
            if (email.Contains("CN="))
            {
                // Example: "CN=Ann/OU=Sales/O=Org" becomes "Ann@Org": every OU part is dropped.
                email = System.Text.RegularExpressions.Regex.Replace(email.Replace("CN=", string.Empty), "/OU=[^/]*", string.Empty).Replace("/O=", "@");
            }
            // Any slash still left becomes '@', so "Ann/Org" gives "Ann@Org".
            email=email.Replace('/','@');
            string appointmentType = DisplayString(Mail.GetItemValue("AppointmentType"));
            // Only type "3" gets the organizer and the recipient collection. "2" also sets
            // IsAllDay, and any other value, including empty, falls to "Tentative".
            if (appointmentType == "1")
            {
                mapiCalendar = new MapiCalendar(string.Empty, string.Empty, "Meeting", DateTime.Now, DateTime.Now);
            }
            else if (appointmentType == "2")
            {
                mapiCalendar = new MapiCalendar(string.Empty, string.Empty, "AllDayEvent", DateTime.Now, DateTime.Now);
                mapiCalendar.IsAllDay = true;
            }
            else if (appointmentType == "3")
            {
                mapiCalendar = new MapiCalendar(string.Empty, string.Empty, "Appointment", DateTime.Now, DateTime.Now, email, mapiRecipientCollection);
            }
            else if (appointmentType == "4")
            {
                mapiCalendar = new MapiCalendar(string.Empty, string.Empty, "WorkingElsewhere", DateTime.Now, DateTime.Now);
            }
            else
            {
                mapiCalendar = new MapiCalendar(string.Empty, string.Empty, "Tentative", DateTime.Now, DateTime.Now);
            }
            bool res = false;
            // Only text that bool.TryParse reads as true, such as "True" or "true", sets the
            // reminder. "1" or an empty value leaves it off.
            mapiCalendar.ReminderSet = bool.TryParse(DisplayString(Mail.GetItemValue("Reminderset")), out res) && res == true;
            if (mapiCalendar.ReminderSet)
            {
                try
                {
                    // Both reminder fields share one try, so non-numeric minutes also skip
                    // ReminderFileParameter.
                    mapiCalendar.ReminderDelta = int.Parse(DisplayString(Mail.GetItemValue("ReminderMinutes")));
                    mapiCalendar.ReminderFileParameter = DisplayString(Mail.GetItemValue("ReminderFileName"));
                }
                catch (Exception) { }
            }
            try
            {
                mapiCalendar.Sequence = int.Parse(DisplayString(Mail.GetItemValue("CalendarSequenceNum")));
            }
            catch (Exception) { }
            try
            {
                mapiCalendar.Uid = DisplayString(Mail.GetItemValue("CalendarUID"));
            }
            catch (Exception) { }
            try
            {
            // Each value of a multi-value Categories item becomes one category string.
            mapiCalendar.Categories = Array.ConvertAll(Mail.GetItemValue("Categories"), o => o.ToString());
            }
            catch (Exception) { }
            try
            {
                mapiCalendar.Body = Mail.GetFirstItem("Body").Text;
            }
            catch (Exception) { }
            try
            {
                mapiCalendar.Location = DisplayString(Mail.GetItemValue("Location"));
            }
            catch (Exception) { }
            try
            {
                mapiCalendar.Subject = RemoveXmlns(Mail.GetFirstItem("Subject").Text, "All");           
            }
            catch
            {

            }
            // The constructors above set the start to now; it is cleared so that a start that does
            // not parse leaves the default value that the check below tests.
            mapiCalendar.StartDate = default(DateTime);
            try
            {               
                mapiCalendar.StartDate = Convert.ToDateTime(Mail.GetFirstItem("StartDateTime").Text).ToUniversalTime();
                                              
            }
            catch
            {

            }
            try
            {
                mapiCalendar.EndDate = Convert.ToDateTime(Mail.GetFirstItem("EndDateTime").Text).ToUniversalTime();
            }
            catch
            {

            }
            // Marks the saved message as already read.
            mapiCalendar.SetMessageFlags(MapiMessageFlags.MSGFLAG_EVERREAD);

            // Reached when the StartDateTime item text did not convert, since the start was
            // cleared to the default just above.
            if (mapiCalendar.StartDate == default(DateTime))
            {
                // A date that does not convert leaves StartDate and EndDate where they are.
                try
                {
                    string dayMask = string.Empty;
                    object[] days = (object[])Mail.GetItemValue("DayOfWeekMask");
                    // In this branch the same subject and day mask share a running count. Example:
                    // subject "Standup" with mask values "1" and "3" gives key "Standup13". The
                    // first call adds the key with count 1 and uses DisplayString. The second call
                    // reads the values at index 1 and raises the count to 2.
                    if (DisplayString(Mail.GetItemValue("CalendarDateTime")) == "1")
                    {
                        foreach (object dd in days)
                        {
                            dayMask += dd.ToString();
                        }
                        // Contains, Add and the indexer act on the shared table, so the count
                        // carries over to the next document with the same key.
                        if (mapiCalendarOccurrences.Contains(mapiCalendar.Subject + dayMask))
                        {
                            mapiCalendar.StartDate = Convert.ToDateTime(DisplayStringByIndex(Mail.GetItemValue("StartDateTime"), (int)mapiCalendarOccurrences[mapiCalendar.Subject + dayMask])).ToUniversalTime();
                            mapiCalendar.EndDate = Convert.ToDateTime(DisplayStringByIndex(Mail.GetItemValue("EndDateTime"), (int)mapiCalendarOccurrences[mapiCalendar.Subject + dayMask])).ToUniversalTime();
                            mapiCalendarOccurrences[mapiCalendar.Subject + dayMask] = (int)mapiCalendarOccurrences[mapiCalendar.Subject + dayMask] + 1;
                        }
                        else
                        {
                            mapiCalendarOccurrences.Add(mapiCalendar.Subject + dayMask, 1);
                            mapiCalendar.StartDate = Convert.ToDateTime(DisplayString(Mail.GetItemValue("StartDateTime"))).ToUniversalTime();
                            mapiCalendar.EndDate = Convert.ToDateTime(DisplayString(Mail.GetItemValue("EndDateTime"))).ToUniversalTime();
                        }
                    }
                    else
                    {
                        mapiCalendar.StartDate = Convert.ToDateTime(DisplayString(Mail.GetItemValue("StartDateTime"))).ToUniversalTime();
                        mapiCalendar.EndDate = Convert.ToDateTime(DisplayString(Mail.GetItemValue("EndDateTime"))).ToUniversalTime();
                    }
                }
                catch
                {

                }
            }
            // This loop has no catch, so an extraction, read or delete error ends the whole
            // conversion and reaches the caller.
            if (Mail.HasEmbedded)
            {
                foreach (NotesItem item in (object[])Mail.Items)
                {
                    // Each $FILE item's values are attachment names. Each one is extracted to a
                    // unique temp file, read fully into memory, added to the calendar, and then
                    // deleted.
                    if (item.Name.Equals("$FILE"))
                        {
                        object[] fileName = (object[])item.Values;
                        for (int i = 0; i < fileName.Length; i++)
                        {
                            string tempAttachmentPath = GetCalendarAttachmentTempPath(Mail.GetAttachment(fileName[i].ToString()).Name);
                            Mail.GetAttachment(fileName[i].ToString()).ExtractFile(tempAttachmentPath);
                            mapiCalendar.Attachments.Add(Mail.GetAttachment(fileName[i].ToString()).Name, File.ReadAllBytes(tempAttachmentPath));
                            File.Delete(tempAttachmentPath);
                        }
                    }
                }
            }
            MemoryStream msgStream = new MemoryStream();
            // The calendar is written as MSG and read back so the method can return a MapiMessage.
            mapiCalendar.Save(msgStream, AppointmentSaveFormat.Msg);
            // Rewinds the stream so FromStream reads from the first byte rather than from the end
            // left by Save.
            msgStream.Position = 0;
            MapiMessage mOut;
            mOut = MapiMessage.FromStream(msgStream);
            mOut.SenderEmailAddress = email;
            return mOut;
		}

		private static string GetCalendarAttachmentTempPath(string attachmentName)
		{
			// Only the file name part is kept, so a name holding directory parts still lands
			// inside the temp folder. Empty, "." and ".." names are replaced by a random GUID
			// name. A random GUID comes before the name too, so no other file is overwritten.
			string name = Path.GetFileName(attachmentName ?? string.Empty);
			if (string.IsNullOrEmpty(name) || name == "." || name == "..")
			{
				name = Guid.NewGuid().ToString("N");
			}
			// Example: "report.pdf" becomes the temp folder joined with 32 hex digits, a dash and
			// "report.pdf".
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + name);
		}
	}
}
