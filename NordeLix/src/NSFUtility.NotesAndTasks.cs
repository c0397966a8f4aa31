/*
 * Converts a Domino NotesDocument into Aspose note and task objects. Each converter first walks
 * the document's items once, matching them by item name; an item that matches again later
 * overwrites the earlier value. If HasEmbedded is true, it walks the items a second time, and each
 * value of a "$FILE" item names an attachment. That attachment is extracted to a path from
 * TempAttachmentPath, read into memory and deleted. The "Item" variants return the Mapi object
 * directly, the others serialize it to MSG and reload it as a MapiMessage, and ToMapiETask copies
 * some fields into an ExchangeTask; small helpers read object arrays, decode base64 and strip
 * tag-like text.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

using Aspose.Email;

using Domino;

using Aspose.Email.Mapi;
using Aspose.Email.Clients.Exchange.WebService;

namespace NordeLix
{
    public partial class NSFUtility
    {
						
				/// <summary>
				/// Returns the MapiNote without serializing it. Dates go through
				/// Convert.ToDateTime, which parses with the current culture, and then
				/// ToUniversalTime, which treats a parsed value of unspecified kind as local time.
				/// </summary>
				public MapiNote ToMapiNoteItem(NotesDocument Mail)
        {
          MapiNote Note = new MapiNote();
          Array items;

          items = (Array)Mail.Items;
          for (int i = 0; i < items.Length; i++)
          {
            Domino.NotesItem tmpitem = (Domino.NotesItem)items.GetValue(i);

            if (tmpitem.Name == "Subject")
            {
              Note.Subject = tmpitem.Text;
            }
            if (tmpitem.Name == "PostedDate")
            {
              Note.CreationDate = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
            }
            // Both item names write the same Body field, so when a document has both, whichever
            // comes later in Items is kept.
            if (tmpitem.Name == "Body" || tmpitem.Name == "Body9")
            {
              Note.Body = tmpitem.Text;
            }
            if (tmpitem.Name == "Categories")
            {
              // The whole item text becomes one category entry and is not split into several.
              Note.Categories = new string[] { tmpitem.Text };
            }

          }
          // Attachments 
          if (Mail.HasEmbedded)
          {
						// This second pass runs only when HasEmbedded is true and casts Items to
						// object[]; items other than "$FILE" are ignored.
						foreach(Domino.NotesItem item in (object[])Mail.Items)
						{
            if (item.Name.Equals("$FILE"))
						{
						var AttachName=(object[])item.Values;
						foreach(object filename in AttachName)
						{
							// GetAttachment is called again for each step. A name that is not a
							// plain file name makes TempAttachmentPath throw IOException, which
							// ends the whole conversion.
							string tempFile = TempAttachmentPath(Mail.GetAttachment(filename.ToString()).Name);
							Mail.GetAttachment(filename.ToString()).ExtractFile(tempFile);
							Note.Attachments.Add(Mail.GetAttachment(filename.ToString()).Name,
							File.ReadAllBytes(tempFile));
							File.Delete(tempFile);
						}
            }
            }
          }
          return  Note;
        }

        /// <summary>
        /// Maps the same fields as ToMapiNoteItem, then saves the note as MSG into memory and
        /// reloads it as a MapiMessage.
        /// </summary>
        public MapiMessage ToMapiNote(NotesDocument Mail)
        {
            MapiNote Note = new MapiNote();
            Array items;

            items = (Array)Mail.Items;
            for (int i = 0; i < items.Length; i++)
            {
                Domino.NotesItem tmpitem = (Domino.NotesItem)items.GetValue(i);

                if (tmpitem.Name == "Subject")
                {
                    Note.Subject = tmpitem.Text;
                }
                if (tmpitem.Name == "PostedDate")
                {
                  Note.CreationDate = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
                }
                if (tmpitem.Name == "Body" || tmpitem.Name == "Body9")
                {
                  Note.Body = tmpitem.Text;
                }
                if (tmpitem.Name == "Categories")
                {
                  Note.Categories = new string[] { tmpitem.Text };
                }

            }
            // Attachments 
            if (Mail.HasEmbedded)
            {
              foreach (Domino.NotesItem item in (object[])Mail.Items)
              {
                if (item.Name.Equals("$FILE"))
                {
                  var AttachName = (object[])item.Values;
                  foreach (object filename in AttachName)
                  {
                    string tempFile = TempAttachmentPath(Mail.GetAttachment(filename.ToString()).Name);
                    Mail.GetAttachment(filename.ToString()).ExtractFile(tempFile);
                    Note.Attachments.Add(Mail.GetAttachment(filename.ToString()).Name,
                    File.ReadAllBytes(tempFile));
                    File.Delete(tempFile);
                  }
                }
              }
            }
            MemoryStream ms = new MemoryStream();
            Note.Save(ms, NoteSaveFormat.Msg);
            // Save leaves the stream positioned at its end, so it is rewound before FromStream
            // reads it.
            ms.Position = 0;
            return MapiMessage.FromStream(ms);
        }
				
				/// <summary>
				/// Returns an unsaved MapiTask. PostedDate becomes StartDate, and only "Body" is
				/// read here, not "Body9".
				/// </summary>
				public  MapiTask ToMapiTaskItem(NotesDocument Mail)
				{
					MapiTask tasks = new MapiTask();
					Array items;

					items = (Array)Mail.Items;
					for (int i = 0; i < items.Length; i++)
					{
            Domino.NotesItem tmpitem = (Domino.NotesItem)items.GetValue(i);
						if (tmpitem.Name == "Subject")
						{
							tasks.Subject = tmpitem.Text;
						}
						if (tmpitem.Name == "PostedDate")
						{
							tasks.StartDate = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
						}
						if (tmpitem.Name == "DueDate")
						{
							tasks.DueDate = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
						}
						if (tmpitem.Name == "ActualCompletionDate")
						{
						// Only the presence of the item is tested: any value, even empty text,
						// marks the task Completed.
						tasks.Status = MapiTaskStatus.Completed;
						}
						if (tmpitem.Name == "Body")
						{
							tasks.Body = tmpitem.Text;
						}
						if (tmpitem.Name == "Categories")
						{
							tasks.Categories = new string[] { tmpitem.Text };
						}
            if (tmpitem.Name == "DateCompleted")
            {
              tasks.DateCompleted = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
            }
					}
					
					if (Mail.HasEmbedded)
					{
						foreach(Domino.NotesItem item in (object[])Mail.Items)
						{
							if (item.Name.Equals("$FILE"))
							{
								var AttachName=(object[])item.Values;
								foreach(object filename in AttachName)
								{
									string tempFile = TempAttachmentPath(Mail.GetAttachment(filename.ToString()).Name);
									Mail.GetAttachment(filename.ToString()).ExtractFile(tempFile);
									tasks.Attachments.Add(Mail.GetAttachment(filename.ToString()).Name,
									File.ReadAllBytes(tempFile));
									File.Delete(tempFile);
								}
							}
						}
					}
					return tasks;
				}

        /// <summary>
        /// Maps the same fields as ToMapiTaskItem, then round-trips the task through an in-memory
        /// MSG stream into a MapiMessage.
        /// </summary>
        public MapiMessage ToMapiTask(NotesDocument Mail)
        {
            MapiTask tasks = new MapiTask();
            Array items;

            items = (Array)Mail.Items;
            for (int i = 0; i < items.Length; i++)
            {
                Domino.NotesItem tmpitem = (Domino.NotesItem)items.GetValue(i);
                if (tmpitem.Name == "Subject")
                {
                    tasks.Subject = tmpitem.Text;
                }
                if (tmpitem.Name == "PostedDate")
                {
                    tasks.StartDate = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
                }
                if (tmpitem.Name == "DueDate")
                {
                  tasks.DueDate = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
                }
                if (tmpitem.Name == "ActualCompletionDate")
                {
                  tasks.Status = MapiTaskStatus.Completed;
                }
                if (tmpitem.Name == "Body")
                {
                    tasks.Body = tmpitem.Text;
                }
                if (tmpitem.Name == "Categories")
                {
                    tasks.Categories = new string[] { tmpitem.Text };
                }
                if (tmpitem.Name == "DateCompleted")
                {
                  tasks.DateCompleted = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
                }
            }

            if (Mail.HasEmbedded)
            {
              foreach (Domino.NotesItem item in (object[])Mail.Items)
              {
                if (item.Name.Equals("$FILE"))
                {
                  var AttachName = (object[])item.Values;
                  foreach (object filename in AttachName)
                  {
                    string tempFile = TempAttachmentPath(Mail.GetAttachment(filename.ToString()).Name);
                    Mail.GetAttachment(filename.ToString()).ExtractFile(tempFile);
                    tasks.Attachments.Add(Mail.GetAttachment(filename.ToString()).Name,
                        File.ReadAllBytes(tempFile));
                    File.Delete(tempFile);
                  }
                }
              }
            }
            MemoryStream ms = new MemoryStream();
            tasks.Save(ms, TaskSaveFormat.Msg);
            ms.Position = 0;
            return MapiMessage.FromStream(ms);
        }

				/// <summary>
				/// Fills an intermediate MapiTask, then copies only Subject, StartDate, DueDate and
				/// the attachments into the ExchangeTask it returns. Body, Categories, Status,
				/// DateCompleted and the message flags are set on the MapiTask alone and do not
				/// reach the result.
				/// </summary>
				public ExchangeTask ToMapiETask(NotesDocument Mail)
        {
          MapiTask tasks = new MapiTask();
					Array items;

					items = (Array)Mail.Items;
					for (int i = 0; i < items.Length; i++)
					{
            Domino.NotesItem tmpitem = (Domino.NotesItem)items.GetValue(i);
            if (tmpitem.Name == "Subject")
            {
              tasks.Subject = tmpitem.Text;
            }
            if (tmpitem.Name == "PostedDate")
            {
              tasks.StartDate = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
            }
            if (tmpitem.Name == "DueDate")
            {
              tasks.DueDate = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
            }
            if (tmpitem.Name == "ActualCompletionDate")
            {
              tasks.Status = MapiTaskStatus.Completed;
            }
            if (tmpitem.Name == "Body")
            {
              tasks.Body = tmpitem.Text;
            }
            if (tmpitem.Name == "Categories")
            {
              tasks.Categories = new string[] { tmpitem.Text };
            }
            if (tmpitem.Name == "DateCompleted")
            {
              tasks.DateCompleted = Convert.ToDateTime(tmpitem.Text).ToUniversalTime();
              // The submit flag is set only when a DateCompleted item exists, and it is set on the
              // intermediate MapiTask.
              tasks.SetMessageFlags(MapiMessageFlags.MSGFLAG_SUBMIT);
            }

          }
					
					if (Mail.HasEmbedded)
					{
						foreach(Domino.NotesItem item in (object[])Mail.Items)
						{
							if (item.Name.Equals("$FILE"))
							{
								var AttachName=(object[])item.Values;
								foreach(object filename in AttachName)
								{
									string tempFile = TempAttachmentPath(Mail.GetAttachment(filename.ToString()).Name);
									Mail.GetAttachment(filename.ToString()).ExtractFile(tempFile);
									tasks.Attachments.Add(Mail.GetAttachment(filename.ToString()).Name,
									File.ReadAllBytes(tempFile));
									File.Delete(tempFile);
								}
							}
						}
					}
					ExchangeTask eTask = new ExchangeTask();
					eTask.Subject = tasks.Subject;
					eTask.StartDate = tasks.StartDate;
					eTask.DueDate = tasks.DueDate;
					// The status is fixed to WaitingOnOthers whatever the document contains,
					// including a task marked completed above.
					eTask.Status = ExchangeTaskStatus.WaitingOnOthers;
					foreach (MapiAttachment attachment in tasks.Attachments)
					{
						// Each attachment's Content bytes are wrapped in a new MemoryStream and
						// keep their DisplayName as the file name.
						eTask.Attachments.Add(new Aspose.Email.Attachment(new MemoryStream(attachment.Content), attachment.DisplayName));
					}
					return eTask;
				}
				
				/// <summary>
				/// Null gives "". Otherwise the value must be an object array: new
				/// object[]{"A","B"} yields "A", a non-array throws InvalidCastException, and an
				/// empty array throws IndexOutOfRangeException.
				/// </summary>
				public string DisplayString(Object obj)
        {
            if (obj == null) return "";

            return ((object[])obj)[0].ToString();
        }
        /// <summary>
        /// Same as DisplayString but returns element i; for example index 1 of {"A","B"} gives "B",
        /// and an index outside the array throws.
        /// </summary>
        public string DisplayStringByIndex(Object o, int i)
        {
            if (o == null) return "";

            return ((object[])o)[i].ToString();

        }
				
				/// <summary>
				/// Decodes base64 to bytes and reads them as UTF-8, for example "SGk=" gives bytes
				/// 0x48 0x69, which is "Hi". Invalid base64 throws FormatException.
				/// </summary>
				private string Base64Decode(string text)
				{
					byte[] bytes = Convert.FromBase64String(text);
					return Encoding.UTF8.GetString(bytes);
				}
				
				private string CleanInput(string text)
				{
					// The lazy (.|\n)*? matches from each "<" to the nearest ">" and may cross
					// newlines. After the tags go, every backslash is removed too: "<b>Hi</b>\x"
					// becomes "Hix".
					Regex tags = new Regex(@"<(.|\n)*?>", RegexOptions.IgnoreCase);
					return tags.Replace(text, string.Empty).Replace(@"\", string.Empty);
				}
				
				/// <summary>
				/// Builds a full path directly inside the system temp folder. Path.GetFileName
				/// keeps only the last segment, so "dir/a.txt" becomes "&lt;temp&gt;/a.txt".
				/// </summary>
				private static string TempAttachmentPath(string name)
				{
					string tempDir = Path.GetFullPath(Path.GetTempPath());
					string fullPath = Path.GetFullPath(Path.Combine(tempDir, Path.GetFileName(name)));
					// These three checks require the result to lie under the temp folder, to be
					// longer than it, and to have the temp folder as its direct parent. For
					// example, an empty name resolves to the folder itself and fails the length
					// test, and ".." resolves to its parent and fails the prefix test.
					if (!fullPath.StartsWith(tempDir, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= tempDir.Length
						|| !string.Equals(Path.GetDirectoryName(fullPath), tempDir.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
					{
						throw new IOException("Attachment name is not a plain file name: " + name);
					}
					return fullPath;
				}
    }
}
