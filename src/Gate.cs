/*
 * Base for beats that the laser must pass through. Each gate moves from Idle to Hit or Missed,
 * reports the result to whichever phase manager is active, and sends matching events to the fsm.
 * Subclasses supply HitTest and Raycast, and can use the box helpers, which grow a BoxCollider by
 * a radius and test in the gate's local space. Hit and Missed are each allowed once per gate until
 * Reset returns it to Idle.
 */
using UnityEngine;

using atrophy;

public abstract class Gate : Beat
{
    enum State
    {
        Idle,
        Hit,
        Missed
    }

    State state = State.Idle;

    public bool idle
    {
        get
        {
            return state == State.Idle;
        }
    }

    public bool hit
    {
        get
        {
            return state == State.Hit;
        }
    }

    public bool missed
    {
        get
        {
            return state == State.Missed;
        }
    }

    bool _targeted = false;
    public bool targeted
    {
        get
        {
            return _targeted;
        }
        set
        {
            // An event is sent only on an actual change, so repeatedly setting the same value
            // sends nothing.
            if (value != _targeted)
            {
                if (fsm)
                    fsm.SendEvent(value ? "Barrier.OnTarget" : "Barrier.OffTarget");
            }

            _targeted = value;
        }
    }

    Collider mCollider;
    public Collider cachedCollider
    {
        get
        {
            // Fetched lazily and fetched again if the cached reference has become null or
            // destroyed.
            if (!mCollider)
                mCollider = GetComponent<Collider>();

            return mCollider;
        }
    }

    public abstract bool HitTest(Vector3 worldCenter, float radius);

    public abstract bool Raycast( Vector3 lastPos, Vector3 curPos, float radius );

    protected new void Awake()
    {
        base.Awake();
    }

    public void Hit(Transform attractor)
    {
        // A second Hit or Missed without a Reset in between throws.
        if (state != State.Idle)
            throw new UnityException("Hit gate more than once");

        
        state = State.Hit;
        cachedCollider.enabled = false; //disable collisions so gate doesn't block the leftover laser

        AssemblyPhase ap = GameManager.Instance.phaseManager as AssemblyPhase;
        ChargePhase cp = GameManager.Instance.phaseManager as ChargePhase;

        // AssemblyPhase is checked first; under ChargePhase the gate is passed with an as-cast to
        // Wall, which is null if the gate is not a Wall.
        if (ap)
            ap.OnHitGate(this);
        else if (cp)
            cp.OnHitWall(this as Wall);

        Color attractorColor = new Color(1, 0.5f, 1, 1);
        SpawnParticles(hitParticlePrefab, attractor, attractorColor);

        if (fsm)
            fsm.SendEvent("Barrier.OnHit");
    }

    public void Missed()
    {
        if (state != State.Idle)
            throw new UnityException("Missed gate more than once");
        
        state = State.Missed;
        cachedCollider.enabled = false; //disable collisions so gate doesn't block the leftover laser

        AssemblyPhase ap = GameManager.Instance.phaseManager as AssemblyPhase;
        ChargePhase cp = GameManager.Instance.phaseManager as ChargePhase;

        if (ap)
            ap.OnMissGate(this);
        else if (cp)
            cp.OnMissWall(this as Wall);

        if (fsm)
            fsm.SendEvent("Barrier.OnMiss");
    }

    protected bool BoxHitTest(BoxCollider box, Vector3 worldCenter, float radius)
    {
        // Each half extent grows by radius, so the sphere is tested as an enlarged box; for
        // example, size (2,2,2) with radius 0.5 gives half size 1.5 on each axis.
        Vector3 halfSize = 0.5f * box.size + new Vector3(radius, radius, radius);
        atrophy.Box relativeBox = new atrophy.Box(box.center - halfSize, box.center + halfSize);
        Vector3 pos = cachedTransform.InverseTransformPoint(worldCenter);
            
        return relativeBox.Contains(pos);
    }

    protected bool BoxRaycast(BoxCollider box, Vector3 lastPos, Vector3 curPos, float radius)
    {
        bool hit = false;

        // A missing or disabled box counts as no hit.
        if (box && box.enabled)
        {
            Vector3 halfSize = 0.5f * box.size + new Vector3(radius, radius, radius);
            atrophy.Box relativeBox = new atrophy.Box(box.center - halfSize, box.center + halfSize);
            Vector3 localStart = cachedTransform.InverseTransformPoint(lastPos);
            // The movement is converted as a vector, not a point, so the ray runs from the local
            // start along the local displacement.
            Vector3 localVector = cachedTransform.InverseTransformVector(curPos - lastPos);
            float t;
            
            // Debug perfect mode reports a hit for any enabled box, whatever the geometry.
            hit = relativeBox.IntersectWithRay(out t, localStart, localVector) || GameOptions.debugPerfectMode;
        }

        return hit;
    }

    public override void Reset()
    {
        base.Reset();

        // This clears the flag directly, so no OffTarget event is sent on reset.
        this.state = State.Idle;
        this._targeted = false;
    }
}
