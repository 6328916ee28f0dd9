// Stand-in for the Intel RealSense SDK's C# API (PXCM*): the hand module. It serves the hands that RealSenseHost
// was given with each frame; joints (wrist, finger tips) only in full-hand tracking mode.
public class PXCMHandModule : PXCMBase
{
	public const int CUID = 0x4e44482d;

	internal bool paused;
	internal RealSenseHost.Frame processed;
	internal PXCMHandData.TrackingModeType trackingMode = PXCMHandData.TrackingModeType.TRACKING_MODE_FULL_HAND;

	public PXCMHandConfiguration CreateActiveConfiguration() { return new PXCMHandConfiguration(this); }
	public PXCMHandData CreateOutput() { return new PXCMHandData(this); }
}

/// <summary>
/// Settings are staged until ApplyChanges; Update reloads the module's current ones.
/// </summary>
public class PXCMHandConfiguration : PXCMBase
{
	PXCMHandModule mModule;
	PXCMHandData.TrackingModeType mTrackingMode;

	internal PXCMHandConfiguration(PXCMHandModule module) { mModule = module; mTrackingMode = module.trackingMode; }

	public pxcmStatus Update() { mTrackingMode = mModule.trackingMode; return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus ApplyChanges() { mModule.trackingMode = mTrackingMode; return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus SetTrackingMode(PXCMHandData.TrackingModeType mode) { mTrackingMode = mode; return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	/// <summary>
	/// Gestures, alerts and the segmentation image are accepted and ignored here, since nothing
	/// this stub serves depends on them; in the SDK these calls change what the module reports.
	/// </summary>
	public pxcmStatus DisableAllGestures() { return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus DisableAllAlerts() { return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus EnableSegmentationImage(bool enable) { return pxcmStatus.PXCM_STATUS_NO_ERROR; }
}

public class PXCMHandData : PXCMBase
{
	public enum AccessOrderType
	{
		ACCESS_ORDER_BY_ID = 0,
		ACCESS_ORDER_BY_TIME,
		ACCESS_ORDER_NEAR_TO_FAR,
		ACCESS_ORDER_LEFT_HANDS,
		ACCESS_ORDER_RIGHT_HANDS,
		ACCESS_ORDER_FIXED,
	}

	public enum TrackingModeType
	{
		TRACKING_MODE_FULL_HAND = 0,
		TRACKING_MODE_EXTREMITIES,
	}

	/// <summary>
	/// Only the wrist, center and fingertip joints are declared; the SDK's JointType has 22 joints,
	/// including the finger bases and middle joints.
	/// </summary>
	public enum JointType
	{
		JOINT_WRIST = 0,
		JOINT_CENTER = 1,
		JOINT_THUMB_TIP = 5,
		JOINT_INDEX_TIP = 9,
		JOINT_MIDDLE_TIP = 13,
		JOINT_RING_TIP = 17,
		JOINT_PINKY_TIP = 21,
	}

	public class JointData
	{
		public float confidence;
		public PXCMPoint3DF32 positionImage;
	}

	public class IHand
	{
		RealSenseHost.Hand mHand;
		bool mJoints;

		internal IHand(RealSenseHost.Hand hand, bool joints) { mHand = hand; mJoints = joints; }

		public int QueryUniqueId() { return mHand.id; }
		public PXCMPointF32 QueryMassCenterImage() { return mHand.massCenter; }

		public pxcmStatus QueryTrackedJoint(JointType joint, out JointData data)
		{
			data = null;
			if (!mJoints) return pxcmStatus.PXCM_STATUS_DATA_UNAVAILABLE;
			PXCMPoint3DF32 pos;
			if (joint == JointType.JOINT_WRIST) {
				pos = mHand.wrist;
			} else if (joint == JointType.JOINT_CENTER) {
				pos = new PXCMPoint3DF32(mHand.massCenter.x, mHand.massCenter.y, mHand.wrist.z);
			} else {
				int tip = ((int)joint - (int)JointType.JOINT_THUMB_TIP) / 4;
				if (mHand.fingertips == null || tip >= mHand.fingertips.Length) return pxcmStatus.PXCM_STATUS_DATA_UNAVAILABLE;
				pos = mHand.fingertips[tip];
			}
			// Confidence is always 100 in this stub, whereas the SDK reports the tracker's own
			// confidence for each joint.
			data = new JointData { confidence = 100f, positionImage = pos };
			return pxcmStatus.PXCM_STATUS_NO_ERROR;
		}
	}

	PXCMHandModule mModule;
	RealSenseHost.Frame mFrame;
	bool mJoints;

	internal PXCMHandData(PXCMHandModule module) { mModule = module; }

	/// <summary>Takes the hands of the frame the module processed last.</summary>
	public pxcmStatus Update()
	{
		mFrame = mModule.processed;
		mJoints = mModule.trackingMode == TrackingModeType.TRACKING_MODE_FULL_HAND;
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}

	public int QueryNumberOfHands() { return mFrame != null ? mFrame.hands.Length : 0; }

	/// <summary>Hands are served in the order they were given (by id).</summary>
	public pxcmStatus QueryHandData(AccessOrderType order, int index, out IHand hand)
	{
		hand = null;
		if (mFrame == null || index < 0 || index >= mFrame.hands.Length) return pxcmStatus.PXCM_STATUS_DATA_UNAVAILABLE;
		hand = new IHand(mFrame.hands[index], mJoints);
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}
}
