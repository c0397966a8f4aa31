/*
 * Converts a Notes calendar document into an Aspose MAPI calendar item. Attendees and the sender
 * are read first, then AppointmentType picks which MapiCalendar constructor to use. Reminder,
 * identity, text and date fields are copied one by one, and a read that fails leaves that property
 * as it was. If no start time was read, the date arrays are used, indexed through
 * mapiCalendarItemOccurrences, which is shared across calls. Embedded files are copied in last as
 * attachments.
 */
using System;
using System.Linq;
using Domino;
using Aspose.Email;
using Aspose.Email.Mapi;
using System.IO;



namespace NordeLix
{
    public partial class NSFUtility
    {


        public MapiCalendar ToMapiCalendarItem(NotesDocument Mail)
        {
            // Replaced in every branch of the AppointmentType check below, so this instance is
            // never returned.
            MapiCalendar calendar = new MapiCalendar();
            MapiRecipientCollection recipientCollection = new MapiRecipientCollection();

            try
            {
                // Names lose "CN=" and their slashes become spaces, so "CN=X/OU=Y" becomes "X
                // OU=Y". Empty entries are skipped, and a failing entry is skipped on its own. If
                // either item is not an object array, the outer catch ends the attendee loops,
                // keeping whatever was added before.
                foreach (string s in (object[])Mail.GetItemValue("OptionalAttendees")) { try { if (s != string.Empty) { recipientCollection.Add(s.ToString().Replace("CN=", string.Empty).Replace("/", " "), string.Empty, MapiRecipientType.MAPI_TO); } } catch (Exception ex) { } }
                foreach (string s in (object[])Mail.GetItemValue("RequiredAttendees")) { try { if (s != string.Empty) { recipientCollection.Add(s.ToString().Replace("CN=", string.Empty).Replace("/", " "), string.Empty, MapiRecipientType.MAPI_CC); } } catch (Exception ex) { } }
            }
            catch (Exception ex) { }


            string from = DisplayString(Mail.GetItemValue("From"));
            if (from.Contains("CN="))
            {
                // After this branch no slash is left, so the '@' replacement on the next line only
                // changes values without "CN=", such as "x/y", which becomes "x@y".
                from = from.Replace("CN=", string.Empty).Replace("O=Lincoln", string.Empty).Replace("/", " ");
            }
            from = from.Replace('/', '@');

            string type = DisplayString(Mail.GetItemValue("AppointmentType"));

            // Codes are compared as strings, and anything unmatched, including an empty value,
            // gets the anchor type. Only type "3" passes the sender and the attendees collected
            // above.
            if (type == "0")
            {
                calendar = new MapiCalendar(string.Empty, string.Empty, "IPTYPEAPPOINTMENT", DateTime.Now, DateTime.Now);
            }
            else if (type == "2")
            {
                calendar = new MapiCalendar(string.Empty, string.Empty, "IPTYPEEVENT", DateTime.Now, DateTime.Now);

                calendar.IsAllDay = true;
            }
            else if (type == "3")
            {
                calendar = new MapiCalendar(string.Empty, string.Empty, "IPTYPEMEETING", DateTime.Now, DateTime.Now, from, recipientCollection);
            }
            else if (type == "1")
            {
                calendar = new MapiCalendar(string.Empty, string.Empty, "IPTYPEREMINDER", DateTime.Now, DateTime.Now);
            }
            else
            {
                calendar = new MapiCalendar(string.Empty, string.Empty, "IPTYPEANCHOR", DateTime.Now, DateTime.Now);
            }

            bool reminderSet = false;

            // Only a value that bool.TryParse accepts, such as "True" or "true", turns the
            // reminder on. Anything else leaves it off.
            calendar.ReminderSet = bool.TryParse(DisplayString(Mail.GetItemValue("Reminderset")), out reminderSet) && reminderSet;

            if (calendar.ReminderSet)
            {
                try
                {
                    // Both reminder values share one try, so a ReminderMinutes value that is not
                    // an integer also skips the sound file.
                    calendar.ReminderDelta = int.Parse(DisplayString(Mail.GetItemValue("ReminderMinutes")));
                    calendar.ReminderFileParameter = DisplayString(Mail.GetItemValue("ReminderSoundFile"));
                }
                catch (Exception ex) { }
            }

            // Each field has its own try, so one failed read does not stop the ones after it.
            try { calendar.Sequence = int.Parse(DisplayString(Mail.GetItemValue("Appointmentsequencenum"))); }
            catch (Exception ex) { }
            try { calendar.Uid = DisplayString(Mail.GetItemValue("UID")); }
            catch (Exception ex) { }
            try { calendar.Categories = Array.ConvertAll(Mail.GetItemValue("Categories"), o => o.ToString()); }
            catch (Exception ex) { }
            try { calendar.Body = Mail.GetFirstItem("Body").Text; }
            catch (Exception ex) { }
            try { calendar.Location = DisplayString(Mail.GetItemValue("Location")); }
            catch (Exception ex) { }
            try { calendar.Subject = RemoveXmlns(Mail.GetFirstItem("Subject").Text, "\\-"); }
            catch (Exception ex) { }
            // Times are converted to UTC; if parsing fails, StartDate stays at its default value,
            // which the check below tests. The constructors above set it to now, so it is cleared.
            calendar.StartDate = default(DateTime);
            try { calendar.StartDate = Convert.ToDateTime(Mail.GetFirstItem("StartDateTime").Text).ToUniversalTime(); }
            catch (Exception ex) { }
            try { calendar.EndDate = Convert.ToDateTime(Mail.GetFirstItem("EndDateTime").Text).ToUniversalTime(); }
            catch (Exception ex) { }
            // Sets the MAPI flag that marks the item as having been read.
            calendar.SetMessageFlags(MapiMessageFlags.MSGFLAG_EVERREAD);

            // When no start time came through, the dates are taken from the item arrays;
            // mapiCalendarItemOccurrences, keyed by subject plus the joined EnteredDates, counts
            // how many copies of a repeating entry have been seen so far.
            if (calendar.StartDate == default(DateTime))
            {
                // A date that does not convert leaves StartDate and EndDate where they are.
                try
                {
                    string enteredDates = string.Empty;

                    // A value that is not an array throws here, and the catch below leaves the
                    // dates unset.
                    Array dates = (Array)Mail.GetItemValue("EnteredDates");

                    if (DisplayString(Mail.GetItemValue("AllDayEvent")) == "0")
                    {
                        foreach (object o in dates) { enteredDates += o.ToString(); }
                        // The key uses the Subject set above, so a subject that failed to read
                        // makes the key just the joined dates.
                        if (mapiCalendarItemOccurrences.Contains(calendar.Subject + enteredDates))
                        {
                            // The stored count is used as the array index. The second sighting
                            // reads index 1, then stores 2 for the third.
                            calendar.StartDate = Convert.ToDateTime(DisplayStringByIndex(Mail.GetItemValue("StartDateTime"), (int)mapiCalendarItemOccurrences[calendar.Subject + enteredDates])).ToUniversalTime();
                            calendar.EndDate = Convert.ToDateTime(DisplayStringByIndex(Mail.GetItemValue("EndDateTime"), (int)mapiCalendarItemOccurrences[calendar.Subject + enteredDates])).ToUniversalTime();
                            mapiCalendarItemOccurrences[calendar.Subject + enteredDates] = (int)mapiCalendarItemOccurrences[calendar.Subject + enteredDates] + 1;
                        }
                        else
                        {
                            // The first sighting stores 1 and reads the first value through
                            // DisplayString, so index 0 is not looked up through the counter.
                            mapiCalendarItemOccurrences.Add(calendar.Subject + enteredDates, 1);
                            calendar.StartDate = Convert.ToDateTime(DisplayString(Mail.GetItemValue("StartDateTime"))).ToUniversalTime();
                            calendar.EndDate = Convert.ToDateTime(DisplayString(Mail.GetItemValue("EndDateTime"))).ToUniversalTime();
                        }
                    }
                    else
                    {
                        calendar.StartDate = Convert.ToDateTime(DisplayString(Mail.GetItemValue("StartDateTime"))).ToUniversalTime();
                        calendar.EndDate = Convert.ToDateTime(DisplayString(Mail.GetItemValue("EndDateTime"))).ToUniversalTime();
                    }
                }
                catch (Exception ex) { }
            }
            if (Mail.HasEmbedded)
            {
                // Every value of a "$FILE" item names an attachment. It is extracted to a random
                // temp file, read back as bytes under the attachment's own name, and the file is
                // then deleted. Exceptions here are not caught and leave the method.
                foreach (NotesItem i in (object[])Mail.Items)
                {
                    if (i.Name.Equals("$FILE"))
                    {
                        foreach (object s in (object[])i.Values)
                        {
                            string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                            Mail.GetAttachment(s.ToString()).ExtractFile(tempFile);
                            calendar.Attachments.Add(Mail.GetAttachment(s.ToString()).Name, System.IO.File.ReadAllBytes(tempFile));
                            File.Delete(tempFile);
                        }
                    }
                }
            }


            return calendar;
        }

    }
}
