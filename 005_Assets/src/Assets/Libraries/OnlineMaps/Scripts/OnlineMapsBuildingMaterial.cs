using System;
using UnityEngine;

/// <summary>
/// Building material class.
/// </summary>
[Serializable]
public class OnlineMapsBuildingMaterial
{

    /// <summary>
    /// Material for wall.
    /// </summary>
    public Material wall;

    /// <summary>
    /// Material for roof.
    /// </summary>
    public Material roof;


    /// <summary>
    /// Scale texture for wall.
    /// </summary>
    public Vector2 scale = Vector2.one;
}
