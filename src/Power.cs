/*
 * A collectible whose only effect is removing itself when collected.
 */
using UnityEngine;

public class Power : MonoBehaviour, IItem
{

    public void Collect()
    {
        Destroy(gameObject);
    }
}
