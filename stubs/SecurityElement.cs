// Stand-in for the engine runtime's System.Security.SecurityElement (Mono's), whose FromString parses
// XML; .NET's returns null, so a record file would never load.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.Linq;

// Declared in the global namespace, so it is found before the one that `using System.Security;`
// imports. Members the code calls only.

public sealed class SecurityElement
{
    private readonly string m_tag;
    private readonly List<KeyValuePair<string, string>> m_attributes = new List<KeyValuePair<string, string>>();

    public SecurityElement(string tag)
    {
        m_tag = tag;
    }

    // Null when there are none, as in the runtime.
    public Hashtable Attributes { get; private set; }

    public ArrayList Children { get; private set; }

    public void AddAttribute(string name, string value)
    {
        Attributes = Attributes ?? new Hashtable();
        Attributes.Add(name, value);
        m_attributes.Add(new KeyValuePair<string, string>(name, value));
    }

    public void AddChild(SecurityElement child)
    {
        Children = Children ?? new ArrayList();
        Children.Add(child);
    }

    // The runtime's layout: a newline after each element and before each attribute but the first.
    public override string ToString()
    {
        string text = "<" + m_tag;
        for (int i = 0; i < m_attributes.Count; ++i)
        {
            text += (i == 0 ? " " : "\n") + m_attributes[i].Key + "=\"" + SecurityElement.Escape(m_attributes[i].Value) + "\"";
        }
        if (Children == null)
        {
            return text + "/>\n";
        }
        text += ">\n";
        foreach (SecurityElement child in Children)
        {
            text += child.ToString();
        }
        return text + "</" + m_tag + ">\n";
    }

    public static string Escape(string str)
    {
        return System.Security.SecurityElement.Escape(str);
    }

    // Throws XmlSyntaxException for text that is not well-formed XML.
    public static SecurityElement FromString(string xml)
    {
        try
        {
            return From(XElement.Parse(xml));
        }
        catch (XmlException e)
        {
            throw new XmlSyntaxException(e.Message);
        }
    }

    private static SecurityElement From(XElement element)
    {
        SecurityElement result = new SecurityElement(element.Name.LocalName);
        foreach (XAttribute attribute in element.Attributes())
        {
            result.AddAttribute(attribute.Name.LocalName, attribute.Value);
        }
        foreach (XElement child in element.Elements())
        {
            result.AddChild(From(child));
        }
        return result;
    }
}
