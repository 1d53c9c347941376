using System;
using UnityEngine;

/// <summary>
/// Bobs around its spawn point and reports its heal amount when collected.
/// </summary>
public class HealthItem : MonoBehaviour, IItem
{

    public int healAmount = 1;

    [Header("Bobbing Motion Settings")]
    public float bobSpeed = 2.5f;    // How fast it moves up and down
    public float bobHeight = 0.2f;   // How far it moves up and down
    private Vector3 startPosition;   // Stores original spawn spot

    public static event Action<int> OnHealthCollect;

    private void Start()
    {
        // Remember where we placed it in the scene
        startPosition = transform.position;
    }

    public void Collect()
    {
        // Throws if nothing has subscribed to the event.
        OnHealthCollect.Invoke(healAmount);
        Destroy(gameObject);
    }

    private void Update()
    {
        Float();
    }

    private void Float()
    {
        // Mathf.Sin oscillates smoothly between -1 and 1 over time
        float newY = startPosition.y + Mathf.Sin(Time.time * bobSpeed) * bobHeight;

        // Only change the Y axis, keep X and Z exactly where they started
        transform.position = new Vector3(startPosition.x, newY, startPosition.z);
    }
}
