using UnityEngine;
using System;
using System.Collections.Generic;

public class GestureManager : MonoBehaviour
{
    public static Action<int> OnSwipe;
        
    /// <summary>
    /// Of these three public fields, only swipeThreshold is read in this file.
    /// </summary>
    public static float movementThreshold = .5e-3f; //sum of component deltas
    public static float similarityAngle = Mathf.PI/6; //angle from average direction
    public static float swipeThreshold = .3f; //length of accumulated movement in viewport space

    Tracker[] mHandTrackers;

    void Awake()
    {
        mHandTrackers = new Tracker[2];
        if (Debug.isDebugBuild) debugTrails = new List<DebugTrail>();
    }

    public void UpdateHands(InputManager.HandInfo[] hands)
    {
        for (int i = 0; i < hands.Length; i++)
        {
            if (hands[i] == null) continue;
            // Trackers are created lazily per hand slot; hands holds at most 2 entries, or this
            // index overflows. A null hand leaves its tracker and history untouched.
            if (mHandTrackers[i] == null) mHandTrackers[i] = new Tracker();
            mHandTrackers[i].Update(hands[i]);
        }
    }

    public void AbortHandAt(int index)
    {
        // Drops the hand's whole history; the next UpdateHands for that slot starts a fresh
        // tracker.
        mHandTrackers[index] = null;
    }

    void Update()
    {
        if (debugTrails == null) return;
        // i advances only when the trail survives, because RemoveAt shifts the next trail into
        // slot i.
        for (int i = 0; i < debugTrails.Count; )
        {
            if (debugTrails[i].Update()) i++;
            else debugTrails.RemoveAt(i);
        }
    }

    public class Tracker
    {
        int head;
        int count;

        Vector2[] list = new Vector2[20];
        float timer;

        int GetSwipeDirection(int start)
        { //accumulative component magnitudes may not be much better than checking
            //previous positions separated by a set number of times
            Vector2 sum = Vector2.zero;
            Vector2 first, prev, next;
            // start offsets from the oldest sample, so each call tests the window that begins
            // start samples later.
            first = prev = next = list[(head + start) % list.Length];

            for (int i = 1; i < count - start; i++)
            {
                next = list[(head + start + i) % list.Length];
                Vector2 diff = next - prev;

                sum += diff;
                prev = next; 

                //allow for flexibility at the beginning of the swipe
                if (i < 10) continue;

                //check for consistent direction
                Vector2 allDiff = next - first; //last minus starting
                //make sure it's all horizontal 
                if (Mathf.Abs(allDiff.x) < .8f*allDiff.magnitude
                    || allDiff.magnitude < swipeThreshold) continue;

                //check component direction agreement
                //sum normalized can't be zero, first check is guaranteed
                float agreement = Vector2.Dot(sum.normalized, allDiff.normalized);
                // The accumulated sum equals next minus first, so this agreement is always 1 here,
                // and the direction test comes down to the checks above.
                if (agreement > .8f)
                { //preserve for debugging by returning here
                    Debug.Log("PASS " + agreement + " st " + allDiff + " sum " + sum
                        + " " + start + " " + i + " " + count);
                    // Returns -1 or +1 from the sign of the horizontal movement.
                    return (int) Mathf.Sign(sum.x);
                }
            }

            return 0;
        }

        public void Update(InputManager.HandInfo hand)
        {
            timer = Mathf.Max(0, timer-Time.deltaTime);
            // During the 1 s debounce after a swipe, samples are dropped rather than stored.
            if (timer > 0) return;

            int index;
            if (count == list.Length)
            {
                index = head;
                // Once full, the oldest slot is overwritten and head moves on, so samples are read
                // in time order from head.
                head = (head+1) % count;
            }
            else
            {
                index = head+count;
                count++;
            }

            list[index] = hand.pos;

            // Tries up to 10 start offsets, each leaving at least 10 samples, so a swipe can begin
            // after some noise at the front of the buffer.
            for (int i = 0; i < 10 && count-i >= 10; i++)
            {
                int swipeDirection = GetSwipeDirection(i);
                if (swipeDirection != 0)
                {
                    if (OnSwipe != null) OnSwipe(swipeDirection);
                    
                    // Clearing the buffer stops one motion from firing twice once the debounce
                    // ends.
                    head = 0;
                    count = 0;
                    timer = 1f; //debounce
                    return;
                }
            }
        }
    }

    static List<DebugTrail> debugTrails;

    public class DebugTrail
    {
        public List<Vector2> points = new List<Vector2>();
        public bool successful;
        public string reason = string.Empty;
        float timer;

        //returns true if still alive
        public bool Update()
        {
            Camera cam = Camera.main;
            float nearClip = cam.nearClipPlane + .01f;
            Color color = successful ? Color.green : Color.red;
            for (int i = 1; i < points.Count; i++)
            {
                // Y is flipped because hand positions use a top-down viewport, while Unity
                // viewport Y points up.
                Vector3 p1 = cam.ViewportToWorldPoint(new Vector3(points[i-1].x, 1-points[i-1].y, nearClip));
                Vector3 p2 = cam.ViewportToWorldPoint(new Vector3(points[i].x, 1-points[i].y, nearClip));
                Debug.DrawLine(p1, p2, color, 0, false);
            }

            timer += Time.deltaTime;
            // Each trail is drawn for 2 seconds, then removed by the caller.
            return timer < 2f;
        }

        public void DrawText()
        {
            Vector2 p = points[points.Count-1];
            GUI.color = successful ? Color.green : Color.red;
            GUI.Label(new Rect(p.x*Screen.width, p.y*Screen.height, 100, 40), reason);
            GUI.color = Color.white;
        }
    }
}
