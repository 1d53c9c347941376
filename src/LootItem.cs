/*
 * Pairs a prefab with a drop chance that the Inspector keeps between 0 and 100.
 */
using UnityEngine;

[System.Serializable]
public class LootItem
{
    public GameObject itemPrefab;

    [Range(0, 100)]
    public float dropChance;
}
