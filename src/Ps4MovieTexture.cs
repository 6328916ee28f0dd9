/*
 * Holds a material, a movie file name and a material index, and disables itself on Awake.
 */
using UnityEngine;

public class Ps4MovieTexture : MonoBehaviour
{
    public Material material;
    public string movieFile;
    public int materialIndex = 0;

    void Awake()
    {
        enabled = false;
        return;
    }
}
