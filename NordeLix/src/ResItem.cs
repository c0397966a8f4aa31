using System.Xml;

namespace NordeLix
{
    /// <summary>
    /// An image resource of a DXL document: its type (gif, jpeg, png, bmp), the content ID its
    /// HTML refers to, its base64 data and the node it stood in. The attributes are cloned, so
    /// they outlive rNode.RemoveAll() and can be appended to the new image element.
    /// </summary>
    public class ResItem
    {
        public string type;
        public string contentID;
        public string data;
        public XmlNode rNode;
        public XmlAttribute[] imageAttrib;

        public ResItem(string type, string contentID, string data, XmlNode rNode, XmlAttributeCollection attributes)
        {
            this.type = type;
            this.contentID = contentID;
            this.data = data;
            this.rNode = rNode;
            imageAttrib = new XmlAttribute[attributes == null ? 0 : attributes.Count];
            for (int i = 0; i < imageAttrib.Length; i++)
            {
                imageAttrib[i] = (XmlAttribute)attributes[i].Clone();
            }
        }
    }
}
