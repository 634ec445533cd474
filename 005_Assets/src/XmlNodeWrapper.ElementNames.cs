// XmlNodeWrapper's members under the names that the scripts calling it XmlElementWrapper use (one thing, two names).
using System;
using System.Collections;
using System.Xml;
using UnityEngine;

public partial class XmlNodeWrapper
{
    public static XmlNodeWrapper ParseXmlLogged(string xml) { return ParseXml(xml); }
    public static XmlNodeWrapper ParseXmlLogged2(string xml) { return ParseXml(xml); }
    public static XmlNodeWrapper ParseXmlWithLog(string xml) { return ParseXml(xml); }
    public static XmlNodeWrapper ParseXmlQuiet(string xml) { return ParseXmlOrEmpty(xml); }
    public static XmlNodeWrapper ParseXmlFallback(string xml) { return ParseXmlOrEmpty(xml); }
    public static Vector2 ReadLngLatVector(XmlNodeWrapper node) { return ReadLngLat(node); }

    public bool IsNotAttached { get { return IsDetached; } }
    public bool IsIncomplete() { return IsElementMissing(); }
    public bool HasDocumentNoElement() { return IsElementMissing(); }
    public bool HasDocumentWithoutElement() { return IsElementMissing(); }
    public string GetName() { return ElementName; }

    public string ReadSelfValue() { return GetValue(); }
    public T ReadSelfValue<T>() { return GetValue<T>(); }
    public string ReadSelfText() { return GetValue(); }
    public T ReadValueOrDefault<T>(string name) { return ReadValueOrDefault(name, default(T)); }
    public string ReadStringValue(string name) { return ReadString(name); }
    public T ReadStringValue<T>(string name) { return ReadString<T>(name); }
    public XmlNodeWrapper SelectValue(string xpath, XmlNamespaceManager namespaceManager = null) { return SelectChild(xpath, namespaceManager); }
    public T SelectValue<T>(string xpath, XmlNamespaceManager namespaceManager = null) { return SelectChild<T>(xpath, namespaceManager); }
    public ElementCollection FindNodes(string xpath, XmlNamespaceManager namespaceManager = null) { return new ElementCollection(element == null ? null : element.SelectNodes(xpath, namespaceManager)); }
    public ElementCollection SelectNodeList(string xpath, XmlNamespaceManager namespaceManager = null) { return new ElementCollection(element == null ? null : element.SelectNodes(xpath, namespaceManager)); }
    public ElementCollection SelectNodes2(string xpath, XmlNamespaceManager namespaceManager = null) { return new ElementCollection(element == null ? null : element.SelectNodes(xpath, namespaceManager)); }
    public PrefixedNamespaceManager CreateNamespaceScope(string prefix = null)
    {
        PrefixedNamespaceManager manager = new PrefixedNamespaceManager(OwnerDocument.NameTable);
        if (prefix == null) prefix = RawElement.GetPrefixOfNamespace(RawElement.NamespaceURI);
        manager.AddNamespace(prefix, RawElement.NamespaceURI);
        return manager;
    }

    public XmlNodeWrapper ChildByName(string name) { return GetChild(name); }
    public XmlNodeWrapper GetChildByKey(string name) { return GetChild(name); }
    public XmlNodeWrapper GetChildElement(string name) { return GetChild(name); }
    public XmlNodeWrapper GetChildElementByName(string name) { return GetChild(name); }
    public XmlNodeWrapper GetChildNamed(string name) { return GetChild(name); }
    public XmlNodeWrapper GetChildOrEmpty(string name) { return GetChild(name); }
    public XmlNodeWrapper GetChildWrapper(string name) { return GetChild(name); }
    public IEnumerator GetChildEnumerator() { return GetEnumerator(); }
    public IEnumerator GetChildNodeEnumerator() { return GetEnumerator(); }
    public IEnumerator GetChildrenIterator() { return GetEnumerator(); }

    public XmlNodeWrapper AddEmptyChild(string name) { return AddChild(name); }
    public XmlNodeWrapper CreateChildElement(string name) { return AddChild(name); }
    public XmlNodeWrapper AddTextNode(string name, string value) { return AddChild(name, value); }
    public XmlNodeWrapper AddTextElement(string name, string value) { return AddChild(name, value); }
    public XmlNodeWrapper AddDoubleChild(string name, double value) { return AddChild(name, value); }
    public XmlNodeWrapper AddFloatChild(string name, float value) { return AddChild(name, value); }
    public XmlNodeWrapper AddFloatNode(string name, float value) { return AddChild(name, value); }
    public XmlNodeWrapper AddIntChild(string name, int value) { return AddChild(name, value); }
    public XmlNodeWrapper AddVector2Element(string name, Vector2 value) { return AddChild(name, value); }
    public void AppendWrapper(XmlNodeWrapper other) { AppendWrapperChild(other); }
    public void AppendWrapperDeep(XmlNodeWrapper other) { AppendWrapperElement(other); }
}
