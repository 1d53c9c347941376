/*
 * Keeps one scene-wide instance that turns a magnitude into a Cinemachine impulse; any later
 * duplicate destroys its own GameObject.
 */
using UnityEngine;
using Unity.Cinemachine;

public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance { get; private set; }

    private CinemachineImpulseSource impulseSource;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        impulseSource = GetComponent<CinemachineImpulseSource>();
    }

    public void Shake(float magnitude)
    {
        if (impulseSource != null)
        {
            // Magnitude 2 sends a velocity of (2, 2), shaking both axes equally.
            impulseSource.GenerateImpulseWithVelocity(Vector2.one * magnitude);
        }
    }
}
