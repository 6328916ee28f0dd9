using UnityEngine;

/// <summary>
/// Blurs the depth-camera texture and draws it over the rendered scene; only active in camera
/// builds.
/// </summary>
public class DepthImageBlur : MonoBehaviour {
    public enum BlurType {
        StandardGauss = 0,
        SgxGauss = 1,
    }

    public BlurType blurType = BlurType.StandardGauss;

    Shader blurShader = null;
    Material blurMaterial = null;

    [Range(0, 2)]
    public int downsample = 1;

    [Range(0.0f, 10.0f)]
    public float blurSize = 3.0f;

    [Range(1, 4)]
    public int blurIterations = 2;

    void Awake() {
        // We don't need a reference to this in the store game.
        if (!Game.isCamera) {
            enabled = false;
            return;
        }
    }

    // Use this for initialization
    void Start() {
        blurShader = Shader.Find("Hidden/AlphaFastBlur");
        blurMaterial = new Material(blurShader);
    }

    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        // The scene is copied first so the frame still shows when the depth texture or shader is
        // missing.
        Graphics.Blit(source, destination);

        Texture2D depth_texture = InputManager.Instance.GetDepthTexture();

        if (blurShader == null || blurMaterial == null || depth_texture == null) {
            return;
        }

        // We first take the depth texture and scale it down into a RenderTexture
        // We then run blur passes on that RenderTexture until it has sufficiently blurred
        // Then we blit that blurred texture onto the back buffer       
        float spread = 1.0f / (1.0f * (1 << downsample));
        blurMaterial.SetVector("_Parameter", new Vector4(blurSize * spread, -blurSize * spread, 0.0f, 0.0f));
        source.filterMode = FilterMode.Bilinear;

        int rt_w = source.width >> downsample;
        int rt_h = source.height >> downsample;

        // downsample

        RenderTexture rt1 = RenderTexture.GetTemporary(rt_w, rt_h, 0, RenderTextureFormat.ARGB32);
        rt1.filterMode = FilterMode.Bilinear;
        Graphics.Blit(depth_texture, rt1, blurMaterial, 0);

        // SgxGauss uses passes 3 and 4 in place of 1 and 2.
        var pass_modifier = blurType == BlurType.StandardGauss ? 0 : 2;

        // iterate blurring until we've done it blurIterations number of times
        for (int i = 0; i < blurIterations; ++i) {
            // Each iteration widens the sample offset by one more texel to blur further.
            float iterationOffset = i*1.0f;
            blurMaterial.SetVector("_Parameter", new Vector4(blurSize * spread + iterationOffset, -blurSize * spread - iterationOffset, 0.0f, 0.0f));

            // vertical blur
            RenderTexture rt2 = RenderTexture.GetTemporary(rt_w, rt_h, 0, RenderTextureFormat.ARGB32);
            rt2.filterMode = FilterMode.Bilinear;
            Graphics.Blit(rt1, rt2, blurMaterial, 1 + pass_modifier);
            // Every temporary is released as soon as it is replaced; exactly one is left for the
            // final blit.
            RenderTexture.ReleaseTemporary(rt1);
            rt1 = rt2;

            // horizontal blur
            rt2 = RenderTexture.GetTemporary(rt_w, rt_h, 0, RenderTextureFormat.ARGB32);
            rt2.filterMode = FilterMode.Bilinear;
            Graphics.Blit(rt1, rt2, blurMaterial, 2 + pass_modifier);
            RenderTexture.ReleaseTemporary(rt1);
            rt1 = rt2;
        }

        // upsample

        Graphics.Blit(rt1, destination, blurMaterial, 5);
        RenderTexture.ReleaseTemporary(rt1);
    }
}
