using UnityEngine;

[RequireComponent(typeof(Camera))]
public class WorkaroundForUnityDeferredRenderFsfxPipelineBug : MonoBehaviour
{
    RenderTexture activeRT;
    Camera mCamera;

    void Awake()
    {
        mCamera = GetComponent<Camera>();
    }

    //when the last OnPostRender event in the pipeline fires, store off
    //the destination buffer
    void OnPostRender()
    {
        // In deferred shading the active render texture at this point is the buffer the last image
        // effect must write to, so it is kept for OnRenderImage.
        if ( mCamera.actualRenderingPath == RenderingPath.DeferredShading )
        {
           activeRT = RenderTexture.active;
        }
        else
        {
           // Outside deferred shading nothing is stored, and OnRenderImage disables this component
           // on its first call.
           activeRT = null;
        }
    }

    //when the last fsfx that is going to execute executes, set
    //its destination buffer back to the one stored earlier
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        //count how many cameras set to render to this RT will run OnRenderImage()
        int numRenderCams = 0;
        // Only cameras drawn after this one (higher depth) with the same HDR and projection
        // settings are counted; if there are none, this camera is treated as misconfigured for the
        // workaround.
        foreach (Camera cam in Camera.allCameras)
        {
            if(cam.depth > mCamera.depth
               && cam.hdr == mCamera.hdr
               && cam.orthographic == mCamera.orthographic)
                  numRenderCams++;
        }

        //count how many components OnRenderImage will run on this camera
        MonoBehaviour[] list = GetComponents<MonoBehaviour>();
        int numRenderEffects = 0;
        foreach ( MonoBehaviour behaviour in list )
        {
            // A component counts only if it is enabled and defines OnRenderImage, so disabled
            // effects do not change the parity below.
            if ( behaviour != null && behaviour.HasMethod("OnRenderImage")
                      && behaviour.enabled )
                numRenderEffects++;
        }
       
        //inspecting the destination buffer is the simple way
        //to determine if we are the last effect, because the primary camera
        // will render last and output to the framebuffer
        if ( destination == null
             && mCamera.actualRenderingPath == RenderingPath.DeferredShading
             && numRenderCams > 0 ) //avoid people's bad configuration
        {
            //check if we are going to end up rendering with the framebuffer: even # of effects
            if ( numRenderEffects % 2 == 0 )
            {
               //blit to restore the output buffer to the one we stored
               Graphics.Blit(source, activeRT);
            }
            // With an odd number of effects nothing is blitted here; the chain is expected to end
            // in the framebuffer on its own.
            return;
        }

        //are we even using this component right?
        Debug.LogWarning("You don't need this workaround script; disabling");
        //blit to restore the buffer that Unity is going to render over either way
        Graphics.Blit(source, destination);
        // The copy above comes first so this frame still gets an image, and disabling means every
        // later frame skips the counting work.
        enabled = false;
    }
}
