using System.IO;
using System.Xml;

namespace NamespaceHelper
{
    /// <summary>
    /// Reports every node with an empty namespace, so documents whose root carries an xmlns
    /// load through an XmlSerializer that expects none.
    /// </summary>
    public class NamespaceIgnorantXmlTextReader : XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(TextReader reader) : base(reader)
        {
        }

        public override string NamespaceURI => string.Empty;
    }
}
