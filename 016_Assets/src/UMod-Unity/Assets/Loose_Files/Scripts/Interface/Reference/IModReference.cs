/*
 * Contract exposing one reference's name info, assets and scenes.
 */
using UnityEngine;

namespace UMod
{
    public interface IModReference
    {
        IModNameInfo NameInfo { get; }

        IModAssets ReferenceAssets { get; }

        IModScenes ReferenceScenes { get; }
    }
}
