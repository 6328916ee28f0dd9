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
			new GameObject("blobs").AddComponent<BlobTrackingTest>();
			PlayerLoop.Frame();
			Assert.Contains("Blob data initialized", log);

			// the script keeps blobs nearer than 550 mm: the one at 700 mm is not one
			RealSenseHost.ServeFrame(new ushort[48], null, new[] { Blob(2, 1, 3, 400), Blob(7, 6, 1, 500), Blob(4, 4, 0, 700) });
			log.Clear();
			PlayerLoop.Frame();
			Assert.Equal(new[] { "Hand 0: 6, 1", "Hand 1: 1, 3" }, log);
		} finally {
			Application.logMessageReceived -= onLog;
			RealSenseHost.Disconnect();
			PlayerLoop.Reset();
		}
	}
}
