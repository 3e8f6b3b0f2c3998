/*
 * Keeps one CharacterEntry, holding a prefab, per character, in the order of the CharacterType
 * values. The scene's instance is found on the first call to Instance and kept for later lookups
 * by index or by type.
 */
using System;
using UnityEngine;

/// <summary>
/// The characters a player can be, in the order of CharacterType.
/// </summary>
public class EntityLibrary : MonoBehaviour
{
    public enum CharacterType
    {
        Man, Woman, Robot, Ninja, Alien
    }

    [Serializable]
    public class CharacterEntry
    {
        public GameObject prefab;
    }

    public CharacterEntry[] characters;

    private static EntityLibrary instance;

    public static EntityLibrary Instance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<EntityLibrary>();
        }
        return instance;
    }

    public CharacterEntry GetCharacter(int index)
    {
        return characters[index];
    }

    /// <summary>
    /// The enum's value is the array index, so CharacterType.Robot reads characters[2].
    /// </summary>
    public CharacterEntry GetCharacter(CharacterType type)
    {
        return GetCharacter((int)type);
    }
}
