/*
 * Holds the container and tap-and-hold objects of a collection slot.
 */
using UnityEngine;

public class MonsterCollectionSlot : MonoBehaviour
{
    public GameObject Container;
    public GameObject TapAndHold;
}
