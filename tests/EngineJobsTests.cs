/*
 * Runs each engine-side job through simulated frames of the PlayerLoop stub and checks its visible
 * effect. The jobs covered are the pausable simulation clock, texture scrolling and tile selection
 * on a renderer's own material, skybox blend factors, a delayed looping movie, a widget pool that
 * recycles at LateUpdate, and a save record that survives a BinaryFormatter round trip. Every test
 * starts with PlayerLoop.Reset so that time, frames and objects from an earlier test do not leak
 * in. SceneObject builds components whose inspector values must be in place before Awake, and
 * CaptureLog gives the tests that check warnings an emptied view of the log.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

// Jobs of the first files in the build: the simulation clock, UV animation, skybox blends, the movie, the widget
// pool and the save data, each driven through frames as a scene would run them.
public class EngineJobsTests
{
	// A scene object: its inspector fields are set before Awake, as Unity loads them.
	static T SceneObject<T>(string name, System.Action<T> inspector) where T : Component
	{
		var go = new GameObject(name);
		// Creating the object inactive holds back Awake on the added component until
		// SetActive(true). The inspector callback's values are therefore already set when Awake
		// reads them, which the pool prefill test depends on.
		go.SetActive(false);
		T c = go.AddComponent<T>();
		inspector(c);
		go.SetActive(true);
		return c;
	}

	static MeshRenderer Renderer(string name, Material shared)
	{
		var mr = new GameObject(name).AddComponent<MeshRenderer>();
		// Set as the shared material so that the scrolling test can show that offsets are written
		// to the renderer's own material copy, while this one stays at zero.
		mr.sharedMaterial = shared;
		return mr;
	}

	/// <summary>
	/// Static and filled by a single handler added in the static constructor, so the handler is
	/// registered once however many test instances xUnit creates. Only the message text is kept;
	/// the stack trace and log type are dropped.
	/// </summary>
	static readonly List<string> sLog = new List<string>();
	static EngineJobsTests() { Application.logMessageReceived += (c, s, t) => sLog.Add(c); }
	/// <summary>
	/// Empties the shared list before returning it, so a test sees only the messages logged after
	/// the call.
	/// </summary>
	static List<string> CaptureLog() { sLog.Clear(); return sLog; }

	[Fact]
	public void TimeManagerPauseStopsGameTimeAndUnpauseResumesIt()
	{
		PlayerLoop.Reset();
		var go = new GameObject("GameManager");
		TimeManager.CreateSingletonIfNecessary(go);
		// A second call with a different object leaves the first instance in place, which the next
		// assertion checks.
		TimeManager.CreateSingletonIfNecessary(new GameObject("other"));
		Assert.Same(go, TimeManager.Instance.gameObject);
		PlayerLoop.Frame();
		Assert.False(TimeManager.Instance.isSimulationPaused);

		TimeManager.Instance.PauseSimulation();
		Assert.True(TimeManager.Instance.isSimulationPaused);
		// While paused, a whole second of frames leaves Time.time unchanged.
		float paused = Time.time;
		PlayerLoop.RunSeconds(1f);
		Assert.Equal(paused, Time.time);

		TimeManager.Instance.UnpauseSimulation();
		Assert.False(TimeManager.Instance.isSimulationPaused);
		PlayerLoop.RunSeconds(1f);
		// After unpausing, one second of frames advances Time.time by one second, compared to
		// three decimal places.
		Assert.Equal(paused + 1f, Time.time, 3);
	}

	// In the editor a frame longer than 600 ticks is logged; the time spent paused is not counted as such a frame.
	[Fact]
	public void TimeManagerSkipsThePausedTimeWhenItResumes()
	{
		PlayerLoop.Reset();
		PlayerLoop.isEditor = true;
		TimeManager.CreateSingletonIfNecessary(new GameObject("GameManager"));
		PlayerLoop.Frame();
		// Captured after the first frame, so anything logged during startup is not counted.
		var log = CaptureLog();

		TimeManager.Instance.PauseSimulation();
		// A 20 s frame while paused stands in for a long gap; unpausing must not report it as a
		// discrepancy.
		PlayerLoop.deltaTime = 20f;
		PlayerLoop.Frame();
		TimeManager.Instance.UnpauseSimulation();
		PlayerLoop.deltaTime = 1f / 60f;
		PlayerLoop.Frames(2);
		Assert.DoesNotContain("TimeManager: large time discrepency", log);

		// Two 20 s frames with no pause do produce the message, which shows the check itself is
		// active.
		PlayerLoop.deltaTime = 20f;
		PlayerLoop.Frames(2);
		Assert.Contains("TimeManager: large time discrepency", log);
	}

	[Fact]
	public void UVScrollOffsetsFollowTimeOnItsOwnMaterial()
	{
		PlayerLoop.Reset();
		var shared = new Material(Shader.Find("Diffuse"));
		var mr = Renderer("water", shared);
		var scroll = mr.gameObject.AddComponent<UVScroll>();
		scroll.uSpeed = 0.5f; scroll.vSpeed = -0.25f;
		scroll.scrollNormalMap = true; scroll.normalUSpeed = 1f; scroll.normalVSpeed = 2f;

		PlayerLoop.Frames(121);   // the last Update runs at Time.time 2
		Vector2 main = mr.material.GetTextureOffset("_MainTex"), bump = mr.material.GetTextureOffset("_BumpMap");
		// The offsets are speed times Time.time. _MainTex gets 0.5 × 2 = 1 and −0.25 × 2 = −0.5;
		// _BumpMap gets 1 × 2 = 2 and 2 × 2 = 4.
		Assert.Equal(1f, main.x, 3); Assert.Equal(-0.5f, main.y, 3);
		Assert.Equal(2f, bump.x, 3); Assert.Equal(4f, bump.y, 3);
		// The shared material is untouched, so scrolling went to the per-renderer copy that
		// mr.material returns.
		Assert.Equal(Vector2.zero, shared.GetTextureOffset("_MainTex"));
	}

	[Fact]
	public void UVTextureSetShowsTheIndexedTileAndFollowsIndexChanges()
	{
		PlayerLoop.Reset();
		var mr = Renderer("panel", new Material(Shader.Find("Diffuse")));
		var set = mr.gameObject.AddComponent<UVTextureSet>();
		set.index = 5; set.SetDiffuse = true; set.SetEmissive = true;

		PlayerLoop.Frame();
		Material m = mr.material;
		// A 0.25 scale gives four tiles a row. The expected offsets fit columns taken as index mod
		// 4 and rows counted from the top: index 5 is column 1 and row 1, giving (0.25, 1 − 2 ×
		// 0.25) = (0.25, 0.5).
		Assert.Equal(new Vector2(0.25f, 0.25f), m.GetTextureScale("_MainTex"));
		Assert.Equal(new Vector2(0.25f, 0.5f), m.GetTextureOffset("_MainTex"));
		Assert.Equal(new Vector2(0.25f, 0.5f), m.GetTextureOffset("_Illum"));
		// The normal map is not selected, so its offset stays at zero.
		Assert.Equal(Vector2.zero, m.GetTextureOffset("_BumpMap"));

		// SetIndex(10) followed by IncrementIndex gives index 11. After a frame, this is column 3
		// and row 2, giving (0.75, 0.25).
		set.SetIndex(10);
		set.IncrementIndex();
		PlayerLoop.Frame();
		Assert.Equal(new Vector2(0.75f, 0.25f), m.GetTextureOffset("_MainTex"));
		Assert.Equal(new Vector2(0.75f, 0.25f), m.GetTextureOffset("_Illum"));
	}

	[Fact]
	public void SkyboxBlendPushesItsFactorEveryFrame()
	{
		PlayerLoop.Reset();
		var sky = new GameObject("camera").AddComponent<Skybox>();
		sky.material = new Material(Shader.Find("Skybox/Blended"));
		var blend = sky.gameObject.AddComponent<SkyboxBlend>();
		blend.blendFactor = 0.3f;
		PlayerLoop.Frame();
		Assert.Equal(0.3f, sky.material.GetFloat("_Blend"));
		// Only the field changes here, with no method call; the next frame still pushes the new
		// value into _Blend.
		blend.blendFactor = 0.8f;
		PlayerLoop.Frame();
		Assert.Equal(0.8f, sky.material.GetFloat("_Blend"));
	}

	[Fact]
	public void EnvironmentBlendPicksTheSkyboxByIndexAndBlendsTheFraction()
	{
		PlayerLoop.Reset();
		var mats = new[] { new Material(Shader.Find("Skybox/Blended")), new Material(Shader.Find("Skybox/Blended")), new Material(Shader.Find("Skybox/Blended")) };
		var sky = new GameObject("camera").AddComponent<Skybox>();
		var env = sky.gameObject.AddComponent<EnvironmentBlend>();
		env.skyboxMaterials = mats; env.useFogColor = true; env.fogColor = Color.red;
		// The integer part chooses the skybox and the fraction becomes its _Blend, so 1.25 gives
		// material 1 at 0.25.
		env.blendFactor = 1.25f;
		PlayerLoop.Frame();
		Assert.Same(mats[1], sky.material);
		Assert.Equal(0.25f, mats[1].GetFloat("_Blend"));
		// With useFogColor set, the component also copies its fog colour into RenderSettings.
		Assert.Equal(Color.red, RenderSettings.fogColor);

		env.blendFactor = 2.5f;   // past the last skybox: stays on it
		PlayerLoop.Frame();
		Assert.Same(mats[2], sky.material);
		Assert.Equal(0.5f, mats[2].GetFloat("_Blend"));
	}

	[Fact]
	public void VideoControllerPlaysAfterItsDelayAndPausesWithTheGame()
	{
		PlayerLoop.Reset();
		var movie = new MovieTexture();
		var shared = new Material(Shader.Find("Unlit/Texture"));
		shared.mainTexture = movie;
		// Built through SceneObject so that the renderer and its delay exist before Awake. The
		// movie is taken from the shared material's main texture, as the identity check below
		// confirms.
		var video = SceneObject<VideoController>("screen", v => { v.gameObject.AddComponent<MeshRenderer>().sharedMaterial = shared; v.delayInSeconds = 0.55f; v.loop = true; });

		PlayerLoop.RunSeconds(0.5f);
		Assert.Same(movie, video.movie);
		Assert.True(movie.loop);
		// At 0.5 s the 0.55 s delay has not run out; another 0.1 s starts playback.
		Assert.False(movie.isPlaying);
		PlayerLoop.RunSeconds(0.1f);
		Assert.True(movie.isPlaying);

		// The pause and unpause messages act at once, with no frame in between.
		video.gameObject.BroadcastMessage("OnPause", SendMessageOptions.DontRequireReceiver);
		Assert.False(movie.isPlaying);
		video.gameObject.BroadcastMessage("OnUnpause", SendMessageOptions.DontRequireReceiver);
		Assert.True(movie.isPlaying);
	}

	[Fact]
	public void PoolManagerReusesARecycledWidget()
	{
		PlayerLoop.Reset();
		var template = new GameObject("Nucleus Score");
		GameObject first = PoolManager.Instance.Create(template, new Vector3(1, 2, 3), Quaternion.identity);
		Assert.NotSame(template, first);
		Assert.Equal(new Vector3(1, 2, 3), first.transform.position);
		// Instance builds its own manager on demand, named "Pool Manager", when no scene object
		// exists.
		Assert.Equal("Pool Manager", PoolManager.Instance.name);

		PoolManager.Instance.Recycle(first);
		Assert.True(first.activeSelf);   // recycled in LateUpdate
		PlayerLoop.Frame();
		Assert.False(first.activeSelf);
		// The recycled object is parked, inactive, under a holder named after the template plus "
		// Pool".
		Assert.Equal("Nucleus Score Pool", first.transform.parent.name);

		// Create takes the pooled object back: it is reactivated, unparented and moved to the new
		// position.
		GameObject again = PoolManager.Instance.Create(template, new Vector3(4, 5, 6), Quaternion.identity);
		Assert.Same(first, again);
		Assert.True(again.activeSelf);
		Assert.Null(again.transform.parent);
		Assert.Equal(new Vector3(4, 5, 6), again.transform.position);
		// The pool is empty again, so this Create makes a new copy.
		Assert.NotSame(first, PoolManager.Instance.Create(template));
	}

	/// <summary>
	/// Counts Awake calls, so the tests can tell new copies from reused ones.
	/// </summary>
	class Widget : MonoBehaviour { public static int made; void Awake() { made++; } }

	// Inspector pools are filled on Awake; a repeated Recycle in one frame pools the widget once; a widget the
	// pool did not make is destroyed with a warning.
	[Fact]
	public void PoolManagerPrefillsRecyclesOnceAndDestroysStrangers()
	{
		PlayerLoop.Reset();
		var template = new GameObject("Label", typeof(Widget));
		Widget.made = 0;
		// initialPoolSize 2 makes two copies during Awake. The two Creates that follow use those
		// copies, and only the third makes another.
		var pm = SceneObject<PoolManager>("Pools", p => p.initialPools.Add(new InitialPools { prefab = template, initialPoolSize = 2 }));
		Assert.Same(pm, PoolManager.Instance);
		Assert.Equal(2, Widget.made);
		GameObject a = pm.Create(template);
		pm.Create(template);
		Assert.Equal(2, Widget.made);
		pm.Create(template);   // pool empty: a new one
		Assert.Equal(3, Widget.made);

		var log = CaptureLog();
		var stranger = new GameObject("stranger");
		// The widget is recycled twice in one frame, and an object the pool never made is recycled
		// once.
		pm.Recycle(a); pm.Recycle(a); pm.Recycle(stranger);
		PlayerLoop.Frame();
		Assert.True(a != null);
		// Unity's overloaded == reports the destroyed stranger as null.
		Assert.True(stranger == null);
		// Exactly one warning is logged, and it names the stranger in quotes, not the doubly
		// recycled widget.
		Assert.Single(log, l => l.StartsWith("Pool Manager: Attempted to recycle"));
		Assert.Contains("'stranger'", log[0]);
		// a was pooled once, so the first Create returns it and the second has to make the fourth
		// copy.
		Assert.Same(a, pm.Create(template));
		pm.Create(template);
		Assert.Equal(4, Widget.made);
	}

	[Fact]
	public void GameSaveDataRoundTripsThroughBinaryFormatter()
	{
		PlayerLoop.Reset();
		var save = new GameSaveData();
		MemorySaveData mem = save.levels[1].memories[2];
		mem.completed = true; mem.perfectPhase1 = true; mem.maxScore = 123456789012UL; mem.maxPercent = 0.857f;
		mem.maxGatesHit = 7; mem.maxChain = 42; mem.numAttempts = 3; mem.maxMoleculesCollected = 88;
		save.levels[2].memories[0].perfected = true;
		// Setting fields on a nested memory record marks the whole save dirty.
		Assert.True(save.dirty);

		var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
		var formatter = new BinaryFormatter();
		formatter.Serialize(stream, save);
		// Serializing clears the dirty flag.
		Assert.False(save.dirty);
		stream.Position = 0;
		var loaded = (GameSaveData)formatter.Deserialize(stream);
#pragma warning restore SYSLIB0011

		Assert.Equal(3, loaded.levels.Length);
		Assert.False(loaded.dirty);
		// numMemoriesCompleted counts only the completed flags, so the memory that is only
		// perfected does not add to it.
		Assert.Equal(1, loaded.numMemoriesCompleted);
		Assert.True(loaded.anyMemoriesCompleted);
		Assert.False(loaded.allMemoriesCompleted);
		MemorySaveData m = loaded.levels[1].memories[2];
		// perfectPhase1 being set does not imply perfected.
		Assert.True(m.completed); Assert.True(m.perfectPhase1); Assert.False(m.perfected);
		Assert.Equal(123456789012UL, m.maxScore); Assert.Equal(0.857f, m.maxPercent);
		Assert.Equal(7, m.maxGatesHit); Assert.Equal(42, m.maxChain); Assert.Equal(3, m.numAttempts); Assert.Equal(88, m.maxMoleculesCollected);
		Assert.True(loaded.levels[2].memories[0].perfected);
		// Changing a nested record of the loaded copy marks its root dirty, so the link from
		// record to root survives deserialization.
		m.numAttempts = 4;
		Assert.True(loaded.dirty);
	}
}
