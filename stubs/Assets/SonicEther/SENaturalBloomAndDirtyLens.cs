// Stand-in for Sonic Ether Natural Bloom & Dirty Lens: the camera effect and the demo's main cube hold their
// settings; nothing is drawn.
using UnityEngine;

public partial class SENaturalBloomAndDirtyLens : MonoBehaviour
{
	[Range(0f, 0.4f)] public float bloomIntensity = 0.05f;
	[Range(0f, 0.95f)] public float lensDirtIntensity = 0.05f;
	/// <summary>
	/// Blur passes; fewer is cheaper.
	/// </summary>
	public int numIterations = 4;
}

public partial class SENBDLMainCube : MonoBehaviour
{
}
