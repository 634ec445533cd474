/*
 * Represents a JSON array as an ordered list of child nodes, with a path resolver, a serializer
 * and reflection-based conversion to arrays or generic collections. Children are added through
 * AddChildItem or ExtendChildren, which keep items and count in step, and the other members bound
 * their loops on count. Paths use "/" segments, where "*" fans out over all children and a number
 * picks one child. A leading "//" switches to the recursive Select, which merges matches from
 * every level into a new group.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

public class NodeGroup:JsonNode{

	/// <summary>
	/// Loops read count, not items.Count, so entries added straight to Children stay invisible to
	/// them.
	/// </summary>
	private List<JsonNode> items;

	private int count;

	public JsonObject2 CreateLeaf(){
		JsonObject2 node=new JsonObject2();
		AddChildItem(node);
		return node;}

	/// <summary>
	/// Takes the direct match at this level, then recurses into each child and merges any group a
	/// child returns. A child result that is not a NodeGroup is dropped by the cast, and null comes
	/// back when nothing matched.
	/// </summary>
	public override JsonNode Select(string path){
		JsonNode node=ResolveSegment(path);
		NodeGroup result=null;
		if(node!=null){
			result=new NodeGroup();
			result.AddChildItem(node);}
		for(int i=0; i<count; i++){
			node=items[i];
			NodeGroup found=node.Select(path) as NodeGroup;
			if(found!=null){
				if(result==null){
					result=new NodeGroup();}
				result.ExtendChildren(found);}}
		return result;}

	public override IEnumerator<JsonNode> GetEnumerator(){
		return items.GetEnumerator();}

	public override void WriteTo(StringBuilder builder){
		builder.Append("[");
		for(int i=0; i<count; i++){
			if(i!=0){
				builder.Append(",");}
			items[i].WriteTo(builder);}
		builder.Append("]");}

	public override JsonNode this[string path]{
		get{
			return ResolvePath(path);}}

	public List<JsonNode> Children=>items;

	public static NodeGroup ParseNode(string json){
		return JsonCodec.ParseVariantRoot(json) as NodeGroup;}

	public NodeGroup( ){
		items=new List<JsonNode>();}

	public void ExtendChildren(NodeGroup other){
		if(other==null){
			return;
		}
		items.AddRange(other.items);
		count+=other.count;}

	/// <summary>
	/// Returns a default instance for types that TypeInspector.IsValueKind accepts, and null for
	/// all other types.
	/// </summary>
	public override object ConvertTo(Type type){
		if(TypeInspector.IsValueKind(type)){
			return Activator.CreateInstance(type);
		}
		return null;}

	public void ExtendChildren(JsonNode other){
		ExtendChildren(other as NodeGroup);}

	/// <summary>
	/// An empty group gives null, not an empty array. The first child decides the branch: if it is
	/// a JsonObject2, every element is cast that way and the member infos are looked up once and
	/// reused.
	/// </summary>
	public override object ToObject(Type type, BindingFlags bindingFlags=BindingFlags.Instance|BindingFlags.Public){
		if(count==0){
			return null;}
		if(type.IsArray){
			Type elementType=type.GetElementType();
			Array array=Array.CreateInstance(elementType,count);
			if(items[0] is JsonObject2){
				IEnumerable<MemberInfo> members=TypeInspector.GetMemberInfos(elementType,bindingFlags);
				for(int i=0; i<count; i++){
					object value=((JsonObject2)items[i]).ToObject(elementType,members,bindingFlags);
					array.SetValue(value,i);
				}
			}
			else{
				for(int i=0; i<count; i++){
					object value=items[i].ToObject(elementType,bindingFlags);
					array.SetValue(value,i);
				}
			}
			return array;
		}
		// The first type argument is the element type. An exception from Add skips that element
		// and continues.
		if(TypeInspector.IsGenericType(type)){
			Type elementType=TypeInspector.GetTypeArguments(type)[0];
			object collection=Activator.CreateInstance(type);
			if(items[0] is JsonObject2){
				IEnumerable<MemberInfo> members=TypeInspector.GetMemberInfos(elementType,BindingFlags.Instance|BindingFlags.Public);
				for(int i=0; i<count; i++){
					object value=((JsonObject2)items[i]).ToObject(elementType,members,BindingFlags.Instance|BindingFlags.Public);
					try{
						MethodInfo addMethod=TypeInspector.FindMethod(type,"Add");
						addMethod?.Invoke(collection,new object[1]{value});}
					catch{}}
			}
			else{
				for(int i=0; i<count; i++){
					object value=items[i].ToObject(elementType,BindingFlags.Instance|BindingFlags.Public);
					try{
						MethodInfo addMethod=TypeInspector.FindMethod(type,"Add");
						addMethod?.Invoke(collection,new object[1]{value});}
					catch{}}
			}
			return collection;
		}
		return null;}

	public int ChildCount=>count;

	public override JsonNode this[int index]{
		get{
			// Out-of-range indexes give null instead of throwing.
			if(index<0||index>=count){
				return null;
			}
			return items[index];
		}
	}

	private JsonNode ResolveSegment(string path){
		if(path.Contains(@"/")){
			int separatorIndex=path.IndexOf(@"/");
			string head=path.Substring(0,separatorIndex);
			string rest=path.Substring(separatorIndex+1);
			if(head==@"*"){
				NodeGroup matches=new NodeGroup();
				for(int i=0; i<count; i++){
					JsonNode node=items[i][rest];
					if(node!=null){
						matches.AddChildItem(node);}}
				return matches;}
			else if(int.TryParse(head,out int headIndex)){
				if(headIndex<0||headIndex>=count){
					return null;}
				return items[headIndex][rest];}}
		if(path=="*"){
			return this;}
		else if(int.TryParse(path,out int index)){
			return this[index];}
		return null;}

	private JsonNode ResolvePath(string path){
		if(string.IsNullOrEmpty(path)){
			return null;}
		else if(path.StartsWith("//")){
			string rest=path.Substring(2);
			// "//" alone, or "////x", gives null instead of recursing again.
			if(string.IsNullOrEmpty(rest)||rest.StartsWith("//")){
				return null;}
			return Select(rest);}
		return ResolveSegment(path);}

	public void AddChildItem(JsonNode node){
		items.Add(node);
		count++;}
}
