/*
 * Parses one XML-like element out of a string, moving a cursor passed by ref so the caller resumes
 * after the element. The constructor skips to '<', skips a "<?...?>" declaration, reads the tag
 * name with ScanNameEnd, then passes attributes to ParseAttributes and the element body to
 * ParseMarkupTags. The add-child helpers build nested nodes with this same constructor on the same
 * index. Each scanning loop has an iteration cap that logs and returns early, leaving the node
 * partly filled.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ConfigDocument : LoadOperation
{
	public partial class ConfigNode
	{
		private void AddChild2(string text, ref int index)
		{
			// The new node advances index past the child's text, so the caller continues after it.
			// The Children list is created only on the first add.
			ConfigNode item = new ConfigNode(text, ref index);
			if (Children == null)
			{
				Children = new List<ConfigNode>();
			}
			Children.Add(item);
		}

		public string FindAttribute(string key)
		{
			// Keys and Values are parallel arrays; the first matching key wins, and a missing key
			// gives null.
			for (int i = 0; i < Keys.Length; i++)
			{
				if (key == Keys[i])
				{
					return Values[i];
				}
			}
			return null;
		}

		private void AppendChild(string text, ref int index)
		{
			ConfigNode item = new ConfigNode(text, ref index);
			if (Children == null)
			{
				Children = new List<ConfigNode>();
			}
			Children.Add(item);
		}

		private void InsertChild(string text, ref int index)
		{
			ConfigNode item = new ConfigNode(text, ref index);
			if (Children == null)
			{
				Children = new List<ConfigNode>();
			}
			Children.Add(item);
		}

		private void RegisterChild(string text, ref int index)
		{
			ConfigNode item = new ConfigNode(text, ref index);
			if (Children == null)
			{
				Children = new List<ConfigNode>();
			}
			Children.Add(item);
		}

		private void AddNestedElement(string text, ref int index)
		{
			ConfigNode item = new ConfigNode(text, ref index);
			if (Children == null)
			{
				Children = new List<ConfigNode>();
			}
			Children.Add(item);
		}

		private void ScanNameEnd(string text, int index, out int start, out int end, out char terminator)
		{
			int num = 0;
			start = -1;
			end = -1;
			// Leading spaces are skipped. The name ends at the next space, or at '/', '>' or '='.
			// For "<item a='1'>" scanned from 1, this gives start 1, end 5 and terminator ' '.
			for (; index < textLength; index++)
			{
				if (num++ > 100)
				{
					Debug.Log("it > 100");
					terminator = '\0';
					return;
				}
				char c = text[index];
				if (c == ' ')
				{
					if (start != -1)
					{
						end = index;
						terminator = c;
						return;
					}
				}
				else if (c == '/' || c == '>' || c == '=')
				{
					end = index;
					terminator = c;
					return;
				}
				else if (start == -1)
				{
					start = index;
				}
			}
			// Running out of text, like hitting the cap, leaves terminator '\0'.
			terminator = '\0';
		}

		public ConfigNode(string text, ref int index)
		{
			textLength = text.Length;
			int num = 0;
			while (index < textLength)
			{
				if (num++ > 1000)
				{
					Debug.Log("it > 1000");
					return;
				}
				char c = text[index];
				if (c == '<')
				{
					index++;
					if (text[index] == '?')
					{
						index++;
						int num2 = 0;
						while (index < textLength)
						{
							if (num2++ > 100)
							{
								Debug.Log("it2 > 100");
								return;
							}
							// Breaking here leaves index on '?'; the shared increment below then
							// moves it to '>'.
							if (text[index] == '?' && text[index + 1] == '>')
							{
								break;
							}
							index++;
						}
					}
					else
					{
						char terminator;
						ScanNameEnd(text, index, out var start, out var end, out terminator);
						TagName = text.Substring(start, end - start);
						// Moves the cursor one past the character that ended the name.
						index = end + 1;
						if (terminator == ' ')
						{
							ParseAttributes(text, ref index, out terminator);
						}
						// Still ' ' after the attributes: scan ahead to the '/' or '>' that closes
						// the tag.
						if (terminator == ' ')
						{
							int num3 = 0;
							while (index < textLength)
							{
								c = text[index];
								if (num3++ > 100)
								{
									Debug.Log("it2 > 100");
									return;
								}
								if (c == '/')
								{
									terminator = c;
									index += 2;
									break;
								}
								if (c == '>')
								{
									terminator = c;
									index++;
									break;
								}
								index++;
							}
						}
						if (terminator == '>')
						{
							// If the next character is another '>', skip it before the body is
							// parsed.
							if (text[index] == '>')
							{
								index++;
							}
							ParseMarkupTags(text, ref index);
						}
						// Any terminator other than '/' ends parsing here; a '/' skips two more
						// characters and returns.
						if (terminator != '/')
						{
							break;
						}
						index += 2;
						return;
					}
				}
				index++;
			}
		}
	}
}
