/*
 * Keeps a serialized table on each GameObject that maps short link IDs to a LinkBehaviour and the
 * component it stands for, so component references can be stored as an ID and resolved again at
 * runtime. RegisterComponentLink and ResolveComponentLinkID reuse an existing row for the same
 * component. UpdateRuntimeComponentLink fills in the component once deserialization produces it,
 * and ResolveComponentReference looks a component up by ID. GetCacheForObject adds the cache on
 * first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker
{
    [Serializable, ModDontCompile]
    internal class LinkBehaviourCache : MonoBehaviour
    {
        [Serializable]
        private class ComponentLink
        {
            public short            linkID      = -1;
            public LinkBehaviour    link        = null;
            public Component        component   = null;
        }

        HashSet<short>              usedIDs     = new HashSet<short>();

        [SerializeField]
        List<ComponentLink>         links       = new List<ComponentLink>();

        public short RegisterComponentLink(LinkBehaviour link, Component component)
        {
            foreach(var clink in links)
            {
                if (clink.component == component)
                {
                    // A row first created without a link, through ResolveComponentLinkID, gets its
                    // link filled in here later. An existing link is never replaced.
                    if (clink.link == null && link != null) clink.link = link;
                    return clink.linkID;
                }
            }

            short id = GenerateLinkID();
            links.Add(new ComponentLink() { linkID = id, link = link, component = component });
            return id;
        }

        public void UpdateRuntimeComponentLink(LinkBehaviour link, Component component)
        {
            foreach (var clink in links)
            {
                if (clink.link == link)
                {
                    // Only empty component slots are filled, and every row that points at this
                    // link is updated, not just the first.
                    if (clink.component == null) clink.component = component;
                }
            }
        }

        public Component ResolveComponentReference(short linkID)
        {
            // -1 is the default linkID of a row that was never assigned one, so it is never looked
            // up.
            if (linkID == -1) return null;

            foreach (var link in links)
                if (link.linkID == linkID) return link.component;

            return null;
        }

        public short ResolveComponentLinkID(Component component)
        {
            foreach (var link in links)
            {
                if(link.component == component)
                {
                    return link.linkID;
                }
            }
            // An unknown component is registered with no link, so later calls for the same
            // component return the same ID.
            return RegisterComponentLink(null, component);
        }

        short GenerateLinkID()
        {
            System.Random rand = new System.Random();
            short id = 0;
            byte[] buffer = new byte[2];
            // Draws two random bytes as a 16-bit value, retrying until it is non-zero and not
            // already in usedIDs.
            while(id == 0 || usedIDs.Contains(id))
            {
                rand.NextBytes(buffer);
                id = BitConverter.ToInt16(buffer, 0);
            }
            usedIDs.Add(id);
            return id;
        }

        public static LinkBehaviourCache GetCacheForObject(GameObject target)
        {
            LinkBehaviourCache cache = target.GetComponent<LinkBehaviourCache>();
            if (cache == null) cache = target.AddComponent<LinkBehaviourCache>();
            return cache;
        }
    }
}
