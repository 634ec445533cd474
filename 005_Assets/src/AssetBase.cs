/*
 * Abstract ScriptableObject subclasses store an asset's label, two category levels, path, preview
 * sprite and tags, and each subclass builds its own PrototypeSourceKind.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary;

public abstract class AssetBase : ScriptableObject
{
	public string label;

	public string mainCategory;

	public string subCategory;

	public string assetPath;

	public Sprite preview;

	public List<string> tags = new List<string>();

	public abstract PrototypeSourceKind CreateDescriptor();

	/// <summary>
	/// The comparison uses Unity's overloaded operator, so this returns false for values that are
	/// not AssetBase and also for destroyed assets.
	/// </summary>
	public static bool IsAssetBase(object value)
	{
		return (value as AssetBase) != null;
	}
}
