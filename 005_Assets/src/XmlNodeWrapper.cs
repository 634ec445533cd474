/*
 * Wraps one XmlElement together with its owning XmlDocument so XML can be built, queried and read
 * through one type, using a wrapper whose element is null as the "empty" result instead of null.
 * Lookups such as the indexers, GetChild and SelectChild return that empty wrapper on a miss, and
 * later calls on it fall through to null, default or no-op, so chained calls do not throw. Writers
 * create new elements through the stored document and append text nodes. Readers turn inner XML or
 * attribute text into T: strings pass through, colors and vectors are handled specially, and any
 * other type goes through its static Parse method found by reflection. Enumerating a wrapper
 * yields one wrapper for each child index.
 */
using UnityEngine;

using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

public partial class XmlNodeWrapper : IEnumerable
{
	/// <summary>
	/// Owning document, used by AddChild and AppendText to create nodes; it is null only in an
	/// empty wrapper or after the name constructor fails.
	/// </summary>
	XmlDocument document;
	/// <summary>
	/// The wrapped element; null marks the empty wrapper, and nearly every member checks it first.
	/// </summary>
	XmlElement element;
	
	public string GetOuterXml() {
		if (element == null) {
			return null;
		}
		return element.OuterXml;
	}
	/// <summary>
	/// Indexes ChildNodes, which counts text and comment nodes too, so a non-element child yields
	/// an empty wrapper at its position.
	/// </summary>
	public System.Collections.IEnumerator CreateChildIterator() {
		for (int I = 0; I < ChildCount; ++I) {
			yield return this[I];
		}
	}
	
	
	
