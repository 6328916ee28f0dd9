using UnityEngine;

// A wall is the phase 3 obstacle: a gate the laser has to fly around. A laser passing through its box is
// a hit, which the charge phase punishes; a wall passed untouched is missed.
public class Wall : Gate
{
    /// <summary>
    /// Works only when the cached collider is a BoxCollider, as for Barrier.
    /// </summary>
    public override bool HitTest(Vector3 worldCenter, float radius)
    {
        BoxCollider box = cachedCollider as BoxCollider;
        return BoxHitTest(box, worldCenter, radius);
    }

    public override bool Raycast(Vector3 lastPos, Vector3 curPos, float radius)
    {
        BoxCollider box = cachedCollider as BoxCollider;
        return BoxRaycast(box, lastPos, curPos, radius);
    }
}
