/*
 * Scrolls the renderer's main texture, and optionally its normal map, by setting offsets equal to
 * Time.time multiplied by each speed. Each offset is recomputed from total elapsed time rather
 * than accumulated. Changing a speed at runtime therefore makes the offset jump. Using
 * renderer.material gives this object its own material instance.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour
{
    public float uSpeed;
    public float vSpeed;

    public bool scrollNormalMap;
    public float normalUSpeed;
    public float normalVSpeed;
    
    private Material meshMaterial;

    // Use this for initialization
    void Start ()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();
        meshMaterial = mr.material;
    }
	
	// Update is called once per frame
	void Update ()
    {
        float offset = Time.time * uSpeed;
        float offset2 = Time.time * vSpeed;
        meshMaterial.SetTextureOffset("_MainTex", new Vector2(offset, offset2));

        if (scrollNormalMap)
        {
            offset = Time.time * normalUSpeed;
            offset2 = Time.time * normalVSpeed;
            meshMaterial.SetTextureOffset("_BumpMap", new Vector2(offset, offset2));
        }
    }
}