	/// <summary>
	/// A node from another document must be imported as a deep copy before AppendChild, which
	/// rejects foreign nodes; the caller's element is then left untouched, while a same-document
	/// element is moved from its current parent.
	/// </summary>
	public void AppendElement(XmlElement other) {
		if (element == null || other == null) {
			return;
		}
		if (element.OwnerDocument != other.OwnerDocument) {
			other = element.OwnerDocument.ImportNode(other, true) as XmlElement;
		}
		element.AppendChild(other);
	}
	/// <summary>
	/// Writes "True" or "False", which bool.Parse accepts when ReadValue&lt;bool&gt; reads it back.
	/// </summary>
	public XmlNodeWrapper AddChildFlag(String name, bool value) {
	    return AddChild (name, value ? "True" : "False");
	}
	/// <summary>
	/// element[name] selects only the first child element with that name, so later duplicates stay.
	/// </summary>
	public void RemoveChildByName(String name) {
		if(!HasChildren) {
			return;
		}
		element.RemoveChild(element[name]);
	}
	public bool HasMultipleAttributes() {
		return element != null && element.Attributes.Count > 1;
	}
	public XmlNodeWrapper AddChildPattern(String name, bool value) {
	    return AddChild (name, value ? "rte" : "[CcDdEeFfGgHhJjKkLlMm]");
	}
	/// <summary>
	/// Each channel becomes two uppercase hex digits and alpha is dropped, e.g. r=255, g=128, b=0
	/// gives "FF8000".
	/// </summary>
	public void SetColorAttribute(String attributeName, Color32 value) {
		SetAttribute(attributeName, value.r.ToString("X2") + value.g.ToString("X2") + value.b.ToString("X2"));
	}
	public void RemoveChildByKey(String name) {
		if(!HasChildren) {
			return;
		}
		element.RemoveChild(element[name]);
	}
	public bool HasAnyAttribute() {
		return element != null && element.Attributes.Count > 0;
	}
	public string GetElementName() {
		if (element == null) {
			return null;
		}
		return element.Name;
	}
	public string GetAttributeValue(String attributeName) {
		return GetAttribute<String>(attributeName);
	}
	/// <summary>
	/// value.ToString() formats with the current thread culture.
	/// </summary>
	public XmlNodeWrapper AddChild(String name, double value) {
	    return AddChild (name, value.ToString());
	}
	public XmlElement RawElement {
		get {
			return element;
		}
	}
	/// <summary>
	/// Clearing XmlResolver stops LoadXml from fetching external DTDs or entities. Malformed input
	/// is logged and an empty wrapper returned instead of an exception.
	/// </summary>
	public static XmlNodeWrapper ParseXml(string xml) {
		try {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			return new XmlNodeWrapper(doc.DocumentElement);
		}
		catch {
			Debug.Log("Sun" + xml);
			return new XmlNodeWrapper();
		}
	}
	/// <summary>
	/// The child is appended after any existing children. On an empty wrapper another empty wrapper
	/// comes back, so chained adds silently do nothing.
	/// </summary>
	public XmlNodeWrapper AddChild(String name) {
	    if (document == null || element == null) {
	        return new XmlNodeWrapper();
	    }

	    XmlElement child = document.CreateElement (name);
        element.AppendChild (child);
        return new XmlNodeWrapper (child);
	}
	/// <summary>
	/// The index counts all child node kinds; out-of-range indexes and non-element nodes both give
	/// an empty wrapper.
	/// </summary>
	public XmlNodeWrapper GetChildAt(int index) {
		if(!HasChildren) {
			return new XmlNodeWrapper();
		}
		if (index < 0 || index >= element.ChildNodes.Count) {
			return new XmlNodeWrapper();
		}
		return new XmlNodeWrapper(element.ChildNodes[index] as XmlElement);
	}
	/// <summary>
	/// Empty wrappers are skipped. Items are appended without import, so they must already belong
	/// to this document, and each one is moved from any earlier parent.
	/// </summary>
	public void AppendChildren(IEnumerable<XmlNodeWrapper> nodes) {
		if (element == null) {
			return;
		}
		foreach (XmlNodeWrapper item in nodes) {
			if (item.element != null) {
				element.AppendChild(item.element);
			}
		}
	}
	public string OuterXml {
		get {
			if (element == null) {
				return null;
			}
			return element.OuterXml;
		}
	}
	/// <summary>
	/// Only child elements are matched by name; text content does not count.
	/// </summary>
	public bool HasChild(String name) {
		if(!HasChildren) {
			return false;
		}
		return element[name] != null;
	}
	public System.Collections.IEnumerator IterateChildren() {
		for (int I = 0; I < ChildCount; ++I) {
			yield return this[I];
		}
	}
	/// <summary>
	/// When no child matches, element[name] is null and the constructor leaves the result empty.
	/// </summary>
	public XmlNodeWrapper this[String name] {
		get {
			if (!HasChildren) {
				return new XmlNodeWrapper();
			}
			return new XmlNodeWrapper(element[name]);
		}
	}
	/// <summary>
	/// The XPath runs relative to this element. An element without child nodes returns an empty
	/// list even for attribute paths, because attributes are not child nodes.
	/// </summary>
	public XmlElementList SelectNodes3(string xpath, XmlNamespaceManager namespaceManager = null) {
		if(!HasChildren) {
			return new XmlElementList();
		}
		return new XmlElementList(element.SelectNodes(xpath, namespaceManager));
	}
	public void AppendXmlNodes(IEnumerable<XmlNode> nodes) {
		if (element == null) {
			return;
		}
		foreach (XmlNode item in nodes) {
			element.AppendChild(item);
		}
	}
	/// <summary>
	/// value is converted with ToString(), so a null value throws even though a null element is
	/// tolerated.
	/// </summary>
	public void SetAttributeValue(String attributeName, object value) {
		if (element == null) {
			return;
		}
		element.SetAttribute(attributeName, value.ToString());
	}
	public XmlNodeWrapper AddColorChild(String name, Color32 value) {
	    return AddTextChild (name, value.r.ToString(",") + value.g.ToString("_DistortionDstBlend") + value.b.ToString("sample"));
	}
	/// <summary>
	/// Missing attributes, missing values and empty values give default(T), and strings come back
	/// unchanged. Any other type is parsed with Parse(string, IFormatProvider) if it has one,
	/// otherwise with Parse(string), otherwise default(T). Unlike ReadValue there are no color or
	/// vector cases, and parse errors are neither logged nor caught here.
	/// </summary>
	public T GetAttribute<T>(String attributeName) {
		if (!HasAttributes) {
			return default(T);
		}
		XmlAttribute attribute = element.Attributes[attributeName];
		if (attribute == null) {
			return default(T);
		}
		String text = attribute.Value;
		if (string.IsNullOrEmpty(text)) {
			return default(T);
		}
	    Type type = typeof(T);
		if (type == typeof(string)) {
		    return (T)System.Convert.ChangeType (text, type);
		}
		T ret = default(T);
	    
	    System.Reflection.PropertyInfo[] properties = TypeInspector.GetPropertyInfos(type);
	    Type parseType = type;
	    // A type with exactly two properties, the first named HasValue, is treated as nullable and
	    // its second property's type is parsed, e.g. int? is parsed with int.Parse.
	    if (properties.Length == 2 && properties [0].Name.Equals ("HasValue", StringComparison.InvariantCultureIgnoreCase)) {
	        parseType = properties [1].PropertyType;
	    }

	    System.Reflection.MethodInfo parseMethod = TypeInspector.FindMethod (parseType, "Parse", new Type[] { typeof(String), typeof(IFormatProvider) });
	    if (parseMethod != null) {
	        // Exceptions thrown inside Parse arrive wrapped in a TargetInvocationException, as
	        // usual for reflection calls.
	        return (T)parseMethod.Invoke (null, new object[] { text, CultureSettings.FormatProvider });
	    }
	    parseMethod = TypeInspector.FindMethod (parseType, "Parse", new Type[] { typeof(String) });
	    if (parseMethod != null) {
	        return (T)parseMethod.Invoke (null, new object[] { text });
	    }

	    return ret;
	}
	/// <summary>
	/// Same steps as ParseXml; the whole rejected input text goes to the log.
	/// </summary>
	public static XmlNodeWrapper ParseXmlOrEmpty(string xml) {
		try {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			return new XmlNodeWrapper(doc.DocumentElement);
		}
		catch {
			Debug.Log("Can not load XML from string:\n" + xml);
			return new XmlNodeWrapper();
		}
	}
	/// <summary>
	/// True only for an empty wrapper; an element detached from any parent still reports false.
	/// </summary>
	public bool IsElementMissing() {
		return document == null || element == null;
	}
	public XmlNodeWrapper AddChild(String name, int value) {
		return AddChild(name, value.ToString());
	}
	/// <summary>
	/// Each node is moved under this element; nodes from another document are not imported here.
	/// </summary>
	public void AppendXmlNodeSequence(IEnumerable<XmlNode> nodes) {
		if (element == null) {
			return;
		}
		foreach (XmlNode item in nodes) {
			element.AppendChild(item);
		}
	}
	public XmlNodeWrapper AddChildSeparated(String name, bool value) {
	    return AddTextChild (name, value ? "&address=" : ",");
	}
	public XmlNodeWrapper AddObjectReference(String name, UnityEngine.Object value) {
		return AddChild(name, value != null ? value.GetInstanceID() : 1);
	}
	public string GetNodeName() {
		if (element == null) {
			return null;
		}
		return element.Name;
	}
	/// <summary>
	/// Defers to AppendXmlElement, so elements from other documents are imported; a null or empty
	/// wrapper is ignored.
	/// </summary>
	public void AppendWrapperElement(XmlNodeWrapper other) {
		if (other == null) {
			return;
		}
		AppendXmlElement(other.element);
	}
	/// <summary>
	/// Despite the name, this tests only whether the wrapper is empty, not whether the element has
	/// a parent.
	/// </summary>
	public bool IsDetached {
		get {
			return document == null || element == null;
		}
	}
	public XmlNodeWrapper GetChild(String name) {
		if (!HasChildren) {
			return new XmlNodeWrapper();
		}
		return new XmlNodeWrapper(element[name]);
	}
	/// <summary>
	/// The wrapper stays usable and keeps its document afterwards. On a root element the parent is
	/// the document itself, so the root is removed from it.
	/// </summary>
	public void DetachFromParent() {
		if (element == null || element.ParentNode == null) {
			return;
		}
		element.ParentNode.RemoveChild(element);
	}
	public string GetStringValue() {
		return GetValue<string>();
	}
	/// <summary>
	/// On an empty wrapper AddChild returns an empty wrapper and AppendText then returns early, so
	/// nothing is written.
	/// </summary>
	public XmlNodeWrapper AddTextChild(String name, string value) {
		XmlNodeWrapper ret = AddChild(name);
		ret.AppendText(value);
		return ret;
	}
	/// <summary>
	/// x comes from the child's "lng" element and y from its "lat" element; either missing reads as
	/// 0, e.g. &lt;p&gt;&lt;lng&gt;30.6&lt;/lng&gt;&lt;/p&gt; gives (30.6, 0).
	/// </summary>
	public Vector2 GetLngLatByName(String childName) {
		XmlNodeWrapper child = this[childName];
		return new Vector2(child.ReadString<float>("lng"), child.ReadString<float>("lat"));
	}
	/// <summary>
	/// Drives the enumerator by hand and disposes it in finally when it implements IDisposable, as
	/// foreach would; every item must be an XmlNodeWrapper or the cast throws.
	/// </summary>
	public void AppendCollectionItems(XmlElementList nodes) {
		if (element == null) {
			return;
		}
		IEnumerator items = nodes.EnumerateAll5();
		try {
			while (items.MoveNext()) {
				XmlNodeWrapper item = (XmlNodeWrapper)items.Current;
				if (item.element != null) {
					element.AppendChild(item.element);
				}
			}
		}
		finally {
			IDisposable disposable = items as IDisposable;
			if (disposable != null) {
				disposable.Dispose();
			}
		}
	}
	/// <summary>
	/// A null node throws here; an empty wrapper yields (0, 0).
	/// </summary>
	public static Vector2 ReadLngLat(XmlNodeWrapper node) {
	    float x = node.ReadString<float> ("lng");
	    float y = node.ReadString<float> ("lat");
	    return new Vector2 (x, y);
	}
	/// <summary>
	/// Stores the components as X and Y child elements, the layout ReadValue&lt;Vector2&gt;
	/// expects, e.g. (1.5, 2) gives
	/// &lt;name&gt;&lt;X&gt;1.5&lt;/X&gt;&lt;Y&gt;2&lt;/Y&gt;&lt;/name&gt;.
	/// </summary>
	public XmlNodeWrapper AddChild(String name, Vector2 value) {
	    XmlNodeWrapper ret = AddChild (name);
	    ret.AddChild ("X", value.x);
	    ret.AddChild ("Y", value.y);
	    return ret;
	}
	public XmlDocument OwnerDocument {
		get {
			return document;
		}
	}
	/// <summary>
	/// InnerXml is used, so a vector element's child markup counts as non-empty text and reaches
	/// the Vector2 branch. A string reader therefore gets entities still escaped, e.g.
	/// "a&amp;amp;b".
	/// </summary>
	public T ReadValue<T>(XmlElement source) {
		if (source == null) {
			return default (T);
		}

		String text = source.InnerXml;
		if (string.IsNullOrEmpty (text)) {
			return default(T);
		}

	    Type type = typeof(T);
		if (type == typeof(String)) {
		    return (T)System.Convert.ChangeType (text, type);
		}
		// Convert.ChangeType hands back the parsed color unchanged only when its runtime type
		// already equals T.
		if (type == typeof(Color) || type == typeof(Color32)) {
			return (T)Convert.ChangeType (GeoUtils.HexToColor (text), type);
		}
		if (type == typeof(Vector2)) {
		    // Components are read recursively from X and Y children; a missing child reads as 0.
		    return (T)Convert.ChangeType (new Vector2 (ReadValue<float>(source ["X"]), ReadValue<float>(source ["Y"])), type);
		}
		if (type == typeof(Vector3)) {
		    return (T)Convert.ChangeType (new Vector3 (ReadValue<float>(source ["X"]), ReadValue<float>(source ["Y"]), ReadValue<float>(source ["Z"])), type);
		}

		T ret = default(T);
	    
	    System.Reflection.PropertyInfo[] properties = TypeInspector.GetPropertyInfos(type);
	    Type parseType = type;
	    if (properties.Length == 2 && properties [0].Name.Equals ("HasValue", StringComparison.InvariantCultureIgnoreCase)) {
	        parseType = properties [1].PropertyType;
	    }

	    // Parse failures are logged with their stack trace and rethrown. When neither Parse
	    // overload exists the second Invoke has no method to call, so it throws as well, instead
	    // of returning default as GetAttribute<T> does.
	    try {
	        System.Reflection.MethodInfo parseMethod = TypeInspector.FindMethod (parseType, "Parse", new Type[] { typeof(String), typeof(IFormatProvider) });
	        if (parseMethod != null) {
	            ret = (T)parseMethod.Invoke (null, new object[] { text, CultureSettings.FormatProvider });
	        }
	        else {
	            parseMethod = TypeInspector.FindMethod (parseType, "Parse", new Type[] { typeof(String) });
	            ret = (T)parseMethod.Invoke (null, new object[] { text });
	        }
	    }
	    catch (Exception ex) {
	    	Debug.Log(ex.Message + "\n" + ex.StackTrace);
	        throw;
	    }
	    return ret;
	}
	/// <summary>
	/// Builds a new document with this element as its root; an invalid name leaves both fields
	/// null, giving an empty wrapper.
	/// </summary>
	public XmlNodeWrapper(String name) {
	    try {
	        document = new XmlDocument ();
	        element = document.CreateElement (name);
	        document.AppendChild (element);
	    }
	    catch (System.Exception) {
	        document = null;
	        element = null;
	    }
	}
	public XmlNodeWrapper AddChild(String name, float value) {
	    return AddChild (name, value.ToString());
	}
	public void AppendWrappers(IEnumerable<XmlNodeWrapper> nodes) {
		if (element== null) {
			return;	
		}
		foreach(XmlNodeWrapper item in nodes) {
			if(item.element != null) {
				element.AppendChild(item.element);
			}
		}
	}
	public void SetColorAttributeAlt(String attributeName, Color32 value) {
		SetAttributeText(attributeName, value.r.ToString("Car") + value.g.ToString("lng") + value.b.ToString(". Disposed"));
	}
	public void Detach() {
		if (element == null || element.ParentNode == null) {
			return;
		}
		element.ParentNode.RemoveChild(element);
	}
	/// <summary>
	/// The index covers every child node, text nodes included.
	/// </summary>
	public void RemoveChildAtIndex(int index) {
		if(!HasChildren) {
			return;
		}
		if (index < 0 || index >= element.ChildNodes.Count) {
			return;
		}
		element.RemoveChild(element.ChildNodes[index]);
	}
	public void RemoveFromParent() {
		if (element == null || element.ParentNode == null) {
			return;
		}
		element.ParentNode.RemoveChild(element);
	}
	/// <summary>
	/// Reads the first child element with the given name, e.g.
	/// &lt;p&gt;&lt;lng&gt;3.5&lt;/lng&gt;&lt;/p&gt; with ReadString&lt;float&gt;("lng") gives 3.5;
	/// a missing child gives default(T).
	/// </summary>
	public T ReadString<T>(String name) {
		if(!HasChildren) {
			return default(T);
		}
		return ReadValue<T>(element[name]);
	}
	public void RemoveSelf() {
		if (element == null || element.ParentNode == null) {
			return;
		}
		element.ParentNode.RemoveChild(element);
	}
	public void SetAttribute(String attributeName, object value) {
	    if (element == null) {
	        return;
	    }
	    element.SetAttribute (attributeName, value.ToString());
	}
	/// <summary>
	/// Out-of-range indexes and non-element children both produce an empty wrapper rather than an
	/// exception.
	/// </summary>
	public XmlNodeWrapper this[int index] {
		get {
			if(!HasChildren) {
				return new XmlNodeWrapper();
			}
			if (index < 0 || index >= element.ChildNodes.Count) {
				return new XmlNodeWrapper();
			}
			return new XmlNodeWrapper(element.ChildNodes[index] as XmlElement);
		}
	}
	public void UnlinkFromParent() {
		if (element == null || element.ParentNode == null) {
			return;
		}
		element.ParentNode.RemoveChild(element);
	}
	public void AppendCollectionItemsAlt(XmlElementList nodes) {
		if (element == null) {
			return;
		}
		IEnumerator items = nodes.EnumerateFromSecond7();
		try {
			while (items.MoveNext()) {
				XmlNodeWrapper item = (XmlNodeWrapper)items.Current;
				if (item.element != null) {
					element.AppendChild(item.element);
				}
			}
		}
		finally {
			IDisposable disposable = items as IDisposable;
			if (disposable != null) {
				disposable.Dispose();
			}
		}
	}
	/// <summary>
	/// Only an element match is wrapped; an XPath that hits an attribute or text node gives an
	/// empty wrapper.
	/// </summary>
	public XmlNodeWrapper SelectChild(string xpath, XmlNamespaceManager namespaceManager = null) {
		if(!HasChildren) {
			return new XmlNodeWrapper();
		}
		XmlElement found = element.SelectSingleNode(xpath, namespaceManager) as XmlElement;
		if(found != null) {
			return new XmlNodeWrapper(found);
		}
		return new XmlNodeWrapper();
	}
	/// <summary>
	/// A null object is written as 0; otherwise its instance ID is written as text.
	/// </summary>
	public XmlNodeWrapper AddObjectChild(String name, UnityEngine.Object value) {
		return AddChild(name, value != null ? value.GetInstanceID() : 0);
	}
	public void RemoveChildByIndex(int index) {
		if (!HasChildren) {
			return;
		}
		if (index < 0 || index >= element.ChildNodes.Count) {
			return;
		}
		element.RemoveChild(element.ChildNodes[index]);
	}
	public string GetValue() {
		return GetValue<string>();
	}
	public string GetAttribute(String attributeName) {
		return GetAttribute<string>(attributeName);
	}
	public bool HasAttributes {
		get {
			return element != null && (element.Attributes.Count > 0);
		}
	}
	/// <summary>
	/// A non-element or missing match is passed to ReadValue as null and reads as default(T).
	/// </summary>
	public T SelectChild<T>(string xpath, XmlNamespaceManager namespaceManager = null) {
		if(!HasChildren) {
			return default(T);
		}
		return ReadValue<T>(element.SelectSingleNode(xpath, namespaceManager) as XmlElement);
	}
	public string GetOuterXmlText() {
		if (element == null) {
			return null;
		}
		return element.OuterXml;
	}
	public void AppendWrapperList(XmlElementList nodes) {
		if (element == null) {
			return;
		}
		foreach (XmlNodeWrapper item in nodes) {
			if (item.element != null) {
				element.AppendChild(item.element);
			}
		}
	}
	public XmlNodeWrapper AddTextChildDouble(String name, double value) {
		return AddTextChild(name, value.ToString());
	}
	/// <summary>
	/// XPath needs a prefix to match namespaced elements, so the element's namespace URI is
	/// registered under the given prefix or, when none is given, under the prefix already declared
	/// for it in scope. Calling this on an empty wrapper throws, because OwnerDocument is null.
	/// </summary>
	public ExtendedNamespaceManager CreateNamespaceResolver(string prefix = null) {
		ExtendedNamespaceManager manager = new ExtendedNamespaceManager(OwnerDocument.NameTable);
		if(prefix == null) {
			prefix = RawElement.GetPrefixOfNamespace(RawElement.NamespaceURI);
		}
		manager.AddNamespace(prefix, RawElement.NamespaceURI);
		return manager;
	}
	/// <summary>
	/// Counts any child node, so &lt;a&gt;text&lt;/a&gt; has children; ReadString and the lookups
	/// depend on this guard.
	/// </summary>
	public bool HasChildren {
		get {
	        return element != null && element.HasChildNodes;
		}
	}
	/// <summary>
	/// Same as AddTextChild: a new child element holding one text node.
	/// </summary>
	public XmlNodeWrapper AddChild(String name, string value) {
	    XmlNodeWrapper ret = AddChild (name);
	    ret.AppendText(value);
	    return ret;
	}
	public XmlNodeWrapper AddChild(String name, Vector3 value) {
	    XmlNodeWrapper ret = AddChild (name);
	    ret.AddChild ("X", value.x);
	    ret.AddChild ("Y", value.y);
	    ret.AddChild ("Z", value.z);
	    return ret;
	}
	public ExtendedNamespaceManager CreateNamespaceResolverAlt(string prefix = null) {
		ExtendedNamespaceManager manager = new ExtendedNamespaceManager(OwnerDocument.NameTable);
		if(prefix == null) {
			prefix = RawElement.GetPrefixOfNamespace(RawElement.NamespaceURI);
		}
		manager.AddNamespace(prefix, RawElement.NamespaceURI);
		return manager;
	}
	public void SetColorAttributeHex(String attributeName, Color32 value) {
		SetAttributeText(attributeName, value.r.ToString("Virtual Earth (Bing Maps)") + value.g.ToString("link") + value.b.ToString("成都"));
	}
	/// <summary>
	/// A null source leaves an empty wrapper. Otherwise the document is taken from the element, so
	/// children added later belong to the same tree.
	/// </summary>
	public XmlNodeWrapper(XmlElement source) {
		if (source == null) {
			return;
		}
		element = source;
		document = element.OwnerDocument;
	}
	/// <summary>
	/// Includes text and comment nodes, matching the range accepted by this[int].
	/// </summary>
	public int ChildCount {
        get {
            if (!HasChildren)
                    return 0;
            return element.ChildNodes.Count;
        }
	}
	/// <summary>
	/// Same hex form as SetColorAttribute, but stored as element text, e.g. (0, 255, 16) gives
	/// "00FF10".
	/// </summary>
	public XmlNodeWrapper AddColorChildHex(string name, Color32 value) {
	    return AddChild(name, value.r.ToString("X2") + value.g.ToString("X2") + value.b.ToString("X2"));
	}
	/// <summary>
	/// Reads this element's own content; an empty wrapper gives default(T).
	/// </summary>
	public T GetValue<T>() {
		return ReadValue<T>(element);
	}
	/// <summary>
	/// Each node is moved under this element in enumeration order.
	/// </summary>
	public void AppendNodeList(XmlNodeList nodes) {
		if (element == null) {
			return;
		}
		foreach (XmlNode item in nodes) {
			element.AppendChild(item);
		}
	}
	public string ElementName {
		get {
			if (element == null) {
				return null;
			}
			return element.Name;
		}
	}
	public XmlElementList SelectNodeCollection(string xpath, XmlNamespaceManager namespaceManager = null) {
		if(!HasChildren) {
			return new XmlElementList();
		}
		return new XmlElementList(element.SelectNodes(xpath, namespaceManager));
	}
	public string GetOuterXmlRaw() {
		if (element == null) {
			return null;
		}
		return element.OuterXml;
	}
	public void DetachSelf() {
		if (element == null || element.ParentNode == null) {
			return;
		}
		element.ParentNode.RemoveChild(element);
	}
	public void SetAttributeText(String attributeName, object value) {
	    if (element == null) {
	        return;
	    }
	    element.SetAttribute (attributeName, value.ToString());
	}
	public XmlNodeWrapper() { }
	public void AppendNodeListItems(XmlNodeList nodes) {
		if (element == null) {
			return;
		}
		foreach (XmlNode item in nodes) {
			element.AppendChild(item);
		}
	}
	public void AppendChildren(IEnumerable<XmlNode> nodes) {
		if (element == null) {
			return;
		}
		foreach (XmlNode item in nodes) {
			element.AppendChild(item);
		}
	}
	/// <summary>
	/// Like ReadValue but returns defaultValue when the element or its text is missing. Vector
	/// components still read through ReadValue, so a missing X becomes 0 rather than part of
	/// defaultValue, and parse errors are still rethrown.
	/// </summary>
	public T ReadValueOrDefault<T>(XmlElement source, T defaultValue)
	{
		if (source == null) {
			return defaultValue;
		}
		String text = source.InnerXml;
		if(string.IsNullOrEmpty(text)) {
			return defaultValue;
		}
	    Type type = typeof(T);
		if(type == typeof(string)) {
		    return (T)System.Convert.ChangeType(text, type);
		}
		if(type == typeof(Color) || type == typeof(Color32)) {
			return (T)Convert.ChangeType(GeoUtils.HexToColor(text), type);
		}
		if(type == typeof(Vector2)) {
		    return (T)Convert.ChangeType (new Vector2 (ReadValue<float>(source ["X"]), ReadValue<float>(source ["Y"])), type);
		}
		if(type == typeof(Vector3)) {
		    return (T)Convert.ChangeType (new Vector3 (ReadValue<float>(source ["X"]), ReadValue<float>(source ["Y"]), ReadValue<float>(source ["Z"])), type);
		}

		T ret = defaultValue;
	    System.Reflection.PropertyInfo[] properties = TypeInspector.GetPropertyInfos(type);
	    Type parseType = type;
	    if (properties.Length == 2 && properties [0].Name.Equals ("HasValue", StringComparison.InvariantCultureIgnoreCase)) {
	        parseType = properties [1].PropertyType;
	    }
		
	    try {
	        System.Reflection.MethodInfo parseMethod = TypeInspector.FindMethod (parseType, "Parse", new Type[] { typeof(String), typeof(IFormatProvider) });
	        if (parseMethod != null) {
	            ret = (T)parseMethod.Invoke (null, new object[] { text, CultureSettings.FormatProvider });
	        }
	        else {
	            parseMethod = TypeInspector.FindMethod (parseType, "Parse", new Type[] { typeof(String) });
	            ret = (T)parseMethod.Invoke (null, new object[] { text });
	        }
	    }
	    catch (Exception ex) {
	    	Debug.Log(ex.Message + "\n" + ex.StackTrace);
	        throw;
	    }
	    return ret;
	}
	/// <summary>
	/// Same steps as AddChild(name): the element is created in this document and appended last.
	/// </summary>
	public XmlNodeWrapper AddChildElement(String name) {
	    if (document == null || element == null) {
	        return new XmlNodeWrapper();
	    }

	    XmlElement child = document.CreateElement (name);
        element.AppendChild (child);
        return new XmlNodeWrapper (child);
	}
	public Vector2 GetVector2Child(String childName) {
		XmlNodeWrapper child = GetChild(childName);
		return new Vector2(child.ReadString<float>("]"), child.ReadString<float>("Global Settings"));
	}
	public string GetTagName() {
		if (element == null) {
			return null;
		}
		return element.Name;
	}
	public void AppendWrapperChild(XmlNodeWrapper other) {
		if (other == null) {
			return;
		}
		AppendXmlElement(other.element);
	}
    /// <summary>
    /// Makes foreach over a wrapper yield child wrappers. ChildCount is re-read on every step, so
    /// children added during the loop are also visited.
    /// </summary>
    public IEnumerator GetEnumerator() {
    	for (int I = 0; I < ChildCount; ++I) {
    		yield return this[I];
    	}
    }
	public String ReadString(String name) {
		return ReadString<String>(name);
	}
    /// <summary>
    /// The value is stored as a text node and escaped only on serialization, e.g. "a&lt;b" is
    /// written as "a&amp;lt;b".
    /// </summary>
    void AppendText(string value) {
        if (element == null || document == null) {
            return;
        }
        element.AppendChild(document.CreateTextNode(value));
    }
    public XmlNodeWrapper SelectChildAlt(string xpath, XmlNamespaceManager namespaceManager = null) {
		if(!HasChildren) {
			return new XmlNodeWrapper();
		}
		XmlElement found = element.SelectSingleNode(xpath, namespaceManager) as XmlElement;
		if(found != null) {
			return new XmlNodeWrapper(found);
		}
		return new XmlNodeWrapper();
	}
	/// <summary>
	/// Missing children, or a wrapper with no children, return defaultValue instead of default(T).
	/// </summary>
	public T ReadValueOrDefault<T>(String name, T defaultValue) {
		if(!HasChildren) {
			return defaultValue;
		}
		return ReadValueOrDefault<T>(element[name], defaultValue);
	}
	public XmlElementList SelectNodeListAlt(string xpath, XmlNamespaceManager namespaceManager = null) {
		if(!HasChildren) {
			return new XmlElementList();
		}
		return new XmlElementList(element.SelectNodes(xpath, namespaceManager));
	}
	public Vector2 GetVector2ChildAlt(String childName) {
		XmlNodeWrapper child = GetChild(childName);
		return new Vector2(child.ReadString<float>("!"), child.ReadString<float>("<color=#ff8400>[AssetsManager] Load AssetCatalogManager Completed </color>"));
	}
	public XmlNodeWrapper AddTextChildFloat(String name, float value) {
		return AddTextChild(name, value.ToString());
	}
	/// <summary>
	/// Foreign elements are deep-copied into this document before appending, so the caller's node
	/// stays in its own tree.
	/// </summary>
	public void AppendXmlElement(XmlElement other) {
		if (element == null || other == null) {
			return;
		}
		if (element.OwnerDocument != other.OwnerDocument) {
			other = element.OwnerDocument.ImportNode(other, true) as XmlElement;
		}
		element.AppendChild(other);
	}
}
