/*
 * Stores catalog entries in a Unity ScriptableObject asset and looks them up by name. Every
 * single-name method scans allCatagories with FirstOrDefault and returns the first entry whose
 * name equals the argument, or null if none does. Every list method loops over a list of names,
 * calls one of those single-name methods for each name, and keeps only the non-null results. No
 * method changes the asset's lists, so the methods can be called in any order once the asset is
 * set up.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace WelmeTor.UnityApp.Simulation {
	/// <summary>
	/// Adds this asset type to Unity's Assets &gt; Create menu under the given path, and new assets
	/// start with the given file name.
	/// </summary>
	[CreateAssetMenu(fileName = "Asset Replacement Catalog", menuName = "WelmeTor/AssetsLibrary/Asset Catalog Manager")]
	public class AssetCatalogManager : ScriptableObject {
        /// <summary>
        /// This is the only list that any lookup reads. Its order matters because the first entry
        /// with a matching name wins. If the list is null, LINQ throws ArgumentNullException. A
        /// null element throws NullReferenceException when the scan reaches it and reads c.name.
        /// </summary>
        public List<NewAssetCatalog> allCatagories;
        /// <summary>
        /// No lookup here reads this list. A catalog that must be found by name also has to appear
        /// in allCatagories.
        /// </summary>
        public List<NewAssetCatalog> mainModelCatagories;
        public List<NewAssetCatalog> mainMaterialCatagories;

        /// <summary>
        /// Builds a new list in the order of names and drops names that match nothing. Example:
        /// names ["Trees", "Missing", "Rocks"], with only Trees and Rocks in allCatagories, gives
        /// [Trees, Rocks].
        /// </summary>
        public List<NewAssetCatalog> ResolveCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            // If names is null, the foreach throws NullReferenceException. An empty names list
            // returns an empty list, not null.
            foreach (string name in names)
            {
                NewAssetCatalog catalog = ExtractCatalog(name);
                // A name with no match gives null here, and this check keeps those nulls out of
                // the result.
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        /// <summary>
        /// The string == operator is ordinal and case-sensitive, so "rock" does not match an entry
        /// named "Rock", and extra spaces also prevent a match. A null argument matches an entry
        /// whose name field is null.
        /// </summary>
        public NewAssetCatalog FindCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        /// <summary>
        /// The result is the same as ResolveCatalogList, because PickCatalog runs the same
        /// FirstOrDefault scan as ExtractCatalog.
        /// </summary>
        public List<NewAssetCatalog> CollectCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string _name in names)
            {
                NewAssetCatalog catalog = PickCatalog(_name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public NewAssetCatalog FindCatalogEntry(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog GetCatalogEntry(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog FetchCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog ReadCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog LookUpCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        /// <summary>
        /// Duplicate names are resolved one at a time, so the same entry can appear more than once.
        /// Example: ["Rocks", "Rocks"] gives [Rocks, Rocks].
        /// </summary>
        public List<NewAssetCatalog> GatherCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = SelectCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public NewAssetCatalog SelectCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog PickCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        /// <summary>
        /// The result follows the order of names, not the order of allCatagories. Example: with
        /// allCatagories [A, B], the names ["B", "A"] give [B, A].
        /// </summary>
        public List<NewAssetCatalog> ReadCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = LoadCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public NewAssetCatalog MatchCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        /// <summary>
        /// Each call returns a fresh list, so a caller can add to it or remove from it without
        /// changing the asset's lists. The catalog objects inside it are the ones stored in
        /// allCatagories.
        /// </summary>
        public List<NewAssetCatalog> LookUpCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = ResolveCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public List<NewAssetCatalog> SelectCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = MatchCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public List<NewAssetCatalog> MatchCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = FindCatalogEntry(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        /// <summary>
        /// If two entries share a name, this scan and every other one return the earlier entry. The
        /// later entry cannot be reached by name.
        /// </summary>
        public NewAssetCatalog SearchCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public List<NewAssetCatalog> PickCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = SelectCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        /// <summary>
        /// Each name triggers a full linear scan, so the cost grows with the number of names times
        /// the number of entries in allCatagories.
        /// </summary>
        public List<NewAssetCatalog> ExtractCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = TraceCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public NewAssetCatalog ExtractCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog TraceCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog ResolveCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog GatherCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog LoadCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public List<NewAssetCatalog> TraceCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = ExtractCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public NewAssetCatalog GetCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        /// <summary>
        /// Resolves names through FindCatalogEntry, which uses the same comparison as the other
        /// lookups. A null string inside names therefore matches an entry whose name field is null,
        /// and does not throw.
        /// </summary>
        public List<NewAssetCatalog> ListCatalogsForNames(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = FindCatalogEntry(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public List<NewAssetCatalog> ResolveCatalogNames(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = FindCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public NewAssetCatalog CatalogByName(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog CatalogForName(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog CatalogLookup(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        /// <summary>
        /// The result is empty when allCatagories is empty, and non-empty only when at least one
        /// name matches an entry exactly.
        /// </summary>
        public List<NewAssetCatalog> FetchCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = ReadCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public List<NewAssetCatalog> GetCatalogsForNames(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = FetchCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public List<NewAssetCatalog> CollectCatalogsByName(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = MatchCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        public List<NewAssetCatalog> LoadCatalogList(List<string> names)
        {
            List<NewAssetCatalog> catalogs = new List<NewAssetCatalog>();
            foreach (string name in names)
            {
                NewAssetCatalog catalog = MatchCatalog(name);
                if (catalog != null)
                {
                    catalogs.Add(catalog);
                }
            }

            return catalogs;
        }

        /// <summary>
        /// Returns a reference to the stored entry, not a copy. Changing its fields changes the
        /// catalog inside the asset.
        /// </summary>
        public NewAssetCatalog FindCatalogByName(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog QueryCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }

        public NewAssetCatalog CollectCatalog(string name)
        {
            return allCatagories.FirstOrDefault(c => c.name == name);
        }
    }

    /// <summary>
    /// Serializable lets Unity save these entries inside the manager's lists and edit them in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class NewAssetCatalog
    {
        public string name; //name of the catalog category
        public string iconCode; //code for the icon
        /// <summary>
        /// The parent is stored as a name rather than a reference. Resolving it takes one of the
        /// single-name lookups, which returns null if no entry in allCatagories has that name.
        /// </summary>
        public string parent; //parent catalog name
        /// <summary>
        /// This list has the type that the list methods accept, so it can be passed to them
        /// directly. Child names with no matching entry are dropped without notice, and a null list
        /// makes those methods throw.
        /// </summary>
        public List<string> children; //children catalog names
    }
}
