/*
 * Loads three flag sprite atlases ("Sprites/Flags 1" to "Sprites/Flags 3") one frame after Start.
 * GetCountryFlag searches them in order by sprite name and returns the first match. It returns
 * null when nothing matches, including before loading has finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Flags : Singleton<Flags>
{
    private List<Sprite[]> flags = new List<Sprite[]>();
    private int atlasesOfFlags = 3;

    private void Start()
    {
        StartCoroutine(LoadSpritesInNextFrame());
    }

    private IEnumerator LoadSpritesInNextFrame()
    {
        yield return null;

        for (int i = 1; i <= atlasesOfFlags; i++)
        {
            flags.Add(Resources.LoadAll<Sprite>("Sprites/Flags " + i));
        }
    }

    public Sprite GetCountryFlag(string country_code)
    {
        foreach (Sprite[] sprites in flags)
        {
            if (sprites.Any(sprite => sprite.name == country_code))
            {
                return sprites.First(sprite => sprite.name == country_code);
            }
        }

        return null;
    }
}
