/*
 * Gives ConfigNode helpers for parsing text: finding the bounds of a quoted span, attaching child
 * nodes built from the same text, and looking up a value by key. Each of the seven child-adding
 * methods builds a child with the shared cursor passed by reference, so any advance the child
 * constructor makes carries back to the caller.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ConfigDocument : LoadOperation
{
    public partial class ConfigNode
    {
        /// <summary>
        /// Sets start to the index just after the first quote and end to the index of the next
        /// quote, leaving -1 for any bound not found; for `a "bc" d` from 0, start is 3 and end is
        /// 5, so end minus start gives the length 2.
        /// </summary>
        private void FindQuotedBounds(string text, int position, out int start, out int end)
        {
            start = -1;
            end = -1;
            int iterations = 0;

            // Scans against the textLength field rather than text.Length.
            for (; position < textLength; position++)
            {
                // Caps the scan at 1001 characters; past that it logs and stops, keeping whatever
                // bounds were found so far.
                if (iterations++ > 1000)
                {
                    Debug.Log("it > 1000");
                    break;
                }
                if (text[position] == '"')
                {
                    if (start == -1)
                    {
                        start = position + 1;
                    }
                    else
                    {
                        end = position;
                        break;
                    }
                }
            }
        }

        private void AddChildNode2(string text, ref int position)
        {
            // The child constructor reads from the shared cursor, so the order of these calls
            // follows the order of nodes in the text.
            ConfigNode child = new ConfigNode(text, ref position);
            // The list is created on the first child only, so nodes with no children keep Children
            // as null.
            if (Children == null)
            {
                Children = new List<ConfigNode>();
            }

            Children.Add(child);
        }

        private void AddChildNodeFromQuery(string text, ref int position)
        {
            ConfigDocument.ConfigNode child = new ConfigDocument.ConfigNode(text, ref position);
            if (Children == null)
            {
                Children = new System.Collections.Generic.List<ConfigDocument.ConfigNode>();
            }

            Children.Add(child);
        }

        private void AddNestedQueryNode(string text, ref int position)
        {
            ConfigDocument.ConfigNode child = new ConfigDocument.ConfigNode(text, ref position);
            if (Children == null)
            {
                Children = new List<ConfigDocument.ConfigNode>();
            }

            Children.Add(child);
        }

        private void AppendQueryNode(string text, ref int position)
        {
            ConfigNode child = new ConfigNode(text, ref position);
            if (Children == null)
            {
                Children = new List<ConfigNode>();
            }

            Children.Add(child);
        }

        private void AddQueryChild(string text, ref int position)
        {
            ConfigDocument.ConfigNode child = new ConfigDocument.ConfigNode(text, ref position);
            if (Children == null)
            {
                Children = new System.Collections.Generic.List<ConfigDocument.ConfigNode>();
            }

            Children.Add(child);
        }

        private void AddSubQuery(string text, ref int position)
        {
            ConfigDocument.ConfigNode child = new ConfigDocument.ConfigNode(text, ref position);
            if (Children == null)
            {
                Children = new System.Collections.Generic.List<ConfigDocument.ConfigNode>();
            }

            Children.Add(child);
        }

        private void AppendSubQuery(string text, ref int position)
        {
            ConfigNode child = new ConfigNode(text, ref position);
            if (Children == null)
            {
                Children = new List<ConfigNode>();
            }

            Children.Add(child);
        }

        public string FindValue(string key)
        {
            // Walks the parallel Keys and Values arrays by index, returning the first exact match,
            // or null when no key matches.
            for (int index = 0; index < Keys.Length; index++)
            {
                if (key == Keys[index])
                {
                    return Values[index];
                }
            }

            return null;
        }
    }
}
