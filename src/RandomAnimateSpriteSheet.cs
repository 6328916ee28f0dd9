/*
 * Shows one random cell of a Columns by Rows texture grid on this object's renderer and jumps to
 * another random cell after a random wait between minTime and maxTime. Start scales the texture to
 * one cell, and a coroutine started on enable and stopped on disable moves the offset.
 */
using UnityEngine;

internal class RandomAnimateSpriteSheet : MonoBehaviour {
    private Material materialCopy;
    public int Columns = 5;
    public int Rows = 5;
    public float minTime = 1f;
    public float maxTime = 10f;

    private void Start () {
        materialCopy = new Material(GetComponent<Renderer>().material);
        GetComponent<Renderer>().material = materialCopy;
        // With 5 columns and 5 rows, each cell spans 0.2 of the texture in each direction.
        var size = new Vector2(1f / Columns, 1f / Rows);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", size);
    }

    private void OnEnable () {
        StartCoroutine(UpdateTiling());
    }

    private void OnDisable () {
        StopAllCoroutines();
    }

    private System.Collections.IEnumerator UpdateTiling () {
        var x = 0.0f;
        var y = 0.0f;
        var offset = Vector2.zero;
        while (true) {
            for (int i = 0 ; i <= Columns - 1 ; i++) {
                // The integer Random.Range excludes its upper bound, so with 5 columns x is 0,
                // 0.2, 0.4, 0.6 or 0.8.
                x = 1f / Columns*Random.Range(0, Columns);
                y = 1f / Rows*Random.Range(0, Rows);
                offset.Set(x, y);
                GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
                yield return new WaitForSeconds(Random.Range(minTime, maxTime));          
                    
            }
        }

    }
     
}
