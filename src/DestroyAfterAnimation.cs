using UnityEngine;

public class DestroyAfterAnimation : MonoBehaviour
{
    // The time in seconds before the GameObject is destroyed.
    // This should be at least the length of your slash animation.
    public float animationDuration = 0.3f;

    void Start()
    {
        // Destroy this GameObject after the specified delay.
        Destroy(gameObject, animationDuration);
    }
}
