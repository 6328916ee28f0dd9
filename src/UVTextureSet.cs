/*
 * Shows one cell of a Rows by Columns texture atlas on the chosen texture slots. It sets the scale
 * once in Start and recomputes the offset in Update only when index changes.
 */
using UnityEngine;
public class UVTextureSet : MonoBehaviour
{
    public int Rows = 4;
    public int Columns = 4;
    public Vector2 SelfTiling = Vector2.zero;
    public int OffsetMat = 0;
    public int index=0;
    public bool SetDiffuse;
    public bool SetBump;
    public bool SetHeight;
    public bool SetEmissive;
    private Material meshMaterial;
    private int currentIndex = 0;
    // Use this for initialization
    void Start()
    {
        meshMaterial = GetComponent<Renderer>().material;
        // A zero SelfTiling means one cell per tile. For example, a 4 by 4 grid gives a scale of
        // (0.25, 0.25).
        Vector2 scale = (SelfTiling == Vector2.zero) ? new Vector2(1.0f / Columns, 1.0f / Rows) : SelfTiling;
        // The x value is the fractional part of index divided by Columns, which gives the cell's
        // column. The y value counts rows down from the top. For example, in a 4 by 4 grid index 6
        // gives (6/4 − 1, 1 − 1/4 − 1/4), which is (0.5, 0.5).
        Vector2 offset = new Vector2((float)index / Columns - index / Columns,
            1.0f - (float)(index / Columns) / Rows - 1.0f / Rows);
        currentIndex = index;
        if (SetDiffuse)
        {
            meshMaterial.SetTextureScale("_MainTex", scale);
            meshMaterial.SetTextureOffset("_MainTex", offset);
        }
        if (SetBump)
        {
            meshMaterial.SetTextureScale("_BumpMap", scale);
            meshMaterial.SetTextureOffset("_BumpMap", offset);
        }
        if (SetHeight)
        {
            meshMaterial.SetTextureScale("_HeightMap", scale);
            meshMaterial.SetTextureOffset("_HeightMap", offset);
        }
        if (SetEmissive)
        {
            meshMaterial.SetTextureScale("_Illum", scale);
            meshMaterial.SetTextureOffset("_Illum", offset);
        }
    }

	// Update is called once per frame
	void Update ()
    {
        // Only the offset is reapplied here. A change to Rows, Columns or SelfTiling after Start
        // does not update the scale.
        if (currentIndex != index)
        {
            currentIndex = index;
            Vector2 offset = new Vector2((float)index / Columns - index / Columns,
                1.0f - (float)(index / Columns) / Rows - 1.0f / Rows);
            if (SetDiffuse)
            {
                meshMaterial.SetTextureOffset("_MainTex", offset);
            }
            if (SetBump)
            {
                meshMaterial.SetTextureOffset("_BumpMap", offset);
            }
            if (SetHeight)
            {
                meshMaterial.SetTextureOffset("_HeightMap", offset);
            }
            if (SetEmissive)
            {
                meshMaterial.SetTextureOffset("_Illum", offset);
            }
        }
	}

    public void IncrementIndex()
    {
        index++;
    }
    public void SetIndex(int newIndex)
    {
        index = newIndex;
    }
}
