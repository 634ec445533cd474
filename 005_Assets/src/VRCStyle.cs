/*
 * Holds the shared default colours for icons and buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using UIFromCode;

public class VRCStyle
{
    /// <summary>
    /// Keyed by icon state; the deactivated entries use alpha 128, half transparent, against 255
    /// for the others.
    /// </summary>
    public static readonly Dictionary<string, Color> DEFAULT_COLOR_CODE = new Dictionary<string, Color>
    {
        {"IconSelected", new Color32(238,150,5,255) },
        {"IconUnselected", new Color32(170,170,170,255) },
        {"IconDeactivated", new Color32(85,85,85,128) },
        {"IconDeactivatedSelected", new Color32(238,150,5,128) },
    };
    /// <summary>
    /// Uses the same four colours as the dictionary, with hover darkening turned off for both
    /// normal and selected.
    /// </summary>
    public static readonly VRCButtonColorScheme DEFAULT_COLOR_SCHEME = new VRCButtonColorScheme
    {
        Disable = new Color32(85, 85, 85, 128),
        SelectedDisable = new Color32(238, 150, 5, 128),
        Normal = new Color32(170, 170, 170, 255),
        DarkenNormalHover = false,
        Selected = new Color32(238,150,5,255),
        DarkenSelectedHover = false
    };
   
}
