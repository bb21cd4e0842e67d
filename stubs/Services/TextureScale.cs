// Stands in for the TextureScale helper script (global TextureScale.Bilinear): records the scaling asked for, the blank texture is left as it is.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Scalings keeps each call until Simulation.Reset.</summary>
public static class TextureScale
{
    public static readonly List<(Texture2D Texture, int Width, int Height)> Scalings = new List<(Texture2D Texture, int Width, int Height)>();

    static TextureScale()
    {
        Simulation.WasReset += () => Scalings.Clear();
    }

    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        Scalings.Add((texture, newWidth, newHeight));
    }
}
