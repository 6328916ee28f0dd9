/*
 * Each frame, picks a skybox material by the integer part of blendFactor and passes the fractional
 * remainder to that material's _Blend property. When useFogColor is set, it also writes fogColor
 * to the global fog color.
 */
using UnityEngine;

public class EnvironmentBlend : MonoBehaviour {
	public float blendFactor;
	public bool useFogColor;
	public Color fogColor;

	public Material[] skyboxMaterials;
	private Skybox sceneSkybox;

	private int currentSkyboxNum;
    
	// Use this for initialization
	void Start () {
		sceneSkybox = GetComponent<Skybox>();
		// -1 matches no index, so the first Update always assigns a material.
		currentSkyboxNum = -1;
	}
	
	// Update is called once per frame
	void Update () {
		if(skyboxMaterials.Length < 1) {
			return;
		}
		
		int minInd = (int)Mathf.Floor(blendFactor);
		minInd = Mathf.Clamp(minInd, 0, skyboxMaterials.Length - 1);
		float blendLevel = blendFactor - minInd;
		
		if(currentSkyboxNum != minInd) {
			currentSkyboxNum = minInd;
			sceneSkybox.material = skyboxMaterials[minInd];
		}
		
		sceneSkybox.material.SetFloat("_Blend", blendLevel);
		if(useFogColor) {
			RenderSettings.fogColor = fogColor;
		}
	}
}
