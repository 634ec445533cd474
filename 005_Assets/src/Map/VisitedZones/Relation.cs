/*
 * Reads a relation from either a config node or an XML element. The id attribute becomes Id, each
 * child named "member" becomes a RelationMember, and each child named "tag" becomes a Tag, both
 * kept in document order. Every getter and the Members property hand out the same members list.
 * Every clear method runs the base Reset and then sets that list to null, so after any of them
 * every getter returns null until a new Relation is built. RelationMember holds the type, ref and
 * role attributes of one member child.
 */
using System.Collections.Generic;

public class Relation : TaggedElement2
{
    /// <summary>
    /// Only the constructors create this list. The getters return it without copying, so a caller
    /// that adds or removes entries changes this relation's members.
    /// </summary>
    private List<RelationMember> members;

    public List<RelationMember> GetMemberList()
    {
        return members;
    }

    public virtual void ClearMemberList()
    {
        // This calls the base version of Reset directly, so a subclass override of Reset does not
        // run here; the same holds for every clear method below.
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberItems()
    {
        return members;
    }

    public List<RelationMember> GetRelationMembers()
    {
        return members;
    }

    public virtual void ResetMemberList()
    {
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberEntries()
    {
        return members;
    }

    public virtual void DropMemberList()
    {
        base.Reset();
        members = null;
    }

    public virtual void EmptyMemberList()
    {
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberRefs()
    {
        return members;
    }

    public List<RelationMember> GetMemberSet()
    {
        return members;
    }

    public List<RelationMember> GetMemberCollection()
    {
        return members;
    }

    /// <summary>
    /// Children with any other tag name are skipped, and the capacities 16 and 4 are only starting
    /// sizes that grow as needed. For example, a node with two member children and one note child
    /// yields two members and no tags.
    /// </summary>
    public Relation(ConfigDocument.ConfigNode node)
    {
        Id = node.FindAttribute("id");
        members = new List<RelationMember>(16);
        Tags = new List<Tag>(4);
        foreach (ConfigDocument.ConfigNode child in node.Children)
        {
            // Only an exact "member" name counts, and the else-if means a child is never added to
            // both lists.
            if (child.TagName == "member")
            {
                members.Add(new RelationMember(child));
            }
            else if (child.TagName == "tag")
            {
                Tags.Add(new Tag(child));
            }
        }
    }

    public List<RelationMember> GetMemberView()
    {
        return members;
    }

    public List<RelationMember> GetMemberData()
    {
        return members;
    }

    /// <summary>
    /// This parses the same way as the config constructor, but walks the element's children through
    /// its enumerator and matches on ElementName.
    /// </summary>
    public Relation(XmlElementWrapper node)
    {
        Id = node.GetAttribute("id");
        members = new List<RelationMember>(16);
        Tags = new List<Tag>(4);
        foreach (XmlElementWrapper child in node)
        {
            if (child.ElementName == "member")
            {
                members.Add(new RelationMember(child));
            }
            else if (child.ElementName == "tag")
            {
                Tags.Add(new Tag(child));
            }
        }
    }

    public List<RelationMember> GetMemberBuffer()
    {
        return members;
    }

    public List<RelationMember> GetMemberStore()
    {
        return members;
    }

    /// <summary>
    /// This is the same reference the getters return, and it is null after any clear method or
    /// Reset.
    /// </summary>
    public List<RelationMember> Members => members;

    public List<RelationMember> GetMemberSource()
    {
        return members;
    }

    public virtual void ClearMemberSet()
    {
        base.Reset();
        members = null;
    }

    public virtual void ClearMemberCollection()
    {
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberLookup()
    {
        return members;
    }

    public List<RelationMember> GetMemberIndex()
    {
        return members;
    }

    public List<RelationMember> GetMemberPool()
    {
        return members;
    }

    /// <summary>
    /// Unlike the clear methods, a Reset call made through a base reference dispatches here, so
    /// members is nulled as well.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberCache()
    {
        return members;
    }

    public List<RelationMember> GetMemberBag()
    {
        return members;
    }

    public List<RelationMember> GetMemberQueue()
    {
        return members;
    }

    public List<RelationMember> GetMemberHolder()
    {
        return members;
    }

    public List<RelationMember> GetMemberTable()
    {
        return members;
    }

    public virtual void ClearMemberTable()
    {
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberMap()
    {
        return members;
    }

    public virtual void ClearMemberMap()
    {
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberGroup()
    {
        return members;
    }

    public virtual void ClearMemberGroup()
    {
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberRing()
    {
        return members;
    }

    public List<RelationMember> GetMemberChain()
    {
        return members;
    }

    public List<RelationMember> GetMemberStack()
    {
        return members;
    }

    public List<RelationMember> GetMemberPile()
    {
        return members;
    }

    public List<RelationMember> GetMemberHeap()
    {
        return members;
    }

    public virtual void ClearMemberHeap()
    {
        base.Reset();
        members = null;
    }

    public List<RelationMember> GetMemberRow()
    {
        return members;
    }

    public List<RelationMember> GetMemberColumn()
    {
        return members;
    }

    public virtual void ClearMemberColumn()
    {
        base.Reset();
        members = null;
    }
}

/// <summary>
/// One member entry; its three fields are set once in a constructor and cannot change afterwards.
/// </summary>
public class RelationMember
{
    public readonly string Reference;

    public readonly string Role;

    public readonly string Type;

    public RelationMember(XmlElementWrapper node)
    {
        Type = node.GetAttribute("type");
        Reference = node.GetAttribute("ref");
        Role = node.GetAttribute("role");
    }

    /// <summary>
    /// This reads the same three attributes as the XML form, through FindAttribute.
    /// </summary>
    public RelationMember(ConfigDocument.ConfigNode node)
    {
        Type = node.FindAttribute("type");
        Reference = node.FindAttribute("ref");
        Role = node.FindAttribute("role");
    }
}
