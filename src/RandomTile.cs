/*
 * Shows one random cell of a texture grid, 4 by 4 by default, and tints the material with a random
 * low-alpha color, both chosen once at start. The renderer's own material copy is destroyed with
 * the object.
 */
using UnityEngine;
 
internal class RandomTile : MonoBehaviour {
  private Material mat;
  public int Columns = 4;
  public int Rows = 4;
     
  void Start () {
    var size = new Vector2(1f / Columns, 1f / Rows);
    var offset = new Vector2(1f / Columns * Random.Range(0, Columns), 1f / Rows * Random.Range(0, Rows));

    mat = GetComponent<Renderer>().material;
    mat.SetTextureScale ("_MainTex", size);
    mat.SetTextureOffset ("_MainTex", offset);

    float r = Random.Range(0.1f, 0.4f);
    float g = Random.Range(0.2f, 0.5f);
    float b = Random.Range(0.6f, 0.1f);
    float a = Random.Range(0.1f, 0.25f);

    // Alpha stays between 0.1 and 0.25.
    mat.SetVector("_Color", new Vector4(r, g, b, a));
  }

  private void OnDestroy()
  {
    if (mat != null)
    {
      DestroyImmediate(mat);
    }
  }
}
