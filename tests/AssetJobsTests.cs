/*
 * Each test resets the player loop, builds its objects by hand and advances simulated seconds with
 * PlayerLoop.RunSeconds. It then checks the particle system's emit flag, and which snapshot
 * loadPointer points at, on each side of the moment a switch is expected.
 */
using ParticlePlayground;
using UnityEngine;
using Xunit;

// Jobs of HandLure and ToggleEventHandler: switching Particle Playground emission, driven through frames.
public class AssetJobsTests
{
	/// <summary>
	/// Emission starts off so the first switch can be seen, and snapshots are added in the given
	/// order, so loadPointer 0 names the first one.
	/// </summary>
	static PlaygroundParticlesC MakeParticles(string name, params string[] snapshots)
	{
		var ppc = new GameObject(name).AddComponent<PlaygroundParticlesC>();
		ppc.emit = false;
		foreach (string s in snapshots) ppc.snapshots.Add(new PlaygroundSave { name = s });
		return ppc;
	}

	[Fact]
	public void HandLureDebugTestAlternatesEnterAndExitEveryFourSeconds()
	{
		PlayerLoop.Reset();
		var lure = MakeParticles("lure", "goldLoopNew", "greenPulseNew");
		var hand = new GameObject("hand").AddComponent<HandLure>();
		hand.lure = lure;
		hand.handEnter = new GameObject("enter").AddComponent<ParticleSystem>();
		hand.handExit = new GameObject("exit").AddComponent<ParticleSystem>();

		hand.PlayIdle();
		Assert.True(lure.emit);
		Assert.Equal("goldLoopNew", lure.snapshots[lure.loadPointer].name);

		// Clearing emit before each wait means the next true can only come from DebugTest
		// switching it on again, not from PlayIdle having left it on.
		lure.emit = false;
		hand.DebugTest();
		// Waiting 3.9 s and then 0.2 s brackets the four-second mark: there must be no switch by
		// 3.9 s and there must be one by 4.1 s.
		PlayerLoop.RunSeconds(3.9f);
		Assert.False(lure.emit);
		PlayerLoop.RunSeconds(0.2f);
		Assert.True(lure.emit);
		Assert.Equal("greenPulseNew", lure.snapshots[lure.loadPointer].name);
		Assert.True(hand.handEnter.isPlaying);
		Assert.False(hand.handExit.isPlaying);

		// Another four seconds later the hand goes back to the first snapshot and plays the exit
		// system.
		lure.emit = false;
		PlayerLoop.RunSeconds(4f);
		Assert.True(lure.emit);
		Assert.Equal("goldLoopNew", lure.snapshots[lure.loadPointer].name);
		Assert.True(hand.handExit.isPlaying);
	}

	[Fact]
	public void ToggleEventHandlerSwitchesEmissionFromCameraPathEvents()
	{
		PlayerLoop.Reset();
		var sparks = MakeParticles("sparks");
		sparks.gameObject.AddComponent<ToggleEventHandler>();
		// A handler on an object with no PlaygroundParticlesC, sent the same event as the sparks,
		// so that case runs alongside the one being checked.
		var bare = new GameObject("bare");
		bare.AddComponent<ToggleEventHandler>();

		var pathObj = new GameObject("path");
		var path = pathObj.AddComponent<CameraPath>();
		path.points = new[] { Vector3.zero, new Vector3(0, 0, 40) };
		path.eventList.points.Add(new CameraPathEvent { percent = 0.25f, target = sparks.gameObject, methodName = "EnableParticleEmit" });
		path.eventList.points.Add(new CameraPathEvent { percent = 0.25f, target = bare, methodName = "EnableParticleEmit" });
		path.eventList.points.Add(new CameraPathEvent { percent = 0.75f, target = sparks.gameObject, methodName = "DisableParticleEmit" });
		var anim = pathObj.AddComponent<CameraPathAnimator>();
		anim.useDuration = true;
		// On a straight 40-unit path run over 4 s, the 0.25 and 0.75 events should fall near 1 s
		// and 3 s, and the waits below check 0.9 s and 1.1 s, then 3.0 s and 3.2 s.
		anim.rawPathDuration = 4f;

		PlayerLoop.RunSeconds(0.9f);
		Assert.False(sparks.emit);
		PlayerLoop.RunSeconds(0.2f);
		Assert.True(sparks.emit);
		PlayerLoop.RunSeconds(1.9f);
		Assert.True(sparks.emit);
		PlayerLoop.RunSeconds(0.2f);
		Assert.False(sparks.emit);
	}
}
