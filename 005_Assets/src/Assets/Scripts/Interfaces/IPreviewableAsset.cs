/*
 * Uniform accessors a UI can use to label, tag, categorize and preview assets.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IPreviewableAsset
{
    string GetLabel();
    string GetGUID();
    string GetCategory();
    IEnumerable<string> GetTags();
    Sprite GetPreview();
}
