/*
 * Draws a horizontal timeline of the player laser's path position during the collect, assembly and
 * charge phases. It shows a marker for the current frame, grid icons every 16 frames, and icons
 * for the beats that the phase manager reports. Each Update maps a window running from
 * lookBehindFrames before the current frame to lookAheadFrames after it onto t in [0, 1], then
 * lerps across the widget bounds measured once in Awake. Icons behind the current frame fade from
 * alpha 0 at the window start to 1 at the current frame, and spare icons are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BeatMap : MonoBehaviour
{
    const float kNumFramesPerBeat = 16;

    public UISprite nowMarker;
    public List<UISprite> lineIcons = new List<UISprite>();
    public List<UISprite> beatIcons = new List<UISprite>();

    public int lookBehindFrames = 8;
    public int lookAheadFrames = 24;

    PlayerLaser mLaser;
    Bounds mBounds;

    bool wantBeatMap
    {
        get
        {
            PhaseManager manager = GameManager.Instance.phaseManager;
            return (manager is CollectPhase || manager is AssemblyPhase || manager is ChargePhase);
        }
    }

    void Awake()
    {
        // Deactivating here when no laser is found means Update never runs against a null mLaser.
        mLaser = PlayerLaser.FindLaser();
        if (!mLaser)
        {
            gameObject.SetActive( false );
            return;
        }

        UIWidget widget = GetComponent<UIWidget>();
        // The bounds are measured once, so later changes to the widget's size don't move the
        // icons.
        mBounds = widget.CalculateBounds();

        Debug.Log( "bounds " + mBounds );
    }

    // t in [0, 1]
    Vector3 GetLinePosition( float t )
    {
        Vector3 p;

        p.x = Mathf.Lerp( mBounds.min.x, mBounds.max.x, t );
        p.y = mBounds.center.y;
        p.z = mBounds.center.z;

        return p;
    }

    // t in [0, 1]
    Vector3 GetBeatPosition( Beat beat, float t )
    {
        Vector3 p;

        p.x = Mathf.Lerp( mBounds.min.x, mBounds.max.x, t );
        p.y = Mathf.Lerp( mBounds.min.y, mBounds.max.y, 0.5f );
        p.z = mBounds.center.z;

        return p;
    }

    void Update()
    {
        // Outside these phases the object switches itself off, which stops further Updates until
        // something reactivates it.
        if (!wantBeatMap) {
            gameObject.SetActive( false );
            return;
        }

        float curFrame = mLaser.GetPathCurrentFrame();
        float minFrame = curFrame - lookBehindFrames;
        float maxFrame = curFrame + lookAheadFrames;

        // With the defaults of 8 and 24 the window is 32 frames wide and t = 8/32 = 0.25, so the
        // now marker stays a quarter of the way across whatever curFrame is.
        float t = (curFrame - minFrame) / (maxFrame - minFrame);

        nowMarker.cachedTransform.localPosition = GetLinePosition( t );

        for (int i = 0; i < lineIcons.Count; ++i)
        {
            // Grid frames start at the first multiple of 16 at or after minFrame; for curFrame
            // 100, minFrame is 92, ceil(92/16) = 6, so icons go to 96 and 112, and 128 exceeds
            // maxFrame 124 and is hidden.
            float frame = (Mathf.Ceil( minFrame / kNumFramesPerBeat ) + i) * kNumFramesPerBeat;

            if (frame > maxFrame)
            {
                lineIcons[i].cachedGameObject.SetActive( false );
                continue;
            }

            t = (frame - minFrame) / (maxFrame - minFrame);

            lineIcons[i].cachedTransform.localPosition = GetLinePosition( t );
            // Past icons fade linearly; frame 96 with minFrame 92 and curFrame 100 gets alpha 4/8
            // = 0.5.
            lineIcons[i].alpha = frame < curFrame ? (frame - minFrame) / (curFrame - minFrame) : 1;
            lineIcons[i].cachedGameObject.SetActive( true );
        }

        Beat[] beats = GameManager.Instance.phaseManager.GetBeatsBetweenFrames( (int)minFrame, (int)maxFrame );

        // Only as many beats as there are icons are drawn; extra beats are dropped and leftover
        // icons are hidden by the loop below.
        int numBeats = Mathf.Min( beats.Length, beatIcons.Count );
        for (int i = 0; i < numBeats; ++i)
        {
            Beat beat = beats[i];
            t = (beat.frame - minFrame) / (maxFrame - minFrame);
            beatIcons[i].cachedTransform.localPosition = GetBeatPosition( beat, t );
            beatIcons[i].alpha = beat.frame < curFrame ? (beat.frame - minFrame) / (curFrame - minFrame) : 1;
            beatIcons[i].cachedGameObject.SetActive( true );
        }
        for (int j = numBeats; j < beatIcons.Count; ++j)
        {
            beatIcons[j].cachedGameObject.SetActive( false );
        }
    }
}
