using System.IO;
using System.Linq;
using System.Xml;
using Lib;

namespace LibS3 {
  /// <summary>
  /// A parsed XML reply. Namespaces are not processed, so "/ListBucketResult" matches the root
  /// whatever its xmlns, and a prefixed attribute is read by its full name ("xsi:type").
  /// </summary>
  public class S3XmlDocument : S3XmlNode {
    S3XmlDocument(XmlDocument document) : base(document) {
    }

    /// <summary>
    /// Throws an XmlException when the data is not well-formed XML.
    /// </summary>
    public static S3XmlDocument Create(Data data) {
      var document = new XmlDocument();
      using (var reader = new XmlTextReader(new MemoryStream(data.Bytes)) { Namespaces = false, DtdProcessing = DtdProcessing.Prohibit }) {
        document.Load(reader);
      }
      return new S3XmlDocument(document);
    }
  }

  public class S3XmlNode {
    readonly XmlNode m_node;

    protected S3XmlNode(XmlNode node) {
      m_node = node;
    }

    public string InnerText { get { return m_node.InnerText; } }

    public string OuterXml { get { return m_node.OuterXml; } }

    /// <summary>
    /// The attribute's value, null when the node has no such attribute.
    /// </summary>
    public string Attribute(string name) {
      return m_node.Attributes?[name]?.Value;
    }

    /// <summary>
    /// A missing node gives null, or throws S3Error InvalidXml when required.
    /// </summary>
    public S3XmlNode SelectSingleNode(string xpath, bool required) {
      var node = m_node.SelectSingleNode(xpath);
      if (node == null) {
        if (required) {
          throw S3Error.InvalidXml;
        }
        return null;
      }
      return new S3XmlNode(node);
    }

    public S3XmlNode[] SelectNodes(string xpath) {
      return m_node.SelectNodes(xpath).Cast<XmlNode>().Select(node => new S3XmlNode(node)).ToArray();
    }
  }
}
