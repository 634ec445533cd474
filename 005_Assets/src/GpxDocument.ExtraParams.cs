/*
 * Reads a metadata element's children into optional fields and writes them back out as child
 * elements. Parsing matches each child by element name: link children accumulate in Links, while
 * repeats of other names overwrite earlier values. WriteIdentity emits only the fields that are
 * set, in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public partial class GpxDocument   {	
public partial class ExtraParams  { 

public string Name;
public string Description;
public GpxPerson Author;
public Attribution Copyright;
public List<GpxLink> Links;
public DateTime? LastUpdated;
public string Keywords;
public BoundedValues Bounds;
public XmlNodeWrapper Extension;
/// <summary>
/// Chaining to the parameterless constructor creates Links before any link child is added to it.
/// </summary>
public ExtraParams(XmlNodeWrapper node) : this()  {
foreach (XmlNodeWrapper child in node) {
if (child.ElementName =="name") {
Name=child.GetValue(); } else if (child.ElementName =="desc") {
Description=child.GetValue(); } else if (child.ElementName =="author") {
Author=new GpxPerson(child); } else if (child.ElementName =="copyright") {
Copyright=new Attribution(child); } else if (child.ElementName =="link") {
Links.Add(new GpxLink(child)); } else if (child.ElementName =="time") {
// DateTime.Parse throws on unrecognizable text, which aborts the whole parse.
LastUpdated=DateTime.Parse(child.GetValue()); } else if (child.ElementName =="keywords") {
Keywords=child.GetValue(); } else if (child.ElementName =="bounds") {
Bounds=new BoundedValues(child); } else if (child.ElementName =="extensions") {
Extension=child; } else {
// Unrecognized children are only logged, so they are dropped and never written back.
Debug.Log(child.ElementName); }
}
}
public void WriteIdentity(XmlNodeWrapper node) {
if (!string.IsNullOrEmpty(Name)) {
node.AddChild("name",Name); }
if (!string.IsNullOrEmpty(Description)) {
node.AddChild("desc",Description); }
if (Author!=null ) {
Author.WriteNameEmailLink(node); }
if (Copyright!=null ) {
Copyright.AppendAttribution02(node.AddChild("copyright")); }
if ((Links!=null)&&(Links.Count>0)) {
foreach (var link in Links ) { link.WriteOptionalStep28(node.AddChild("link")); }}
if (LastUpdated.HasValue) {
// Converts to UTC and formats with the sortable "s" pattern, which has no zone marker, so Z is
// appended.
node.AddChild("time", LastUpdated.Value.ToUniversalTime().ToString("s")+"Z"); }
if (!string.IsNullOrEmpty(Keywords)) {
node.AddChild("keywords",Keywords); }
if (Bounds!=null ) {
Bounds.WriteBoundsParams(node.AddChild("bounds")); }
if (Extension!=null ) {
node.AppendWrapperChild(Extension); }
}
public ExtraParams( ) { 

Links=new List<GpxLink>(); }
}
}
