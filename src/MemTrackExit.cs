/*
 * Hands an object driven by a camera-path animator over to an exit path. The coroutine takes a
 * speed from whichever animator currently drives the target, stops that animator, and glides the
 * target straight to the exit path's first point. It then plays the exit animator. available is
 * true while this object's path animator is inside the pathStart..pathEnd window and the exit is
 * idle; the selected gizmo draws that window in blue.
 */
using UnityEngine;
using System.Collections;
using System;

public class MemTrackExit :MonoBehaviour
{		
	[Range(0,1)]public float pathStart;
	[Range(0,1)]public float pathEnd = 1;
	[Range(0,200)]public int minScore;
	public CameraPath cameraExitPath;
	
	IEnumerator StartExitPath()
	{
		var exitAnim = cameraExitPath.gameObject.GetComponent<CameraPathAnimator>();
		var target = exitAnim.animationObject;
		float speed = 100;
		// Speed stays at 100 when no active animator drives the target, or when that animator has
		// neither a fixed duration nor speed points.
		var old = CameraPathAnimator.FindActiveAnimatorForObject(target);
		if (old)
		{
			var oldPath = old.gameObject.GetComponent<CameraPath>();
			if (old.useDuration && !oldPath.speedList.listEnabled)
				speed = oldPath.pathLength/old.fixedPathDuration;
			else if (oldPath.speedList.numberOfPoints > 0)
				speed = oldPath.GetPathSpeed(old.percentage);
			Debug.Log("stopping anim "+old.name+"; speed "+speed);
			old.Stop();
		}
		
		speed = Mathf.Max(5, speed);
		var firstPos = cameraExitPath.GetPathPosition(0);
		while(true)
		{
			var travel = Time.deltaTime*speed;
			var delta = firstPos - target.position;
			// The loop ends once the squared distance drops below this frame's travel; e.g. speed
			// 100 at 0.02 s gives travel 2, so it stops within about 1.41 units.
			if (delta.sqrMagnitude < travel)
				break;
			target.position += delta.normalized*travel;
			yield return null;
		}
		
		Debug.Log("starting exit anim");
		exitAnim.Play();
	}
	
	public bool available{
		get {
			var pathAnim = GetComponent<CameraPathAnimator>();
			
			var exitAnim = cameraExitPath.gameObject.GetComponent<CameraPathAnimator>();
			return pathAnim.isPlaying && pathAnim.percentage >= pathStart && pathAnim.percentage <= pathEnd && !exitAnim.isPlaying; 
		}
	}
	
	public bool canActivate{
		get {
			var phase = GameManager.Instance.phaseManager as CollectPhase;
			if (phase == null)
				return false;
			
			return false;
		}
	}
	
	void Start ()
	{
	
	}
		
	void OnDestroy ()
	{
	}
	
	void OnDrawGizmosSelected () {
		var cp = GetComponent<CameraPath>();
		Gizmos.color = Color.blue;
	
		var a = cp.GetPathPosition(pathStart);
		for (int i = 1; i <= 100; i++)
		{
			// Samples 101 points; e.g. a window from 0.2 to 0.6 advances 0.004 per segment.
			var p = pathStart + i*(pathEnd - pathStart)/100f;
			var b = cp.GetPathPosition(p);
			Gizmos.DrawLine(a, b);
			a = b;
		}
	}
}
