// Replaces Aspose.Email for this project (the package is not served here): an Exchange task and
// a PST folder tree as plain in-memory objects; nothing talks to a server or reads a PST file.
// Only the members the project calls. See README.md.
using System.Collections.Generic;

namespace Aspose.Email.Clients.Exchange.WebService
{
    public enum ExchangeTaskStatus
    {
        NotStarted,
        WaitingOnOthers
    }

    public class ExchangeTask
    {
        public string Subject { get; set; }
        public System.DateTime StartDate { get; set; }
        public System.DateTime DueDate { get; set; }
        public ExchangeTaskStatus Status { get; set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();
    }
}

namespace Aspose.Email.Storage.Pst
{
    public class PersonalStorage
    {
    }

    public class FolderInfo
    {
        private readonly List<FolderInfo> subFolders = new List<FolderInfo>();

        public string DisplayName { get; set; }

        public bool HasSubFolders
        {
            get { return subFolders.Count > 0; }
        }

        public List<FolderInfo> GetSubFolders()
        {
            return subFolders;
        }
    }
}
