/*
 * Builds an Aspose MapiCalendar from a Lotus Notes document by reading named items, whose names
 * are decoded at runtime by StringDecryptor.ENCRYPT, and copying them into calendar fields. Most
 * reads sit in their own try block, so one missing or unparseable item leaves only that field at
 * its default. When the direct start-date read gives nothing, dates come from the item's value
 * list, and a counter kept outside the method picks which occurrence of a repeating entry this
 * document gets. The subject and body are then decorated with sender details, dates are shifted to
 * UTC, and embedded attachments are copied in through temporary files.
 */
using System;
using System.IO;
using Aspose.Email.Mapi;
using Domino;

namespace NordeLix
{
    public partial class NSFUtility
    {
        /// <summary>
        /// Returns a calendar even when every read fails. In that case it still carries the read
        /// flag, the subject suffix and the UTC-shifted dates.
        /// </summary>
        public MapiCalendar ToCalendar(NotesDocument Mail)
        {
            // Each following field gets its own try/catch so that a failure, such as a missing
            // item or a bad cast, affects only that field.
            MapiCalendar mapicalendar = new MapiCalendar();
            try
            {
                mapicalendar.Body = Mail.GetFirstItem(StringDecryptor.ENCRYPT(new byte[] { 53, 178, 92, 20, 45, 252, 132, 12, 23, 248, 22, 21, 236, 164, 117, 167 }, new byte[] { 48, 42, 256 - 84, 13 })).Text;
            }
            catch (Exception)
            {
            }
            try
            {
                mapicalendar.Location = this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 23, 121, 4, 112, 59, 160, 233, 89, 67, 170, 180, 115, 105, 136, 108, 16, 243, 56, 243 }, new byte[] { 102, 14, 88, 30, 74, 216, 192 })));
            }
            catch (Exception) { }
            try
            {
                // The raw subject text goes through RemoveXmlns along with a second decoded
                // string. This subject is the one later used as the occurrence key, before the
                // sender suffix is added at the end.
                mapicalendar.Subject = this.RemoveXmlns(Mail.GetFirstItem(StringDecryptor.ENCRYPT(new byte[] { 46, 21, 106, 244, 222, 212, 221, 190, 193, 202, 235, 228, 242, 215, 205, 131 }, new byte[] { 189, 114, 57 })).Text, StringDecryptor.ENCRYPT(new byte[] { 140, 83, 52, 136, 169, 149, 160, 146, 164, 177, 208, 223, 211, 214, 174, 134 }, new byte[] { 207, 52, 84, 243, 154, 185, 175 }));
            }
            catch (Exception)
            {

            }
            try
            {
                // Convert.ToDateTime throws FormatException on unparseable text, which is caught.
                // StartDate then stays at default(DateTime), and that is what triggers the
                // fallback below.
                mapicalendar.StartDate = Convert.ToDateTime(Mail.GetFirstItem(StringDecryptor.ENCRYPT(new byte[] { 177, 69, 42, 5, 85, 119, 63, 221, 155, 132, 206, 202, 223, 141, 195, 82 }, new byte[] { 227, 48, 76, 113, 33, 18, 175 })).Text);
            }
            catch (Exception)
            {

            }

            try
            {
                mapicalendar.EndDate = Convert.ToDateTime(Mail.GetFirstItem(StringDecryptor.ENCRYPT(new byte[] { 96, 39, 54, 244, 120, 79, 112, 109, 31, 112, 234, 51, 150, 212, 16, 79 }, new byte[] { 18, 85, 90, 135, 28, 49, 31 })).Text);
            }
            catch (Exception)
            {

            }
            // Marks the message as having been read at least once.
            mapicalendar.SetMessageFlags(MapiMessageFlags.MSGFLAG_EVERREAD);
            // A start date still at its default means the direct text read above failed or was
            // empty. The dates are then taken from the item's value list, and for repeating
            // entries the shared calendarOccurrences counter picks which occurrence this document
            // gets.
            if (mapicalendar.StartDate == default(DateTime))
            {
                // A date that does not convert leaves StartDate and EndDate where they are.
                try
                {
                    // The cast on the next line throws when the item value is not an array. That
                    // skips the whole fallback, including the non-repeating branch, and leaves
                    // both dates at their defaults.
                    string list = string.Empty;
                    object[] values = (object[])Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 179, 213, 159, 214, 121, 30, 9, 78, 116, 49, 9, 7, 52, 70, 102, 40, 54, 2, 111, 129, 95, 168, 123, 252, 158, 252, 139, 205, 163, 116, 77, 207, 185, 226 }, new byte[] { 208, 189, 234, 187, 22, 127, 117, 32, 20, 67, 97, 101, 80, 46 }));
                    if (this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 170, 68, 229, 113, 8, 136, 72, 170, 20, 181, 45, 50, 23, 110, 131, 190 }, new byte[] { 205, 91, 254, 216, 222, 213, 188 }))) == StringDecryptor.ENCRYPT(new byte[] { 158, 94, 48, 41, 76, 34, 185, 110, 229, 139, 75, 127, 139, 4, 191, 208 }, new byte[] { 55, 40, 83, 12, 32, 82, 107, 140 }))
                    {
                        // Values are joined with no separator, and the key is Subject plus that
                        // joined text. For example, values "A","B" with subject "S" give the key
                        // "SAB".
                        foreach (object item in values) list += item.ToString();
                        // The first document with a key stores 1 and takes the plain value. The
                        // next takes index 1 and stores 2, the third takes index 2, and so on. The
                        // counter is not a local, so it carries over between calls.
                        if (calendarOccurrences.Contains(mapicalendar.Subject + list))
                        {
                            mapicalendar.StartDate = Convert.ToDateTime(this.DisplayStringByIndex(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 177, 69, 42, 5, 85, 119, 63, 221, 155, 132, 206, 202, 223, 141, 195, 82 }, new byte[] { 227, 48, 76, 113, 33, 18, 175 })), (int)calendarOccurrences[mapicalendar.Subject + list]));
                            mapicalendar.EndDate = Convert.ToDateTime(this.DisplayStringByIndex(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 96, 39, 54, 244, 120, 79, 112, 109, 31, 112, 234, 51, 150, 212, 16, 79 }, new byte[] { 18, 85, 90, 135, 28, 49, 31 })), (int)calendarOccurrences[mapicalendar.Subject + list]));

                            // The counter moves forward only after both dates were read. If a
                            // conversion throws, the same index is reused next time.
                            calendarOccurrences[mapicalendar.Subject + list] = (int)calendarOccurrences[mapicalendar.Subject + list] + 1;
                        }
                        else
                        {
                            calendarOccurrences.Add(mapicalendar.Subject + list, 1);
                            mapicalendar.StartDate = Convert.ToDateTime(this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 177, 69, 42, 5, 85, 119, 63, 221, 155, 132, 206, 202, 223, 141, 195, 82 }, new byte[] { 227, 48, 76, 113, 33, 18, 175 }))));
                            mapicalendar.EndDate = Convert.ToDateTime(this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 96, 39, 54, 244, 120, 79, 112, 109, 31, 112, 234, 51, 150, 212, 16, 79 }, new byte[] { 18, 85, 90, 135, 28, 49, 31 }))));
                        }
                    }
                    else
                    {
                        mapicalendar.StartDate = Convert.ToDateTime(this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 177, 69, 42, 5, 85, 119, 63, 221, 155, 132, 206, 202, 223, 141, 195, 82 }, new byte[] { 227, 48, 76, 113, 33, 18, 175 }))));
                        mapicalendar.EndDate = Convert.ToDateTime(this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 96, 39, 54, 244, 120, 79, 112, 109, 31, 112, 234, 51, 150, 212, 16, 79 }, new byte[] { 18, 85, 90, 135, 28, 49, 31 }))));
                    }
                }
                catch (Exception)
                {

                }
            }
            bool reminder = false;
            // ReminderSet is true only when the text parses as a boolean and is true. An
            // unparseable value, empty text or "false" all give false. This line has no try, so a
            // throw here ends the method.
            mapicalendar.ReminderSet = bool.TryParse(this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 170, 13, 13, 117, 175, 34, 183, 223, 255, 203, 107, 15, 243, 70, 112, 128 }, new byte[] { 204, 71, 122, 16 }))), out reminder) && reminder;
            if (mapicalendar.ReminderSet)
            {
                try
                {
                    // If int.Parse fails, ReminderFileParameter on the next line is never set,
                    // because both share one try block.
                    mapicalendar.ReminderDelta = int.Parse(this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 16, 68, 93, 103, 199, 132, 231, 109, 61, 79, 62, 151, 223, 108, 151, 112, 133, 163, 119, 254 }, new byte[] { 76, 37, 56, 30, 179, 224, 187, 26 }))));
                    mapicalendar.ReminderFileParameter = this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 62, 202, 166, 70, 153, 226, 254, 141, 114, 80, 227, 135, 125, 238, 30, 229, 212, 25, 36, 81 }, new byte[] { 79, 163, 206, 50 })));
                }
                catch (Exception)
                {
                }
            }
            try
            {
                mapicalendar.Sequence = int.Parse(this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 42, 68, 11, 162, 150, 214, 88, 15, 150, 168, 126, 128 }, new byte[] { 69, 37, 100, 208, 229, 135, 41, 98 }))));
            }
            catch (Exception)
            {

            }
            try
            {
                mapicalendar.Uid = this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 176, 129, 190, 11, 206, 113, 160, 14, 143, 163, 49, 237, 13, 167, 9 }, new byte[] { 197, 242, 202, 110, 162, 18, 200, 102 })));
            }
            catch (Exception)
            {

            }
            string SenderName = string.Empty;
            // Not wrapped in try, so an exception from this read reaches the caller. The resulting
            // text is only used to extend the subject.
            string convertedString = this.DisplayString(Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 81, 155, 15, 32, 184, 47, 177, 84, 81, 114, 181, 135, 200, 111, 230, 177, 88, 6, 210, 215, 206, 53, 194 }, new byte[] { 226, 53, 171, 85, 129, 67, 255, 94, 57 })));
            // Only when the first marker is present are it and a second marker stripped and a
            // third sequence replaced by a single character.
            if (convertedString.Contains(StringDecryptor.ENCRYPT(new byte[] { 70, 253 }, new byte[] { 248, 213, 242 })))
            {
                convertedString = convertedString.Replace(StringDecryptor.ENCRYPT(new byte[] { 70, 253 }, new byte[] { 248, 213, 242 }), string.Empty).Replace(StringDecryptor.ENCRYPT(new byte[] { 28, 188 }, new byte[] { 63, 208, 129 }), string.Empty).Replace(StringDecryptor.ENCRYPT(new byte[] { 184, 161, 8 }, new byte[] { 218, 128, 237 }), StringDecryptor.ENCRYPT(new byte[] { 64 }, new byte[] { 52 }));
            }
            // Appends a decoded prefix, the cleaned text and a decoded suffix to the subject. This
            // runs after the occurrence key was built, so the key never includes it.
            mapicalendar.Subject = mapicalendar.Subject + StringDecryptor.ENCRYPT(new byte[] { 61, 195, 225, 224, 73, 92, 73, 36, 142, 221, 21, 11, 155, 31, 135, 6, 219, 214, 82, 83, 143, 214, 252 }, new byte[] { 81, 188 }) + convertedString + StringDecryptor.ENCRYPT(new byte[] { 99, 224, 173, 175 }, new byte[] { 118 });
            // Convert.ToDateTime usually gives Kind Unspecified, which ToUniversalTime treats as
            // local time. This must run after the fallback above, because that fallback tests for
            // the unconverted default.
            mapicalendar.StartDate = mapicalendar.StartDate.ToUniversalTime();
            mapicalendar.EndDate = mapicalendar.EndDate.ToUniversalTime();
            try
            {
                // If the item value is not an array, the cast throws and the body keeps its
                // earlier content.
                foreach (object item in (object[])Mail.GetItemValue(StringDecryptor.ENCRYPT(new byte[] { 33, 135, 243, 85, 135, 170, 150, 58, 27, 37 }, new byte[] { 114, 50, 134, 34, 229, 218 })))
                {
                    try
                    {
                        // Every entry is followed by a decoded separator, including the last one,
                        // and a failing ToString drops only that entry.
                        SenderName = SenderName + item.ToString() + StringDecryptor.ENCRYPT(new byte[] { 227, 252 }, new byte[] { 159, 166 });
                    }
                    catch (Exception)
                    {
                    }
                }
                SenderName = SenderName.Replace(StringDecryptor.ENCRYPT(new byte[] { 70, 253 }, new byte[] { 248, 213, 242 }), string.Empty).Replace(StringDecryptor.ENCRYPT(new byte[] { 71, 12, 246, 167, 224, 199, 110, 113, 153, 161, 28, 245, 179 }, new byte[] { 136, 226, 216, 216, 140, 139, 31, 26, 251 }), StringDecryptor.ENCRYPT(new byte[] { 64 }, new byte[] { 52 }));
                // The sender line goes in front of the existing body, so the earlier body read is
                // kept after it.
                mapicalendar.Body = StringDecryptor.ENCRYPT(new byte[] { 0, 163, 62, 184, 104, 144, 238, 190, 53, 64, 136, 29, 210, 186, 84, 127 }, new byte[] { 113, 194, 75, 217, 59, 236, 210, 222, 44 }) + SenderName + StringDecryptor.ENCRYPT(new byte[] { 72, 229, 103, 61 }, new byte[] { 63 }) + mapicalendar.Body;
            }
            catch (Exception)
            {

            }
            if (Mail.HasEmbedded)
            {
                // Each element of Items is cast to NotesItem by the foreach. A different element
                // type throws outside any try here.
                foreach (NotesItem item in (object[])Mail.Items)
                {
                    if (item.Name.Equals(StringDecryptor.ENCRYPT(new byte[] { 32, 86, 222, 242, 77, 81, 229, 87, 62, 34, 135, 51, 169, 233 }, new byte[] { 76, 58, 191, 146, 32 })))
                    {
                        // Each value of the matching item is taken as an attachment name and
                        // looked up with GetAttachment.
                        object[] atts = (object[])item.Values;
                        for (int k = 0; k < atts.Length; k++)
                        {
                            string attachmentName = Mail.GetAttachment(atts[k].ToString()).Name;
                            string tempFolder = Path.GetFullPath(Path.GetTempPath());
                            // GetFileName drops any directory part of the attachment name.
                            // GetFullPath then resolves the name against the temp folder, and the
                            // check below skips any result that lands outside it.
                            string tempFile = Path.GetFullPath(Path.Combine(tempFolder, Path.GetFileName(attachmentName)));
                            if (!tempFile.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // The attachment is looked up a second time by the same name and
                            // written to the temp path. An existing file there is the library's
                            // concern.
                            Mail.GetAttachment(atts[k].ToString()).ExtractFile(tempFile);
                            // The calendar attachment keeps the original name, not the reduced
                            // file name. Its bytes are read before the file is removed.
                            mapicalendar.Attachments.Add(attachmentName, System.IO.File.ReadAllBytes(tempFile));
                            // No try covers this loop, so a failed read leaves the temp file in
                            // place and the exception reaches the caller.
                            File.Delete(tempFile);
                        }
                    }
                }
            }
            // Fields whose reads failed keep MapiCalendar's defaults.
            return mapicalendar;
        }
    }
}
