// Stand-in for the Intel RealSense SDK's C# API (PXCM*): the sense manager, capture, images and the base types.
// It is a device: it serves the frames that RealSenseHost was given and computes nothing else. With no camera
// connected, Init reports PXCM_STATUS_ITEM_UNAVAILABLE.
using System;

public enum pxcmStatus
{
	PXCM_STATUS_NO_ERROR = 0,
	PXCM_STATUS_PARAM_UNSUPPORTED = -2,
	PXCM_STATUS_ITEM_UNAVAILABLE = -3,
	PXCM_STATUS_DEVICE_LOST = -202,
	PXCM_STATUS_EXEC_TIMEOUT = -303,
	PXCM_STATUS_DATA_UNAVAILABLE = -501,
	PXCM_STATUS_DATA_NOT_INITIALIZED = -502,
}

public struct PXCMPointF32
{
	public float x, y;
	public PXCMPointF32(float x, float y) { this.x = x; this.y = y; }
}

public struct PXCMPoint3DF32
{
	public float x, y, z;
	public PXCMPoint3DF32(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
}

public struct PXCMRangeF32
{
	public float min, max;
}

public class PXCMBase : IDisposable
{
	public virtual void Dispose() { }
}

public class PXCMCapture : PXCMBase
{
	public enum StreamType
	{
		STREAM_TYPE_ANY = 0,
		STREAM_TYPE_COLOR = 0x0001,
		STREAM_TYPE_DEPTH = 0x0002,
	}

	public class Sample
	{
		public PXCMImage color;
		public PXCMImage depth;
	}

	public class Device : PXCMBase
	{
		public PXCMRangeF32 QueryDepthSensorRange() { return RealSenseHost.range; }
	}
}

public class PXCMCaptureManager : PXCMBase
{
	PXCMCapture.Device mDevice = new PXCMCapture.Device();

	/// <summary>Null when no camera is connected.</summary>
	public PXCMCapture.Device QueryDevice() { return RealSenseHost.connected ? mDevice : null; }
}

/// <summary>
/// A served image; only the depth format (16-bit mm) is served.
/// </summary>
public class PXCMImage : PXCMBase
{
	public enum Access { ACCESS_READ = 1, ACCESS_WRITE = 2, ACCESS_READ_WRITE = 3 }

	public enum PixelFormat { PIXEL_FORMAT_ANY = 0, PIXEL_FORMAT_DEPTH = 0x00020000 }

	public struct ImageInfo
	{
		public int width, height;
		public PixelFormat format;
	}

	public class ImageData
	{
		internal ushort[] pixels;
		public PixelFormat format;

		/// <summary>Copies plane index (0) into dest, made or grown when too small, and returns it.</summary>
		public ushort[] ToUShortArray(int index, ushort[] dest)
		{
			if (dest == null || dest.Length < pixels.Length) dest = new ushort[pixels.Length];
			Array.Copy(pixels, dest, pixels.Length);
			return dest;
		}
	}

	public ImageInfo info;
	ushort[] mPixels;

	internal PXCMImage(int width, int height, ushort[] depth)
	{
		info = new ImageInfo { width = width, height = height, format = PixelFormat.PIXEL_FORMAT_DEPTH };
		mPixels = depth;
	}

	public pxcmStatus AcquireAccess(Access access, PixelFormat format, out ImageData data)
	{
		data = null;
		if (access != Access.ACCESS_READ || (format != PixelFormat.PIXEL_FORMAT_DEPTH && format != PixelFormat.PIXEL_FORMAT_ANY))
			return pxcmStatus.PXCM_STATUS_PARAM_UNSUPPORTED;
		data = new ImageData { pixels = mPixels, format = PixelFormat.PIXEL_FORMAT_DEPTH };
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}

	public pxcmStatus ReleaseAccess(ImageData data) { return pxcmStatus.PXCM_STATUS_NO_ERROR; }
}

/// <summary>
/// Runs the depth stream and the hand and blob modules, either polled (AcquireFrame, QuerySample,
/// ReleaseFrame) or streamed (Init with a handler, then StreamFrames: the handler is called for each
/// frame RealSenseHost serves).
/// </summary>
public class PXCMSenseManager : PXCMBase
{
	public class Handler
	{
		public delegate pxcmStatus OnNewSampleDelegate(int mid, PXCMCapture.Sample sample);
		public delegate pxcmStatus OnModuleProcessedFrameDelegate(int mid, PXCMBase module, PXCMCapture.Sample sample);

		public OnNewSampleDelegate onNewSample;
		public OnModuleProcessedFrameDelegate onModuleProcessedFrame;
	}

