// Replaces Aspose.Email for this project (the package is not served here): the common part of
// writing an Outlook item as .msg through MsgKit. See README.md.
using System;
using System.IO;
using System.Text;
using Aspose.Email.Mapi;
using OpenMcdf;

namespace Aspose.Email
{
    internal static class MsgWriter
    {
        /// <summary>
        /// Writes the item with its body and attachments. The categories are left out: MsgKit
        /// writes a multi-valued property in a form that breaks the file. MsgKit has no class of
        /// its own for some kinds (a sticky note) and sets the creation time itself, so these two
        /// properties are written into the saved compound file afterwards when given.
        /// </summary>
        internal static void Save(MsgKit.Email item, string body, MapiAttachmentCollection attachments, Stream stream, string messageClass = null, DateTime? created = null)
        {
            item.BodyText = body;
            attachments.AddTo(item);
            MemoryStream msg = new MemoryStream();
            // Each kind hides Email.Save with a Save of its own that writes its class.
            if (item is MsgKit.Task) ((MsgKit.Task)item).Save(msg);
            else if (item is MsgKit.Appointment) ((MsgKit.Appointment)item).Save(msg);
            else if (item is MsgKit.Contact) ((MsgKit.Contact)item).Save(msg);
            else item.Save(msg);
            item.Dispose();
            if (messageClass != null || created.HasValue)
            {
                using (RootStorage root = RootStorage.Open(msg, StorageModeFlags.LeaveOpen))
                {
                    MemoryStream read = new MemoryStream();
                    using (CfbStream s = root.OpenStream("__properties_version1.0"))
                    {
                        s.CopyTo(read);
                    }
                    byte[] props = read.ToArray();
                    for (int i = 32; i + 16 <= props.Length; i += 16)
                    {
                        uint tag = BitConverter.ToUInt32(props, i);
                        if (tag == 0x001A001F && messageClass != null)
                        {
                            byte[] text = Encoding.Unicode.GetBytes(messageClass);
                            using (CfbStream s = root.OpenStream("__substg1.0_001A001F"))
                            {
                                int extra = BitConverter.ToInt32(props, i + 8) - (int)s.Length;
                                s.SetLength(0);
                                s.Write(text, 0, text.Length);
                                BitConverter.GetBytes(text.Length + extra).CopyTo(props, i + 8);
                            }
                        }
                        else if (tag == 0x30070040 && created.HasValue)
                        {
                            BitConverter.GetBytes(created.Value.ToUniversalTime().ToFileTimeUtc()).CopyTo(props, i + 8);
                        }
                    }
                    using (CfbStream s = root.OpenStream("__properties_version1.0"))
                    {
                        s.Write(props, 0, props.Length);
                    }
                    root.Flush(true);
                }
            }
            msg.WriteTo(stream);
        }
    }
}
