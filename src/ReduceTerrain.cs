using UnityEngine;
using UnityEngine.Rendering;

public class ReduceTerrain : MonoBehaviour
{
	/// <summary>
	/// Only modelQualityLevel 0 and 1 change detail settings and turn shadows off; at 2 and above
	/// only shadows are turned on.
	/// </summary>
	void Awake ()
    {
        var terrain = this.GetComponent<Terrain>();
        if (!terrain)
        {
            return;
        }

        int qualityLevel = GameOptions.modelQualityLevel;

        // Shadows are cast only from level 2 up, so they are switched off at the lowest quality
        // levels.
        terrain.castShadows = qualityLevel >= 2;

        if (qualityLevel == 0)
        {
            terrain.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            terrain.detailObjectDistance = 16.0f;
            terrain.detailObjectDensity = 0.2f;
        }
        else if (qualityLevel == 1)
        {
            terrain.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Simple;
            terrain.detailObjectDistance = 40.0f;
            terrain.detailObjectDensity = 0.6f;
        }
    }
}
