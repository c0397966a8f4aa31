// Replaces Aspose.Email for this project (the package is not served here): Outlook calendar
// items, notes and tasks, written as .msg through MsgKit and read back through MsgReader. Only
// the members the project calls. See README.md.
using System;
using System.IO;
using System.Linq;
using MsgReader.Outlook;
using MsgStorage = MsgReader.Outlook.Storage;

namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat
    {
        Msg
    }
}

namespace Aspose.Email.Mapi
{
    using Aspose.Email.Calendar;

    public enum NoteSaveFormat
    {
        Msg
    }

    public enum TaskSaveFormat
    {
        Msg
    }

    /// <summary>The task states, in the order Outlook numbers them.</summary>
    public enum MapiTaskStatus
    {
        NotStarted,
        InProgress,
        Completed,
        Waiting,
        Deferred
    }

    public class MapiCalendar
    {
        internal string Organizer;
        private readonly MapiRecipientCollection attendees;

        public MapiCalendar()
            : this(string.Empty, string.Empty, string.Empty, default(DateTime), default(DateTime))
        {
        }

        public MapiCalendar(string location, string summary, string description, DateTime startDate, DateTime endDate)
            : this(location, summary, description, startDate, endDate, string.Empty, new MapiRecipientCollection())
        {
        }

        public MapiCalendar(string location, string summary, string description, DateTime startDate, DateTime endDate, string organizer, MapiRecipientCollection attendees)
        {
            Location = location;
            Subject = summary;
            Body = description;
            StartDate = startDate;
            EndDate = endDate;
            Organizer = organizer;
            this.attendees = attendees;
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public string Location { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsAllDay { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderDelta { get; set; }
        public string ReminderFileParameter { get; set; }
        public int Sequence { get; set; }
        public string Uid { get; set; }
        public string[] Categories { get; set; } = new string[0];
        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();
        internal MapiMessageFlags Flags;

        /// <summary>
        /// The flags are only ORed into an internal field, and Save here never writes them; in
        /// Aspose.Email, the message flags set this way are stored with the saved item.
        /// </summary>
        public void SetMessageFlags(MapiMessageFlags flags)
        {
            Flags |= flags;
        }

        /// <summary>An appointment with the organizer as sender and the attendees as recipients.</summary>
        public void Save(Stream stream, AppointmentSaveFormat format)
        {
            MsgKit.Appointment item = new MsgKit.Appointment(new MsgKit.Sender(Organizer ?? string.Empty, Organizer ?? string.Empty), Subject ?? string.Empty);
            item.Location = Location;
            item.MeetingStart = StartDate;
            item.MeetingEnd = EndDate;
            item.AllDay = IsAllDay;
            attendees.AddTo(item.Recipients);
            item.AddProperty(MsgKit.NamedPropertyTags.PidLidReminderSet, ReminderSet);
            item.AddProperty(MsgKit.NamedPropertyTags.PidLidReminderDelta, ReminderDelta);
            item.AddProperty(MsgKit.NamedPropertyTags.PidLidAppointmentSequence, Sequence);
            if (!string.IsNullOrEmpty(ReminderFileParameter)) item.AddProperty(MsgKit.NamedPropertyTags.PidLidReminderFileParameter, ReminderFileParameter);
            MsgWriter.Save(item, Body, Attachments, stream);
        }

        public void Save(string path, AppointmentSaveFormat format)
        {
            using (FileStream file = File.Create(path))
            {
                Save(file, format);
            }
        }

        internal static MapiCalendar Read(MsgStorage.Message msg, MapiMessage m, string[] categories)
        {
            MsgStorage.Appointment a = msg.Appointment;
            MapiCalendar calendar = new MapiCalendar(a.Location, m.Subject, m.Body, a.Start.HasValue ? a.Start.Value.UtcDateTime : default(DateTime), a.End.HasValue ? a.End.Value.UtcDateTime : default(DateTime), m.SenderEmailAddress, m.Recipients);
            calendar.Categories = categories;
            calendar.Attachments.AddRange(m.Attachments);
            return calendar;
        }
    }

    public class MapiNote
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime CreationDate { get; set; }
        public string[] Categories { get; set; } = new string[0];
        public MapiAttachmentCollection Attachments { get; internal set; } = new MapiAttachmentCollection();

        /// <summary>A message of class IPM.StickyNote.</summary>
        public void Save(Stream stream, NoteSaveFormat format)
        {
            MsgKit.Email item = new MsgKit.Email(new MsgKit.Sender(string.Empty, string.Empty), Subject ?? string.Empty);
            MsgWriter.Save(item, Body, Attachments, stream, "IPM.StickyNote", CreationDate == default(DateTime) ? (DateTime?)null : CreationDate);
        }
    }

    public class MapiTask
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime DateCompleted { get; set; }
        public MapiTaskStatus Status { get; set; }
        public string[] Categories { get; set; } = new string[0];
        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();
        internal MapiMessageFlags Flags;

        /// <summary>
        /// As with MapiCalendar, the flags are kept only in memory, and Save here does not write
        /// them; Aspose.Email stores them with the saved task.
        /// </summary>
        public void SetMessageFlags(MapiMessageFlags flags)
        {
            Flags |= flags;
        }

        public void Save(Stream stream, TaskSaveFormat format)
        {
            MsgKit.Task item = new MsgKit.Task(new MsgKit.Sender(string.Empty, string.Empty), Subject ?? string.Empty);
            if (StartDate != default(DateTime)) item.StartDate = StartDate;
            if (DueDate != default(DateTime)) item.DueDate = DueDate;
            item.Status = (MsgKit.Enums.TaskStatus)(int)Status;
            if (DateCompleted != default(DateTime)) item.AddProperty(MsgKit.NamedPropertyTags.PidLidTaskDateCompleted, DateCompleted);
            MsgWriter.Save(item, Body, Attachments, stream);
        }

        internal static MapiTask Read(MsgStorage.Message msg, MapiMessage m, string[] categories)
        {
            MsgStorage.Task t = msg.Task;
            MapiTask task = new MapiTask { Subject = m.Subject, Body = m.Body, Categories = categories };
            if (t.StartDate.HasValue) task.StartDate = t.StartDate.Value.UtcDateTime;
            if (t.DueDate.HasValue) task.DueDate = t.DueDate.Value.UtcDateTime;
            if (t.CompleteTime.HasValue) task.DateCompleted = t.CompleteTime.Value.UtcDateTime;
            if (t.Status.HasValue) task.Status = (MapiTaskStatus)(int)t.Status.Value;
            task.Attachments.AddRange(m.Attachments);
            return task;
        }
    }
}
