using UnityEngine;

public static class EnemyVision
{
    /// <summary>
    /// Checks if there is a clear line of sight between two points.
    /// </summary>
    /// <param name="source">The transform of the enemy.</param>
    /// <param name="target">The transform of the player.</param>
    /// <param name="obstacleLayer">The layer mask for objects that block vision (e.g., "Terrain").</param>
    /// <returns>True if the path is clear, otherwise false.</returns>
    public static bool HasLineOfSight(Transform source, Transform target, LayerMask obstacleLayer)
    {
        // A missing endpoint counts as no line of sight.
        if (source == null || target == null) return false;

        Vector2 directionToTarget = (target.position - source.position).normalized;
        float distanceToTarget = Vector2.Distance(source.position, target.position);

        // Perform a raycast from the enemy towards the target
        RaycastHit2D hit = Physics2D.Raycast(source.position, directionToTarget, distanceToTarget, obstacleLayer);

        // If the raycast hits nothing on the obstacle layer, the path is clear
        return hit.collider == null;
    }
}
