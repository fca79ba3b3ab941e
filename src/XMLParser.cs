using System.Xml;

/// <summary>
/// Turns an XML string into the XMLNode/XMLNodeList tree of XMLLoader: each node maps every
/// child element name to an XMLNodeList of XMLNodes, and the text of an element sits under
/// "_text" (empty when it has none). The returned node stands for the document, so a file whose root
/// element is &lt;D&gt; is read as root["D"][0].
/// </summary>
public class XMLParser
{
	public XMLParser()
	{
	}

	/// <summary>
	/// Returns the document node, or null when the text is not well-formed XML. Entities are
	/// decoded by System.Xml.
	/// </summary>
	public object Parse(string a_Xml)
	{
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;

		try
		{
			document.LoadXml(a_Xml);
		}
		catch(XmlException)
		{
			return null;
		}

		XMLNode root = new XMLNode();
		AddChildren(root, document);
		return root;
	}

	static void AddChildren(XMLNode a_Node, XmlNode a_Element)
	{
		string text = string.Empty;

		foreach(XmlNode child in a_Element.ChildNodes)
		{
			if(child.NodeType == XmlNodeType.Element)
			{
				XMLNodeList list = a_Node[child.Name] as XMLNodeList;
				if(list == null)
				{
					list = new XMLNodeList();
					a_Node[child.Name] = list;
				}

				XMLNode childNode = new XMLNode();
				AddChildren(childNode, child);
				list.Add(childNode);
			}
			else if(child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
			{
				text += child.Value;
			}
		}

		a_Node["_text"] = text;
	}
}
