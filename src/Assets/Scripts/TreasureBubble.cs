/*
 * A bubble kind that adds no behaviour to Bubble's.
 */
using UnityEngine;

public class TreasureBubble : Bubble
{
    void Update()
    {
    }
}
