/*
 * Carries one Texture2D as event data, set only in the constructor and stored without a null
 * check.
 */
using System;
using UnityEngine;

public class TextureEventArgs : EventArgs
{
    public readonly Texture2D Texture;

    public TextureEventArgs(Texture2D texture)
    {
        Texture = texture;
    }
}
