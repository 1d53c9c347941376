/*
 * Runs a one-time fight. Enemies start inactive, and the first Player entering the trigger locks
 * the doors and activates them. Update then waits until every listed enemy object has been
 * destroyed before it unlocks the doors and disables the component.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof(Collider2D))]
public class EnemyArena : MonoBehaviour
{
    [Header("References")]
    public List<ArenaDoor> doorsToControl;
    public List<GameObject> enemiesToActivate;

    private bool encounterStarted = false;
    private bool encounterEnded = false;

    void Awake()
    {
        if (!GetComponent<Collider2D>().isTrigger) { Debug.LogWarning("The collider on the EnemyArena is not set to 'Is Trigger'.", gameObject); }
        // Hidden here so the enemies only appear once the encounter starts.
        foreach (var enemy in enemiesToActivate) { if (enemy != null) enemy.SetActive(false); }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!encounterStarted && collision.CompareTag("Player")) StartEncounter();
    }

    void StartEncounter()
    {
        encounterStarted = true;
        foreach (var door in doorsToControl) { if (door != null) door.LockDoor(); }
        foreach (var enemy in enemiesToActivate) { if (enemy != null) enemy.SetActive(true); }
    }

    void Update()
    {
        if (!encounterStarted || encounterEnded) return;

        // Prune destroyed enemies from the list
        enemiesToActivate.RemoveAll(item => item == null);

        // Destroyed objects compare equal to null, so the list reaches zero only after every enemy
        // has been destroyed; an enemy that is merely deactivated keeps the doors locked.
        if (enemiesToActivate.Count == 0)
        {
            encounterEnded = true;
            EndEncounter();
        }
    }

    void EndEncounter()
    {
        foreach (var door in doorsToControl) { if (door != null) door.UnlockDoor(); }
        this.enabled = false;
    }
}
