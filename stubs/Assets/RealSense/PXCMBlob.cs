// Stand-in for the Intel RealSense SDK's C# API (PXCM*): the blob module. It serves the blobs that RealSenseHost
// was given with each frame, those within the configured maximum distance, up to the configured count, in the
// requested order.
using System.Collections.Generic;

public class PXCMBlobModule : PXCMBase
{
	public const int CUID = 0x424c4f42;

	internal bool paused;
	internal RealSenseHost.Frame processed;
	internal int maxBlobs = 4;
	internal float maxDistance = float.MaxValue;

	public PXCMBlobConfiguration CreateActiveConfiguration() { return new PXCMBlobConfiguration(this); }
	public PXCMBlobData CreateOutput() { return new PXCMBlobData(this); }
}

/// <summary>
/// Settings are staged until ApplyChanges; Update reloads the module's current ones. Stabilizer,
/// segmentation and contour settings are accepted and change nothing served.
/// </summary>
public class PXCMBlobConfiguration : PXCMBase
{
	PXCMBlobModule mModule;
	int mMaxBlobs;
	float mMaxDistance;

	internal PXCMBlobConfiguration(PXCMBlobModule module) { mModule = module; Update(); }

	public pxcmStatus Update() { mMaxBlobs = mModule.maxBlobs; mMaxDistance = mModule.maxDistance; return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus ApplyChanges() { mModule.maxBlobs = mMaxBlobs; mModule.maxDistance = mMaxDistance; return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus SetMaxBlobs(int maxBlobs) { mMaxBlobs = maxBlobs; return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus SetMaxDistance(float maxDistanceMM) { mMaxDistance = maxDistanceMM; return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus EnableStabilizer(bool enable) { return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus EnableSegmentationImage(bool enable) { return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus EnableContourExtraction(bool enable) { return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus SetSegmentationSmoothing(float smoothing) { return pxcmStatus.PXCM_STATUS_NO_ERROR; }
}

public class PXCMBlobData : PXCMBase
{
	public enum AccessOrderType
	{
		ACCESS_ORDER_NEAR_TO_FAR = 0,
		ACCESS_ORDER_LARGE_TO_SMALL,
		ACCESS_ORDER_RIGHT_TO_LEFT,
		ACCESS_ORDER_LEFT_TO_RIGHT,
	}

	public enum ExtremityType
	{
		EXTREMITY_CLOSEST = 0,
		EXTREMITY_LEFT_MOST,
		EXTREMITY_RIGHT_MOST,
		EXTREMITY_TOP_MOST,
		EXTREMITY_BOTTOM_MOST,
		EXTREMITY_CENTER,
	}

	public class IBlob
	{
		RealSenseHost.Blob mBlob;

		internal IBlob(RealSenseHost.Blob blob) { mBlob = blob; }

		public PXCMPoint3DF32 QueryExtremityPoint(ExtremityType type) { return mBlob.extremities[(int)type]; }
		public int QueryPixelCount() { return mBlob.pixelCount; }
	}

	PXCMBlobModule mModule;
	List<RealSenseHost.Blob> mBlobs = new List<RealSenseHost.Blob>();

	internal PXCMBlobData(PXCMBlobModule module) { mModule = module; }

	/// <summary>Takes the blobs of the frame the module processed last.</summary>
	public pxcmStatus Update()
	{
		mBlobs.Clear();
		if (mModule.processed == null) return pxcmStatus.PXCM_STATUS_NO_ERROR;
		foreach (RealSenseHost.Blob blob in mModule.processed.blobs) {
			if (mBlobs.Count < mModule.maxBlobs && blob.extremities[(int)ExtremityType.EXTREMITY_CLOSEST].z <= mModule.maxDistance)
				mBlobs.Add(blob);
		}
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}

	public int QueryNumberOfBlobs() { return mBlobs.Count; }

	public pxcmStatus QueryBlobByAccessOrder(int index, AccessOrderType order, out IBlob blob)
	{
		blob = null;
		if (index < 0 || index >= mBlobs.Count) return pxcmStatus.PXCM_STATUS_DATA_UNAVAILABLE;
		List<RealSenseHost.Blob> sorted = new List<RealSenseHost.Blob>(mBlobs);
		sorted.Sort((a, b) => Compare(order, a, b));
		blob = new IBlob(sorted[index]);
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}

	static int Compare(AccessOrderType order, RealSenseHost.Blob a, RealSenseHost.Blob b)
	{
		int center = (int)ExtremityType.EXTREMITY_CENTER, closest = (int)ExtremityType.EXTREMITY_CLOSEST;
		switch (order) {
		case AccessOrderType.ACCESS_ORDER_LARGE_TO_SMALL: return b.pixelCount.CompareTo(a.pixelCount);
		case AccessOrderType.ACCESS_ORDER_RIGHT_TO_LEFT: return b.extremities[center].x.CompareTo(a.extremities[center].x);
		case AccessOrderType.ACCESS_ORDER_LEFT_TO_RIGHT: return a.extremities[center].x.CompareTo(b.extremities[center].x);
		default: return a.extremities[closest].z.CompareTo(b.extremities[closest].z);
		}
	}
}
