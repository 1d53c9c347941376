/*
 * Keeps a row of heart icons in step with the player's health. While enabled it listens to
 * PlayerHealth.OnHealthChanged, and Start seeds the row once from the first PlayerHealth found.
 * Each update grows the row to maxHealth hearts, compares the new health with lastKnownHealth to
 * choose a damage shake-and-flash or a heal fade, and then sets each heart full or empty. Both
 * feedback coroutines write the colour of every heart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HealthBarUI : MonoBehaviour
{
    [Header("UI References")]
    public GameObject heartIconPrefab;
    public Sprite fullHeartSprite;
    public Sprite emptyHeartSprite;
    public GameObject heartLossFXPrefab;

    private List<Image> heartIcons = new List<Image>();
    /// <summary>
    /// Health seen on the previous update, used only to pick damage or heal feedback. Start sets it
    /// to maxHealth, so a starting health below the maximum plays the damage effect.
    /// </summary>
    private int lastKnownHealth;

    [Header("Feedback Effects")]
    public Color damageFlashColor = Color.red;
    public Color healFlashColor = Color.blue;
    public float flashDuration = 0.5f;
    public float shakeDuration = 0.25f;
    public float shakeMagnitude = 5f;

    private void OnEnable()
    {
        PlayerHealth.OnHealthChanged += UpdateHealthBar;
    }

    private void OnDisable()
    {
        PlayerHealth.OnHealthChanged -= UpdateHealthBar;
    }

    private void Start()
    {
        PlayerHealth player = FindFirstObjectByType<PlayerHealth>();
        if (player != null)
        {
            lastKnownHealth = player.maxHealth;
            UpdateHealthBar(player.currentHealth, player.maxHealth);
        }
    }

    /// <summary>
    /// Hearts are only ever added, never removed, so if maxHealth shrinks, the extra hearts stay in
    /// the row and show as empty while health is below them.
    /// </summary>
    public void UpdateHealthBar(int currentHealth, int maxHealth)
    {
        // 1. Scale the number of hearts visible to match the current maxHealth
        while (heartIcons.Count < maxHealth)
        {
            GameObject newHeart = Instantiate(heartIconPrefab, transform);
            heartIcons.Add(newHeart.GetComponent<Image>());
        }

        // 2. Trigger specific visual effects and animations
        if (currentHealth < lastKnownHealth)
        {
            // Spawn effect on lost heart index (currentHealth corresponds to index shift)
            if (heartLossFXPrefab != null && currentHealth < heartIcons.Count)
            {
                GameObject fx = Instantiate(heartLossFXPrefab, transform);
                // Hearts are zero-based, so when health drops from 3 to 2, index 2 (the third
                // heart) is the one just emptied and gets the effect. The guard above keeps the
                // index inside the list.
                fx.transform.position = heartIcons[currentHealth].transform.position;
            }
            StartCoroutine(DamageFeedbackRoutine());
        }
        else if (currentHealth > lastKnownHealth)
        {
            StartCoroutine(HealFeedbackRoutine());
        }

        // 3. Set active sprites based on current values
        for (int i = 0; i < heartIcons.Count; i++)
        {
            // With 5 hearts and currentHealth 3, indices 0 to 2 get the full sprite and 3 to 4 the
            // empty one. Zero or negative health empties them all.
            heartIcons[i].sprite = (i < currentHealth) ? fullHeartSprite : emptyHeartSprite;
        }

        // Stored only after the comparison above, so the next call compares against this value.
        lastKnownHealth = currentHealth;
    }

    private IEnumerator DamageFeedbackRoutine()
    {
        // The shake offsets are added to this position, and it is restored when the shake ends.
        Vector3 originalPos = transform.localPosition;
        float elapsed = 0f;

        // Set colors to damage flash
        foreach (Image img in heartIcons) img.color = damageFlashColor;

        // Shake Loop
        while (elapsed < shakeDuration)
        {
            // A fresh offset of up to shakeMagnitude on each axis is picked every frame. With
            // magnitude 5, the bar jumps within a 10 by 10 square around its start, in local
            // units.
            float x = Random.Range(-1f, 1f) * shakeMagnitude;
            float y = Random.Range(-1f, 1f) * shakeMagnitude;
            transform.localPosition = new Vector3(originalPos.x + x, originalPos.y + y, originalPos.z);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Reset position and return color to white
        transform.localPosition = originalPos;
        foreach (Image img in heartIcons) img.color = Color.white;
    }

    private IEnumerator HealFeedbackRoutine()
    {
        float elapsed = 0f;
        while (elapsed < flashDuration)
        {
            float t = elapsed / flashDuration;
            // t runs from 0 toward 1, so the hearts start at healFlashColor and blend to white. At
            // 0.25 s of a 0.5 s flash, they are an even mix.
            Color currentColor = Color.Lerp(healFlashColor, Color.white, t);

            foreach (Image img in heartIcons) img.color = currentColor;

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Ensure colors exactly reset to white at the end
        foreach (Image img in heartIcons) img.color = Color.white;
    }
}
