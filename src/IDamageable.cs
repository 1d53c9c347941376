using UnityEngine;

/// <summary>
/// Anything the player's bullets can hurt; damageSource is the bullet, for knockback.
/// </summary>
public interface IDamageable
{
    void TakeDamage(int damage, Transform damageSource);
}
