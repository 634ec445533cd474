/*
 * Builds a tagged element from either node form by reading the id attribute and turning every
 * child into a Tag, without checking the child's name.
 */
using System.Collections.Generic;

public class TaggedElement : TaggedElement2
{
    public TaggedElement(ConfigDocument.ConfigNode node)
    {
        Id = node.FindAttribute("id");
        Tags = new List<Tag>();
        // A null Children leaves the tag list empty, while the XML form presizes its list to
        // ChildCount.
        if (node.Children != null)
        {
            foreach (ConfigDocument.ConfigNode child in node.Children)
            {
                Tags.Add(new Tag(child));
            }
        }
    }

    public TaggedElement(XmlElementWrapper node)
    {
        Id = node.GetAttribute("id");
        Tags = new List<Tag>(node.ChildCount);
        foreach (XmlElementWrapper child in node)
        {
            Tags.Add(new Tag(child));
        }
    }
}
