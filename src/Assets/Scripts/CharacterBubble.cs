/*
 * Bubble subclass adding only an empty Update.
 */
using UnityEngine;

public class CharacterBubble : Bubble
{
    void Update()
    {
    }
}
