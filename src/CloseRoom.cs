using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CloseRoom : MonoBehaviour
{
    [Header("References")]
    public List<ArenaDoor> doorsToClose;

    /// <summary>
    /// Makes the door lock run only once even if the player leaves and re-enters.
    /// </summary>
    private bool hasBeenTriggered = false;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Check if the trigger has already been activated and if the object
        // entering the trigger is the player.
        if (!hasBeenTriggered && collision.CompareTag("Player"))
        {
            // Set before StartFight so re-entry during the same frame cannot lock the doors twice.
            hasBeenTriggered = true; // Ensure this only runs once.
            StartFight();
        }
    }

    private void StartFight()
    {
        // Loop through our list of doors and tell each one to lock itself.
        foreach (ArenaDoor door in doorsToClose)
        {
            // Null entries are skipped so an empty slot in the Inspector list does not stop the
            // rest locking.
            if (door != null)
            {
                door.LockDoor();
            }
        }

        // Disable this script once it's done.
        this.enabled = false;
    }
}
