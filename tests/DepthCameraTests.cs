using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DepthCameraTests
{
	static RealSenseHost.Blob Blob(float centerX, float topX, float topY, float closestMM)
	{
		var blob = new RealSenseHost.Blob { pixelCount = 100 };
		blob.extremities[(int)PXCMBlobData.ExtremityType.EXTREMITY_CENTER] = new PXCMPoint3DF32(centerX, 2, closestMM);
		blob.extremities[(int)PXCMBlobData.ExtremityType.EXTREMITY_TOP_MOST] = new PXCMPoint3DF32(topX, topY, closestMM);
		blob.extremities[(int)PXCMBlobData.ExtremityType.EXTREMITY_CLOSEST] = new PXCMPoint3DF32(centerX, 2, closestMM);
		return blob;
	}

	[Fact]
	public void BlobTrackingTestLogsTheTopMostPointOfTheServedBlobsRightToLeft()
	{
		PlayerLoop.Reset();
		RealSenseHost.Connect(8, 6);
		var log = new List<string>();
		Application.LogCallback onLog = (message, trace, type) => log.Add(message);
		Application.logMessageReceived += onLog;
		try {
			BlobTrackingTest tracker = new GameObject("blobs").AddComponent<BlobTrackingTest>();
			PlayerLoop.Frame();
			Assert.Contains("Blob data initialized", log);

			// the script keeps blobs nearer than 550 mm: the one at 700 mm is not one
			RealSenseHost.ServeFrame(new ushort[48], null, new[] { Blob(2, 1, 3, 400), Blob(7, 6, 1, 500), Blob(4, 4, 0, 700) });
			log.Clear();
			PlayerLoop.Frame();
			Assert.Equal(new[] { "Hand 0: 6, 1", "Hand 1: 1, 3" }, log);

			// enabled again after OnDisable released the blob output: it reads nothing, and nothing throws
			tracker.enabled = false;
			tracker.enabled = true;
			log.Clear();
			PlayerLoop.Frame();
			Assert.Empty(log);
		} finally {
			Application.logMessageReceived -= onLog;
			RealSenseHost.Disconnect();
			PlayerLoop.Reset();
		}
	}

	// A hand across the middle of an 8x6 view, one frame at each x (image space) from from by step.
	static void Sweep(float from, float step, int frames)
	{
		for (int f = 0; f < frames; ++f) {
			RealSenseHost.ServeFrame(new ushort[48], new[] { new RealSenseHost.Hand { massCenter = new PXCMPointF32((from + f * step) * 8, 3) } });
			PlayerLoop.Frame();
		}
	}

	[Fact]
	public void HandsSweptAcrossTheViewSwipeAndALostHandStartsAFreshTrack()
	{
		PlayerLoop.Reset();
		Game.ControlMode mode = GameOptions.preferredControlMode;
		GameOptions.preferredControlMode = Game.ControlMode.Camera;
		RealSenseHost.Connect(8, 6);
		var swipes = new List<int>();
		System.Action<int> onSwipe = swipes.Add;
		GestureManager.OnSwipe += onSwipe;
		try {
			InputManager.CreateSingletonIfNecessary(new GameObject("input"));
			new GameObject("gestures").AddComponent<GestureManager>();
			// part of a sweep left, the hand lost, then a sweep right: the old track would end in a swipe left
			Sweep(0.9f, -0.05f, 6);
			RealSenseHost.ServeFrame(new ushort[48]);
			PlayerLoop.Frame();
			Sweep(0.1f, 0.05f, 11);
			Assert.Equal(new[] { 1 }, swipes);
		} finally {
			GestureManager.OnSwipe -= onSwipe;
			GameOptions.preferredControlMode = mode;
			RealSenseHost.Disconnect();
			PlayerLoop.Reset();
		}
	}
}
