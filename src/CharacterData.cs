/*
 * Editor-created asset: a character's name, its dialogues for each round, and sprites paired by
 * index with names.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Character", menuName = "Character Data")]
public class CharacterData : ScriptableObject
{
    public string charName;
    public TextAsset[] dialogues;
    public Sprite[] sprites;
    public string[] spriteNames;
}
