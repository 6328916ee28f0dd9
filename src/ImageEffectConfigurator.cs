/*
 * Applies a per-effect quality cutoff to the camera's image effects once, when the component
 * wakes. Each Configure method finds one effect component on the same GameObject and passes it to
 * ConfigureBase, which disables it if GameOptions.fsfxQualityLevel is below that effect's
 * minQuality. If the effect is still enabled, the method lowers individual settings whose own
 * thresholds are above the current level. Awake runs every step in a fixed order and then disables
 * this component, so these settings are applied only once.
 */
using UnityEngine;

public class ImageEffectConfigurator : MonoBehaviour
{
    [System.Serializable]
    public class BaseConfig
    {
        /// <summary>
        /// Defaults to 0, so an effect stays enabled at every non-negative quality level unless the
        /// inspector raises this value.
        /// </summary>
        public int minQuality;
    }

    [System.Serializable]
    public class VignetteConfig : BaseConfig
    {
        public int minBlurQuality = 1;
        public int minVignetteQuality = 1;
    }

    [System.Serializable]
    public class MotionBlurConfig : BaseConfig
    {
        public int minReconstructionQuality = 2;
        public int minLocalQuality = 1;
    }

    [System.Serializable]
    public class SunShaftsConfig : BaseConfig
    {
        public int minDepthBufferQuality = 2;
        public int minHighResQuality = 2;
        public int minNormalResQuality = 1;
    }

    [System.Serializable]
    public class BloomConfig : BaseConfig
    {
        public int minHighQuality = 2;
    }

    [System.Serializable]
    public class AntiAliasConfig : BaseConfig
    {
        public UnityStandardAssets.ImageEffects.AAMode ps4Mode = UnityStandardAssets.ImageEffects.AAMode.FXAA3Console;
        public UnityStandardAssets.ImageEffects.AAMode xboneMode = UnityStandardAssets.ImageEffects.AAMode.FXAA3Console;
        
        public UnityStandardAssets.ImageEffects.AAMode[] pcModes = new UnityStandardAssets.ImageEffects.AAMode[]
        {
            UnityStandardAssets.ImageEffects.AAMode.NFAA,
            UnityStandardAssets.ImageEffects.AAMode.SSAA,
            UnityStandardAssets.ImageEffects.AAMode.FXAA2,
            UnityStandardAssets.ImageEffects.AAMode.FXAA3Console,
        };
    }

    [System.Serializable]
    public class MotionBlur2Config : BaseConfig
    {
        public int minExtraBlurQuality = 2;
    }

    /// <summary>
    /// Each field holds the thresholds for one effect and can be edited in the inspector. Fog and
    /// noise use only the base cutoff because Awake changes nothing else on them.
    /// </summary>
    public BloomConfig bloom = new BloomConfig();
    public VignetteConfig vignette = new VignetteConfig();
    public MotionBlurConfig motionBlur = new MotionBlurConfig();
    public SunShaftsConfig sunShafts = new SunShaftsConfig();
    public BaseConfig fog = new BaseConfig();
    public BaseConfig noise = new BaseConfig();
    public AntiAliasConfig antiAlias = new AntiAliasConfig();
    public MotionBlur2Config motionBlur2 = new MotionBlur2Config();

    //Set the quality for a base image effect
    //minQuality: the minimum quality setting to have the shader enabled. Quality must be >= to it, otherwise the shader is disabled.
    bool ConfigureBase(MonoBehaviour behavior, BaseConfig config)
    {
        if (behavior != null && GameOptions.fsfxQualityLevel < config.minQuality)
        {
            behavior.enabled = false;
        }

        // The result is true only when the component exists and is enabled, including one already
        // disabled in the scene. Callers stop on false, so they never touch a null or disabled
        // effect.
        return behavior != null && behavior.enabled;
    }

    void ConfigureBloom()
    {
        var bloomEffect = GetComponent<SENaturalBloomAndDirtyLens>();

        if (!ConfigureBase(bloomEffect, bloom))
        {
            return;
        }

        if (GameOptions.fsfxQualityLevel < bloom.minHighQuality)
        {
            // Below minHighQuality, for example level 1 with the default of 2, bloom runs a single
            // iteration.
            bloomEffect.numIterations = 1;
        }
    }

    void ConfigureVignette()
    {
        // The string lookup with an as-cast gives null when the component is missing, and
        // ConfigureBase then returns false.
        var vignetteEffect = GetComponent("VignetteAndChromaticAberration") as UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration;
        if (!ConfigureBase(vignetteEffect, vignette))
        {
            return;
        }

        if (GameOptions.fsfxQualityLevel < vignette.minBlurQuality)
        {
            vignetteEffect.blur = 0.0f;
        }
        if (GameOptions.fsfxQualityLevel < vignette.minVignetteQuality)
        {
            vignetteEffect.intensity = 0.0f;
        }
    }

