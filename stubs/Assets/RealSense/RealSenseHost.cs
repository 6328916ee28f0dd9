// Stand-in for the Intel RealSense SDK (a depth camera): the host's side of the device. The host (the player or a
// test) plugs a camera in and serves it frames: a depth image, the hands and the blobs seen in it. The SDK classes
// (PXCM*) read only what was served here; with no camera connected they report that there is no device.
using System.Collections.Generic;

public static class RealSenseHost
{
	/// <summary>
	/// A tracked hand, in image coordinates (pixels, y down) and depth in mm (z).
	/// </summary>
	public class Hand
	{
		public int id;
		public PXCMPointF32 massCenter;
		public PXCMPoint3DF32 wrist;
		/// <summary>Thumb, index, middle, ring and pinky tips; null when the fingers are not seen.</summary>
		public PXCMPoint3DF32[] fingertips;
	}

	/// <summary>
	/// A blob (an object closer than the blob module's maximum distance), by its extremity points,
	/// indexed by PXCMBlobData.ExtremityType.
	/// </summary>
	public class Blob
	{
		public PXCMPoint3DF32[] extremities = new PXCMPoint3DF32[6];
		public int pixelCount;
	}

	internal class Frame
	{
		public int number;
		public int width, height;
		public ushort[] depth;
		public Hand[] hands;
		public Blob[] blobs;
	}

	static bool sConnected;
	static int sWidth, sHeight;
	static PXCMRangeF32 sRange;
	static Frame sLatest;
	static int sFrameCount;
	internal static List<PXCMSenseManager> streaming = new List<PXCMSenseManager>();

	public static bool connected { get { return sConnected; } }
	internal static int width { get { return sWidth; } }
	internal static int height { get { return sHeight; } }
	internal static PXCMRangeF32 range { get { return sRange; } }
	internal static Frame latest { get { return sLatest; } }

	/// <summary>
	/// Plugs in a camera whose depth stream is width x height, measuring from nearMM to farMM.
	/// </summary>
	public static void Connect(int width, int height, float nearMM = 200f, float farMM = 1200f)
	{
		sConnected = true;
		sWidth = width;
		sHeight = height;
		sRange = new PXCMRangeF32 { min = nearMM, max = farMM };
		sLatest = null;
	}

	/// <summary>
	/// Unplugs the camera: running sense managers lose the device, new ones find none.
	/// </summary>
	public static void Disconnect()
	{
		sConnected = false;
		sLatest = null;
		streaming.Clear();
	}

	/// <summary>
	/// Serves the next frame: depthMM holds width x height depths in mm, row by row from the top-left
	/// (0 = no reading). Managers that poll get it from their next AcquireFrame; managers that stream
	/// get their handler callbacks now, on the caller's thread.
	/// </summary>
	public static void ServeFrame(ushort[] depthMM, Hand[] hands = null, Blob[] blobs = null)
	{
		if (!sConnected) throw new System.InvalidOperationException("RealSenseHost: no camera connected");
		if (depthMM == null || depthMM.Length != sWidth * sHeight) throw new System.ArgumentException("RealSenseHost: depth frame must hold " + sWidth + "x" + sHeight + " values");
		sLatest = new Frame {
			number = ++sFrameCount,
			width = sWidth,
			height = sHeight,
			depth = (ushort[])depthMM.Clone(),
			hands = hands != null ? (Hand[])hands.Clone() : new Hand[0],
			blobs = blobs != null ? (Blob[])blobs.Clone() : new Blob[0],
		};
		foreach (PXCMSenseManager manager in streaming.ToArray()) {
			manager.Stream(sLatest);
		}
	}
}
