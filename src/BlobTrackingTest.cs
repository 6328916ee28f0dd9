/*
 * Tracks hands with a depth camera's hand and blob modules and logs the top-most point of each
 * tracked blob every Unity frame. Start enables a 60 fps depth stream and both modules, registers
 * the two callbacks and configures each module that is present before creating its output object.
 * The streaming thread then refreshes those outputs in OnNewFrame, while Update reads them on the
 * main thread, both under mLock. OnDisable pauses and releases the outputs under the same lock
 * before disposing the sense manager.
 */
using UnityEngine;

public class BlobTrackingTest : MonoBehaviour
{
    private PXCMSenseManager mSenseManager;
    private PXCMBlobData mBlobData;
    private PXCMHandData mHandData;
    private PXCMImage mLatestDepthImage;
    // The frame callbacks run on the streaming thread; the outputs are updated, read and released under this lock.
    private readonly object mLock = new object();

    void Start()
    {
        mSenseManager = PXCMSenseManager.CreateInstance();
        mSenseManager.EnableStream(
            PXCMCapture.StreamType.STREAM_TYPE_DEPTH,
            0, 0, 60);
        mSenseManager.EnableHand();
        mSenseManager.EnableBlob();

        // The callbacks must be attached before Init, since Init takes the handler; streaming then
        // calls them with each new sample and each frame a module has processed.
        var handler = new PXCMSenseManager.Handler();
        handler.onNewSample = OnNewSample;
        handler.onModuleProcessedFrame = OnNewFrame;
        mSenseManager.Init(handler);
        mSenseManager.StreamFrames(false);

        // Modules are queried after Init; a module that was not available yields null, and its
        // output field then stays null, so the callbacks and Update skip it.
        var handModule = mSenseManager.QueryHand();
        if (handModule != null)
        {
            var handConfiguration = handModule.CreateActiveConfiguration();
            if (handConfiguration == null)
            {
                throw new UnityException("CreateActiveConfiguration returned null");
            }
            // Update loads the module's current settings so that the changes below are made on top
            // of them; ApplyChanges then commits them.
            handConfiguration.Update();
            handConfiguration.DisableAllGestures();
            handConfiguration.DisableAllAlerts();
            handConfiguration.EnableSegmentationImage(false);
            handConfiguration.ApplyChanges();
            handConfiguration.Dispose();
            mHandData = handModule.CreateOutput();
        }

        var blobModule = mSenseManager.QueryBlob();
        if (blobModule != null)
        {
            var blobConfiguration = blobModule.CreateActiveConfiguration();
            blobConfiguration.Update();
            // Two blobs are kept, which matches the two-slot array filled in Update.
            blobConfiguration.SetMaxBlobs(2);
            blobConfiguration.EnableStabilizer(true);
            blobConfiguration.EnableSegmentationImage(true);
            blobConfiguration.EnableContourExtraction(true);
            blobConfiguration.SetSegmentationSmoothing(1.0f);
            blobConfiguration.SetMaxDistance(550);
            blobConfiguration.ApplyChanges();
            blobConfiguration.Dispose();
            mBlobData = blobModule.CreateOutput();
            Debug.Log("Blob data initialized");
        }
    }

    void OnDisable()
    {
        lock (mLock)
        {
            // Pausing the module first stops further processing for it, and disposing inside the
            // lock means OnNewFrame cannot be part-way through Update on this output. Setting the
            // field to null makes later callbacks and Update skip it.
            if (mHandData != null)
            {
                mSenseManager.PauseHand(true);
                mHandData.Dispose();
                mHandData = null;
            }
            if (mBlobData != null)
            {
                mSenseManager.PauseBlob(true);
                mBlobData.Dispose();
                mBlobData = null;
            }
        }
        if (mSenseManager != null)
        {
            mSenseManager.Dispose();
            mSenseManager = null;
        }
    }

    private pxcmStatus OnNewSample(int mid, PXCMCapture.Sample sample)
    {
        mLatestDepthImage = sample.depth;
        return pxcmStatus.PXCM_STATUS_NO_ERROR;
    }

    private pxcmStatus OnNewFrame(int mid, PXCMBase module, PXCMCapture.Sample sample)
    {
        lock (mLock)
        {
            // The processed module is identified by its runtime type, so each output is refreshed
            // only when its own module has finished a frame.
            if (module.GetType() == typeof(PXCMBlobModule) && mBlobData != null)
            {
                mBlobData.Update();
            } else if (module.GetType() == typeof(PXCMHandModule) && mHandData != null)
            {
                mHandData.Update();
            }
        }

        return pxcmStatus.PXCM_STATUS_NO_ERROR;
    }

    void Update()
    {
        PXCMBlobData.IBlob[] blobs = new PXCMBlobData.IBlob[2];
        lock (mLock)
        {
            // No blob output when the module was unavailable, or after OnDisable released it.
            if (mBlobData == null)
                return;
            var blobCount = mBlobData.QueryNumberOfBlobs();

            for (int i = 0; i < blobCount; i++)
            {
                // Right-to-left order makes index 0 the right-most blob.
                pxcmStatus status = mBlobData.QueryBlobByAccessOrder(i, PXCMBlobData.AccessOrderType.ACCESS_ORDER_RIGHT_TO_LEFT, out blobs[i]);
                PXCMPoint3DF32 topMost = blobs[i].QueryExtremityPoint(PXCMBlobData.ExtremityType.EXTREMITY_TOP_MOST);
                Debug.Log("Hand " + i + ": " + topMost.x + ", " + topMost.y);
            }
        }
    }
}
