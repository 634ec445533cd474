/*
 * Contract for querying a set of references: whether any exist, their count, lookup by name, full
 * listings and a primary one.
 */
using UnityEngine;

namespace UMod
{
    public interface IModReferences
    {
        bool HasReferences { get; }

        int ReferenceCount { get; }

        bool Exists(string referenceName);

        IModNameInfo[] FindAllNames();

        IModReference[] FindAll();

        IModReference Find(string referenceName);

        IModReference FindPrimary();
    }
}
