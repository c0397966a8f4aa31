// Replaces Aspose.Email for this project (the package is not served here): the common part of
// writing an Outlook item as .msg through MsgKit. See README.md.
using System;
using System.IO;
using System.Text;
using Aspose.Email.Mapi;
using MsgKit;
using OpenMcdf;

namespace Aspose.Email
{
    internal static class MsgWriter
    {
        /// <summary>
        /// Writes the item with its body, categories and attachments. MsgKit has no class of its
        /// own for some kinds (a sticky note) and sets the creation time itself, so these two
        /// properties are written into the saved compound file afterwards when given.
        /// </summary>
        internal static void Save(MsgKit.Email item, string body, string[] categories, MapiAttachmentCollection attachments, Stream stream, string messageClass = null, DateTime? created = null)
        {
            item.BodyText = body;
            if (categories != null && categories.Length > 0)
            {
                item.AddProperty(NamedPropertyTags.PidNameKeywords, categories);
            }
            attachments.AddTo(item);
            MemoryStream msg = new MemoryStream();
            item.Save(msg);
            item.Dispose();
            if (messageClass != null || created.HasValue)
            {
                using (RootStorage root = RootStorage.Open(msg, StorageModeFlags.LeaveOpen))
                {
                    byte[] props;
                    using (CfbStream s = root.OpenStream("__properties_version1.0"))
                    {
                        props = new byte[s.Length];
                        s.Read(props, 0, props.Length);
                    }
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
