/*
 * Holds one character's runtime state: the data asset, a reputation total changed by signed
 * deltas, a string variable map that dialogue reads and writes, and a name-to-sprite lookup built
 * from the data's two parallel arrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class CCharacter
{
    public CharacterData data;
    public int reputation;
    public Dictionary<string, string> variables = new Dictionary<string, string>();
    private Dictionary<string, Sprite> _sprites;

    public void SetData(CharacterData aData)
    {
        data = aData;
        SetSprites(data.spriteNames, data.sprites);
    }

    public void ChangeReputation(int aValue)
    {
        reputation += aValue;
    }

    public void SetSprites(string[] aNames, Sprite[] aSprites)
    {
        _sprites = new Dictionary<string, Sprite>();
        // Names and sprites pair by index, and extras in the longer array are dropped.
        int min = Mathf.Min(aNames.Length, aSprites.Length);
        for (int i = 0; i < min; i++)
        {
            _sprites.Add(aNames[i], aSprites[i]);
        }
    }

    public void Clear()
    {
        // Only variables reset; reputation keeps its total.
        variables.Clear();
    }

    public Sprite GetSprite(string aName)
    {
        if (_sprites.ContainsKey(aName))
        {
            return _sprites[aName];
        }
        return null;
    }
}
