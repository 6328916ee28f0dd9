using UnityEngine;

/// <summary>
/// Pushes blendFactor into the skybox material's _Blend property every frame.
/// </summary>
public class SkyboxBlend : MonoBehaviour
{
    private Skybox sceneSkybox;
    public float blendFactor;

    // Use this for initialization
    void Start ()
    {
        // Update relies on this object having a Skybox component.
        sceneSkybox = GetComponent<Skybox>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        sceneSkybox.material.SetFloat("_Blend", blendFactor);
	}
}
