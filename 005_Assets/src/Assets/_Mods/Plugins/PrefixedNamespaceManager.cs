/*
 * Subclasses XmlNamespaceManager and passes the name table straight to the base, adding nothing.
 */
using System.Xml;

public class PrefixedNamespaceManager : XmlNamespaceManager
{
	public PrefixedNamespaceManager(XmlNameTable nameTable)
		: base(nameTable)
	{
	}
}
