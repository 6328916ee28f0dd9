/*
 * Picks one random cell of a Columns by Rows texture grid once at start and shows it on the
 * renderer.
 */
using UnityEngine;
 
internal class RandomDangerTile : MonoBehaviour {
  private Material mat;
  public int Columns = 2;
  public int Rows = 2;
       
  private void Start () 
  {
    var size = new Vector2(1f / Columns, 1f / Rows);
    var offset = new Vector2(1f / Columns * Random.Range(0, Columns), 1f / Rows * Random.Range(0, Rows));
 
    // Reading material gives this renderer its own copy, which OnDestroy destroys.
    mat = GetComponent<Renderer>().material;
    mat.SetTextureScale ("_MainTex", size);
    mat.SetTextureOffset ("_MainTex", offset);
  }

  private void OnDestroy()
  {
    if (mat != null)
    {
      DestroyImmediate(mat);
    }
  }
}
