// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): camera effects that hold
// the settings ImageEffectConfigurator sets; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public enum AAMode
	{
		FXAA2 = 0,
		FXAA3Console = 1,
		FXAA1PresetA = 2,
		FXAA1PresetB = 3,
		NFAA = 4,
		SSAA = 5,
		DLAA = 6,
	}

	public partial class Antialiasing : MonoBehaviour
	{
		public AAMode mode = AAMode.FXAA3Console;
	}

	public partial class VignetteAndChromaticAberration : MonoBehaviour
	{
		public float intensity = 0.036f;
		public float blur = 0.0f;
	}

	public partial class CameraMotionBlur : MonoBehaviour
	{
		public enum MotionBlurFilter
		{
			CameraMotion = 0,
			LocalBlur = 1,
			Reconstruction = 2,
			ReconstructionDX11 = 3,
			ReconstructionDisc = 4,
		}

		public MotionBlurFilter filterType = MotionBlurFilter.Reconstruction;
	}

	public partial class SunShafts : MonoBehaviour
	{
		public enum SunShaftsResolution
		{
			Low = 0,
			Normal = 1,
			High = 2,
		}

		public SunShaftsResolution resolution = SunShaftsResolution.Normal;
		public bool useDepthTexture = true;
	}

	public partial class GlobalFog : MonoBehaviour
	{
	}

	public partial class NoiseAndGrain : MonoBehaviour
	{
	}

	public partial class MotionBlur : MonoBehaviour
	{
		public bool extraBlur = false;
	}
}
