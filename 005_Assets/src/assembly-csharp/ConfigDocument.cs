/*
 * Builds a tree of nodes from markup text, with one cursor shared by reference across all calls.
 * ParseMarkupTags skips whitespace and treats other text as the node's Name up to the next closing
 * tag. A closing tag ends the node, and an opening tag is passed to AddNestedNode. Each append
 * helper builds a child from the same text and cursor, creating Children on first use.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ConfigDocument : LoadOperation
{
public partial class ConfigNode
	{
		private void AppendChild2(string text, ref int index)
		{
			// The constructor gets the cursor by reference, so the caller's index moves by
			// whatever it consumes.
			ConfigDocument.ConfigNode node = new ConfigDocument.ConfigNode(text, ref index);
			if (this.Children == null)
			{
				this.Children = new List<ConfigDocument.ConfigNode>();
			}
			this.Children.Add(node);
		}
		private void AppendNestedChild(string text, ref int index)
		{
			ConfigDocument.ConfigNode node = new ConfigDocument.ConfigNode(text, ref index);
			if (this.Children == null)
			{
				this.Children = new List<ConfigDocument.ConfigNode>();
			}
			this.Children.Add(node);
		}
		private void ParseMarkupTags(string text, ref int index)
		{
			// Handle XML Node
			int num = 0;
			while (index < this.textLength)
			{
				// After a million passes this logs and returns, leaving index where it stopped.
				if (num++ > 1000000)
				{
					Debug.Log("it > 1000000");
					return;
				}
				char c = text[index];
				if (c != '<')
				{
					if (c != ' ' && c != '\n' && c != '\t')
					{
						int num2 = index;
						int num3 = -1;
						int num4 = 0;
						while (index < this.textLength)
						{
							if (num4++ > 1000)
							{
								Debug.Log("it2 > 1000");
								return;
							}
							// Text runs to the first "</"; for "abc</x>" starting at 0, Name
							// becomes "abc".
							if (text[index] == '<' && index + 1 < this.textLength && text[index + 1] == '/')
							{
								num3 = index;
								break;
							}
							index++;
						}
						if (num3 == -1)
						{
							// With no closing tag, the cursor sits at textLength and Name stays
							// unset.
							return;
						}
						this.Name = text.Substring(num2, num3 - num2);
						num4 = 0;
						while (index < this.textLength)
						{
							if (num4++ > 1000)
							{
								Debug.Log("it2 > 1000");
								return;
							}
							if (text[index] == '>')
							{
								index++;
								return;
							}
							index++;
						}
					}
				}
				else
				{
					// A closing tag ends this node: the cursor moves just past its '>' and parsing
					// returns.
					if (text[index + 1] == '/')
					{
						int num5 = 0;
						while (index < this.textLength)
						{
							if (num5++ > 1000)
							{
								Debug.Log("it2 > 1000");
								return;
							}
							if (text[index] == '>')
							{
								index++;
								return;
							}
							index++;
						}
					}
					else
					{
						this.AddNestedNode(text, ref index);
					}
				}
				index++;
			}
		}
		private void AppendSiblingChild(string text, ref int index)
		{
			ConfigDocument.ConfigNode node = new ConfigDocument.ConfigNode(text, ref index);
			if (this.Children == null)
			{
				this.Children = new List<ConfigDocument.ConfigNode>();
			}
			this.Children.Add(node);
		}
	}
}
