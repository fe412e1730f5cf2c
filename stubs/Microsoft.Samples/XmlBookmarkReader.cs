// A stand-in for Microsoft's XmlBookmarkReader sample (an XmlReader over another one that can return to a marked
// node), which no package serves. DebuggerShared only wraps a reader in it and reads forward, so it passes every
// call on to the wrapped reader.
using System.Xml;

namespace Microsoft.Samples
{
    public class XmlBookmarkReader : XmlReader
    {
        private readonly XmlReader _reader;

        public XmlBookmarkReader(XmlReader reader)
        {
            _reader = reader;
        }

        public override XmlNodeType NodeType => _reader.NodeType;
        public override string LocalName => _reader.LocalName;
        public override string NamespaceURI => _reader.NamespaceURI;
        public override string Prefix => _reader.Prefix;
        public override string Value => _reader.Value;
        public override int Depth => _reader.Depth;
        public override string BaseURI => _reader.BaseURI;
        public override bool IsEmptyElement => _reader.IsEmptyElement;
        public override int AttributeCount => _reader.AttributeCount;
        public override bool EOF => _reader.EOF;
        public override ReadState ReadState => _reader.ReadState;
        public override XmlNameTable NameTable => _reader.NameTable;

        public override string GetAttribute(string name) => _reader.GetAttribute(name);
        public override string GetAttribute(string name, string namespaceURI) => _reader.GetAttribute(name, namespaceURI);
        public override string GetAttribute(int i) => _reader.GetAttribute(i);
        public override bool MoveToAttribute(string name) => _reader.MoveToAttribute(name);
        public override bool MoveToAttribute(string name, string ns) => _reader.MoveToAttribute(name, ns);
        public override bool MoveToFirstAttribute() => _reader.MoveToFirstAttribute();
        public override bool MoveToNextAttribute() => _reader.MoveToNextAttribute();
        public override bool MoveToElement() => _reader.MoveToElement();
        public override bool ReadAttributeValue() => _reader.ReadAttributeValue();
        /// <summary>
        /// Read only moves the wrapped reader forward; unlike the sample, which can return to a
        /// marked node, this stub stores no nodes and offers no bookmark, so anything it has read
        /// cannot be read again.
        /// </summary>
        public override bool Read() => _reader.Read();
        public override string LookupNamespace(string prefix) => _reader.LookupNamespace(prefix);
        public override void ResolveEntity() => _reader.ResolveEntity();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _reader.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
