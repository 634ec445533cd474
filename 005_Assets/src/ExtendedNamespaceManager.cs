/*
 * Subclass of XmlNamespaceManager that only passes the name table to its base.
 */
using System.Xml;

#nullable disable
public class ExtendedNamespaceManager : XmlNamespaceManager
{
  public ExtendedNamespaceManager(XmlNameTable nameTable) : base(nameTable)
  {
  }
}
