/*
 * Plain data classes that Newtonsoft.Json fills from BIM360 hub responses: project extensions,
 * folders and items in a tree, custom attribute definitions and root causes. Folder and Item share
 * identity fields and a content-type tag through BIM360Object. Both can be built from an Extension
 * by copying its CurrentFolderData. The tag and the runtime class together decide what AsFolder
 * and AsItem return.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WelmeTor.Common.Hub.BIM360;

namespace WelmeTor.Common.Hub.BIM360
{
    /// <summary>
    /// Opt-out serialization writes every public member except those marked JsonIgnore, so the
    /// backend travels as a lowercase string through the protected Backend property rather than as
    /// the enum field.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class Extension
    {
        [JsonIgnore] public Backend BackendType;
        public string ContainerID;

        public Folder CurrentFolderData;

        public List<Folder> Folders;

        public List<Item> Items;
        public string ScreenshotFolderID;

        /// <summary>
        /// Newtonsoft serializes this non-public property only because of JsonProperty; for example
        /// Backend.BIM360 is written as "bim360", and reading passes the string back through
        /// HubUtils.GetBackend.
        /// </summary>
        [JsonProperty]
        protected string Backend
        {
            get { return BackendType.ToString().ToLowerInvariant(); }
            set { BackendType = HubUtils.GetBackend(value); }
        }
    }

    public class BIM360Project : Project
    {
        public Extension Extensions;
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class BIM360Object
    {
        [JsonIgnore] public ContentType ContentType;

        public string ID;

        public string Name;

        public string ParentID;

        /// <summary>
        /// Writes the enum name, so ContentType.Items serializes as "Items"; reading goes through
        /// GetContentType.
        /// </summary>
        public string Type
        {
            get => ContentType.ToString();
            set => ContentType = GetContentType(value);
        }

        /// <summary>
        /// Puts nulls first, then orders by Name with ordinal comparison; for example "Zeta" sorts
        /// before "alpha" because uppercase letters have lower code points.
        /// </summary>
        public class CompareName : Comparer<BIM360Object>
        {
            public override int Compare(BIM360Object x, BIM360Object y)
            {
                if (x == null)
                {
                    if (y == null) return 0;

                    return -1;
                }

                if (y == null) return 1;

                return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "folders" gives Folders, "items" gives Items, and
        /// anything else, including "Folders" or null, gives None.
        /// </summary>
        public static ContentType GetContentType(string contentString)
        {
            switch (contentString)
            {
                case "folders":
                    return ContentType.Folders;
                case "items":
                    return ContentType.Items;
                default:
                    return ContentType.None;
            }
        }

        /// <summary>
        /// Returns the object only when the tag says Folders and the instance really is a Folder; a
        /// Folder whose tag is None still yields null.
        /// </summary>
        public Folder AsFolder()
        {
            if (ContentType != ContentType.Folders) return null;
            return this as Folder;
        }

        public Item AsItem()
        {
            if (ContentType != ContentType.Items) return null;
            return this as Item;
        }
    }

    /*
     * a BIM360 folder, which can contain folders or items
     */
    public class Folder : BIM360Object
    {
        public List<Folder> Folders = new List<Folder>();

        public List<Item> Items = new List<Item>();

        public Folder()
        {
        }

        /// <summary>
        /// Copies the identity of the extension's CurrentFolderData and appends the extension's
        /// child folder and item references to the lists created at construction. With no extension
        /// or no current folder the result stays empty. An exception while copying is caught,
        /// leaving whatever fields were set before it.
        /// </summary>
        public Folder(Extension extensions)
        {
            if (extensions?.CurrentFolderData == null) return;
            try
            {
                ID = extensions.CurrentFolderData.ID;
                Name = extensions.CurrentFolderData.Name;
                ParentID = extensions.CurrentFolderData.ParentID;

                ContentType = extensions.CurrentFolderData.ContentType;
                if (extensions.Folders != null) Folders.AddRange(extensions.Folders);
                if (extensions.Items != null) Items.AddRange(extensions.Items);
            }
            catch
            {
            }
        }
    }

    /*
     * an item in BIM360, which has versions
     */
    public class Item : BIM360Object
    {
        public string DerivativeID;
        public string DerivativeLink;
        public string StorageID;
        public string StorageLink;
        public string ThumbnailID;
        public string ThumbnailLink;

        public string VersionID;

        public string ViewableID;

        public string ViewableName;

        public Item()
        {
        }

        /// <summary>
        /// Takes its ID, name, parent and tag from the extension's CurrentFolderData, as the Folder
        /// constructor does, but copies no children; with no current folder every field stays
        /// unset.
        /// </summary>
        public Item(Extension extensions)
        {
            if (extensions?.CurrentFolderData == null) return;
            try
            {
                ID = extensions.CurrentFolderData.ID;
                Name = extensions.CurrentFolderData.Name;
                ParentID = extensions.CurrentFolderData.ParentID;
                ContentType = extensions.CurrentFolderData.ContentType;
            }
            catch
            {
            }
        }
    }

    /*
     * BIM360 custom attribute schema
     */
    public class CustomAttributeDefinitions
    {
        public string ID;
        public string ContainerID;
        public string Title;
        public string Description;
        public string DataType;
        public List<string> PermittedActions;
        public List<string> PermittedAttributes;
        public Newtonsoft.Json.Linq.JObject Metadata;
    }

    public class RootCause
    {
        public class RootCauseAttributes
        {
            public string Key;
            public string Title;
        }

        public string ID;
        public string Type;

        /// <summary>
        /// Maps the snake_case category_id key onto this field; the other members bind by name.
        /// </summary>
        [JsonProperty("category_id")]
        public string CategoryID;

        public string Category;
        public RootCauseAttributes Attributes;
    }
}
