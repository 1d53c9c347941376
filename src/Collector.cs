/*
 * Calls Collect on any collider entering this trigger that carries an IItem component.
 */
using UnityEngine;

public class Collector : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        IItem item = collision.GetComponent<IItem>();

        if (item != null)
        {
            item.Collect();
        }
    }
}