	int mWidth, mHeight;
	bool mDepthEnabled, mInitialized, mDisposed;
	Handler mHandler;
	PXCMHandModule mHand;
	PXCMBlobModule mBlob;
	PXCMCaptureManager mCaptureManager = new PXCMCaptureManager();
	int mLastFrame;
	PXCMCapture.Sample mSample;

	PXCMSenseManager() { }

	public static PXCMSenseManager CreateInstance() { return new PXCMSenseManager(); }

	/// <summary>A width and height of 0 take the camera's own size.</summary>
	public pxcmStatus EnableStream(PXCMCapture.StreamType type, int width, int height, float fps)
	{
		if (type != PXCMCapture.StreamType.STREAM_TYPE_DEPTH) return pxcmStatus.PXCM_STATUS_PARAM_UNSUPPORTED;
		mDepthEnabled = true;
		mWidth = width;
		mHeight = height;
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}

	public pxcmStatus EnableHand() { if (mHand == null) mHand = new PXCMHandModule(); return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public pxcmStatus EnableBlob() { if (mBlob == null) mBlob = new PXCMBlobModule(); return pxcmStatus.PXCM_STATUS_NO_ERROR; }
	public PXCMHandModule QueryHand() { return mHand; }
	public PXCMBlobModule QueryBlob() { return mBlob; }
	public void PauseHand(bool pause) { if (mHand != null) mHand.paused = pause; }
	public void PauseBlob(bool pause) { if (mBlob != null) mBlob.paused = pause; }
	public PXCMCaptureManager QueryCaptureManager() { return mCaptureManager; }

	public pxcmStatus Init() { return Init(null); }

	public pxcmStatus Init(Handler handler)
	{
		if (!RealSenseHost.connected) return pxcmStatus.PXCM_STATUS_ITEM_UNAVAILABLE;
		if ((mWidth != 0 && mWidth != RealSenseHost.width) || (mHeight != 0 && mHeight != RealSenseHost.height))
			return pxcmStatus.PXCM_STATUS_PARAM_UNSUPPORTED;
		mHandler = handler;
		mInitialized = true;
		RealSenseHost.Frame latest = RealSenseHost.latest;
		mLastFrame = latest != null ? latest.number : 0;
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}

	/// <summary>Frames then stream to the handler as RealSenseHost serves them.</summary>
	public pxcmStatus StreamFrames(bool blocking)
	{
		if (!mInitialized || mDisposed) return pxcmStatus.PXCM_STATUS_DATA_NOT_INITIALIZED;
		if (!RealSenseHost.streaming.Contains(this)) RealSenseHost.streaming.Add(this);
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}

	/// <summary>
	/// Takes the newest served frame not yet acquired; with none waiting it returns
	/// PXCM_STATUS_EXEC_TIMEOUT at once (the stand-in never blocks).
	/// </summary>
	public pxcmStatus AcquireFrame(bool ifall = true, int timeout = -1)
	{
		if (!mInitialized || mDisposed) return pxcmStatus.PXCM_STATUS_DATA_NOT_INITIALIZED;
		if (!RealSenseHost.connected) return pxcmStatus.PXCM_STATUS_DEVICE_LOST;
		RealSenseHost.Frame frame = RealSenseHost.latest;
		if (frame == null || frame.number == mLastFrame) return pxcmStatus.PXCM_STATUS_EXEC_TIMEOUT;
		Process(frame);
		return pxcmStatus.PXCM_STATUS_NO_ERROR;
	}

	public PXCMCapture.Sample QuerySample() { return mSample; }

	public void ReleaseFrame() { }

	internal void Stream(RealSenseHost.Frame frame)
	{
		if (mDisposed) return;
		Process(frame);
		if (mHandler == null) return;
		if (mHandler.onNewSample != null) mHandler.onNewSample(0, mSample);
		if (mHandler.onModuleProcessedFrame != null) {
			if (mHand != null && !mHand.paused) mHandler.onModuleProcessedFrame(PXCMHandModule.CUID, mHand, mSample);
			if (mBlob != null && !mBlob.paused) mHandler.onModuleProcessedFrame(PXCMBlobModule.CUID, mBlob, mSample);
		}
	}

	void Process(RealSenseHost.Frame frame)
	{
		mLastFrame = frame.number;
		mSample = new PXCMCapture.Sample { depth = mDepthEnabled ? new PXCMImage(frame.width, frame.height, frame.depth) : null };
		if (mHand != null && !mHand.paused) mHand.processed = frame;
		if (mBlob != null && !mBlob.paused) mBlob.processed = frame;
	}

	public override void Dispose()
	{
		mDisposed = true;
		RealSenseHost.streaming.Remove(this);
	}
}