    void ConfigureMotionBlur()
    {
        var blurEffect = GetComponent("CameraMotionBlur") as UnityStandardAssets.ImageEffects.CameraMotionBlur;
        if (!ConfigureBase(blurEffect, motionBlur))
        {
            return;
        }

        if (GameOptions.fsfxQualityLevel < motionBlur.minLocalQuality)
        {
            // Mathf.Min on the underlying enum values caps the filter at CameraMotion and keeps it
            // if its value is already lower. These branches can only lower the filter, never raise
            // it.
            blurEffect.filterType = (UnityStandardAssets.ImageEffects.CameraMotionBlur.MotionBlurFilter)Mathf.Min((int)blurEffect.filterType,
                (int)UnityStandardAssets.ImageEffects.CameraMotionBlur.MotionBlurFilter.CameraMotion);
        }
        else if (GameOptions.fsfxQualityLevel < motionBlur.minReconstructionQuality)
        {
            blurEffect.filterType = (UnityStandardAssets.ImageEffects.CameraMotionBlur.MotionBlurFilter)Mathf.Min((int)blurEffect.filterType,
                (int)UnityStandardAssets.ImageEffects.CameraMotionBlur.MotionBlurFilter.LocalBlur);
        }
    }

    void ConfigureSunShafts()
    {
        var shaftsEffect = GetComponent("SunShafts") as UnityStandardAssets.ImageEffects.SunShafts;
        if (!ConfigureBase(shaftsEffect, sunShafts))
        {
            return;
        }

        if (GameOptions.fsfxQualityLevel < sunShafts.minNormalResQuality)
        {
            // Below minNormalResQuality the resolution is forced to Low. Between that threshold
            // and minHighResQuality it is only capped at Normal.
            shaftsEffect.resolution = UnityStandardAssets.ImageEffects.SunShafts.SunShaftsResolution.Low;
        }
        else if (GameOptions.fsfxQualityLevel < sunShafts.minHighResQuality)
        {
            shaftsEffect.resolution = (UnityStandardAssets.ImageEffects.SunShafts.SunShaftsResolution)Mathf.Min((int)shaftsEffect.resolution,
                (int)UnityStandardAssets.ImageEffects.SunShafts.SunShaftsResolution.Normal);
        }
        // This check is separate from the resolution branches, so the depth texture can be dropped
        // while the resolution stays unchanged.
        if (GameOptions.fsfxQualityLevel < sunShafts.minDepthBufferQuality)
        {
            shaftsEffect.useDepthTexture = false;
        }
    }

    void ConfigureAntiAliasing()
    {
        var aaEffect = GetComponent("Antialiasing") as UnityStandardAssets.ImageEffects.Antialiasing;
        if (!aaEffect)
        {
            return;
        }

        UnityStandardAssets.ImageEffects.AAMode mode;
        // On PS4 and Xbone the fixed mode is used and ConfigureBase is skipped, so minQuality
        // never disables antialiasing there.
        if (Game.platform == Game.Platform.PS4)
        {
            mode = antiAlias.ps4Mode;
        }
        else if (Game.platform == Game.Platform.Xbone)
        {
            mode = antiAlias.xboneMode;
        }
        else
        {
            if (!ConfigureBase(aaEffect, antiAlias))
            {
                return;
            }
            // The quality level indexes pcModes directly and is clamped to the array's bounds. For
            // example, with four entries, level 5 picks index 3 and a negative level picks index
            // 0.
            mode = antiAlias.pcModes[Mathf.Clamp(GameOptions.fsfxQualityLevel,
                0, antiAlias.pcModes.Length-1)];
        }
        aaEffect.mode = mode;
    }

    void ConfigureMotionBlur2()
    {
        var blurEffect = GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>();
        if (!ConfigureBase(blurEffect, motionBlur2))
        {
            return;
        }

        if (GameOptions.fsfxQualityLevel < motionBlur2.minExtraBlurQuality)
        {
            blurEffect.extraBlur = false;
        }
    }

    void Awake()
    {
        ConfigureBloom();
        ConfigureVignette();
        ConfigureMotionBlur();
        ConfigureSunShafts();
        ConfigureAntiAliasing();
        // Fog and noise are found by type-name string and are only enabled or disabled. The return
        // value is ignored because nothing further is adjusted on them.
        ConfigureBase(GetComponent("GlobalFog") as MonoBehaviour, fog);
        ConfigureBase(GetComponent("NoiseAndGrain") as MonoBehaviour, noise);
        ConfigureMotionBlur2();
        // Disabling this component leaves the configured effects in place and stops any further
        // MonoBehaviour updates on it.
        enabled = false;
    }
}
