/*
 * Builds a flat ribbon trail from a list of transforms and draws it every frame. AddControlPoint
 * either appends a new transform or moves the newest one, depending on how much time has passed.
 * Update fades every point, drops points that have faded out, rebuilds the whole mesh from scratch
 * and draws it with Graphics.DrawMesh. controlPoints and controlPointAlphas are parallel lists,
 * and every add or remove touches both. Nothing is drawn until the ribbon has at least two points.
 */
using UnityEngine;
using System.Collections.Generic;

public class RibbonMesh
{
    /// <summary>
    /// Each control point becomes two vertices, one on each side of its origin along the local x
    /// axis.
    /// </summary>
    const int NUM_VERTS_PER_SLICE = 2;
    
    float width;
    int maxCtrlPnts;
    List<Matrix4x4> controlPoints;
    List<float> controlPointAlphas;
    List<Vector3> vertices;
    List<Vector3> normals;
    List<Vector2> uvs;
    List<int> indices;
    List<Color> colors;
    Mesh mesh;
    Material mat;

    /// <summary>
    /// This default is always replaced by the constructor's segment time.
    /// </summary>
    float maxSegmentTime = 0.2f;
    float timeSince;

    public RibbonMesh(Material _mat, float _width, int _maxCtrlPnts, float _segmentTime)
    {
        controlPoints = new List<Matrix4x4>();
        controlPointAlphas = new List<float>();
        vertices = new List<Vector3>();
        normals = new List<Vector3>();
        indices = new List<int>();
        uvs = new List<Vector2>();
        colors = new List<Color>();

        mat = _mat;
        maxSegmentTime = _segmentTime;
        timeSince = 0.0f;
        width = _width;
        maxCtrlPnts = _maxCtrlPnts;
        mesh = new Mesh();
        mesh.MarkDynamic();
        mat = _mat;
    }

    //Start of member functions
    public bool IsEmpty()
    {
        return (controlPoints.Count == 0);
    }

    private void DecayAlphas()
    {
        // Alpha drops by a tenth of elapsed seconds, so a fully opaque point fades out after about
        // 10 seconds.
        float alphaDecay = Time.deltaTime/10;

        // Oldest points are removed while the second point is nearly transparent, so the ribbon
        // keeps one point at its faded tail. The loop always leaves at least one point.
        while(controlPoints.Count > 1 && controlPointAlphas[1] < alphaDecay)
        {
            controlPoints.RemoveAt(0);
            controlPointAlphas.RemoveAt(0);
        }
        for(int i = 0; i < controlPoints.Count; ++i)
        {
            controlPointAlphas[i] -= alphaDecay;
        }

    }
    public void Update()
    {
        DecayAlphas();

        if (controlPoints.Count < 2)
        {
            return;
        }

        vertices.Clear();
        normals.Clear();
        indices.Clear();
        uvs.Clear();
        colors.Clear();

        // These arrays hold the vertex indices of the previous and current slices. Copying slice1
        // into slice0 before building the next slice joins each pair of consecutive points with a
        // quad.
        int[] slice0 = new int[NUM_VERTS_PER_SLICE];
        int[] slice1 = new int[NUM_VERTS_PER_SLICE];

        constructRibbonSlice(slice1, controlPoints[0], controlPointAlphas[0]);
        for(int i=1; i < controlPoints.Count; ++i)
        {
            slice1.CopyTo(slice0, 0);
            constructRibbonSlice(slice1, controlPoints[i], controlPointAlphas[i]);
            AddIndicesToMesh(ref slice0, ref slice1);
        }
        // The mesh is cleared first because Unity rejects new vertex arrays that are shorter than
        // the indices left over from the previous frame's triangles.
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.normals = normals.ToArray();
        mesh.triangles = indices.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.colors = colors.ToArray();
        Graphics.DrawMesh(mesh, Vector3.zero, Quaternion.identity, mat, 0);

    }
    public void AddControlPoint(Matrix4x4 transform)
    {
        timeSince += Time.deltaTime;
        // This removal runs before the branch below. Even a call that only replaces the newest
        // point drops the oldest one once the ribbon is at capacity.
        if(controlPoints.Count >= maxCtrlPnts)
        {
            controlPoints.RemoveAt(0);
            controlPointAlphas.RemoveAt(0);        
        }
        // The first call adds two identical points so that Update has a segment to build straight
        // away.
        if(controlPoints.Count == 0)
        {
            controlPoints.Add(transform);
            controlPoints.Add(transform);
            controlPointAlphas.Add(1.0f);
            controlPointAlphas.Add(1.0f);
        }
        else if (timeSince >= maxSegmentTime)
        {
            controlPoints.Add(transform);
            controlPointAlphas.Add(1.0f);
            timeSince = 0.0f;
        }
        else
        {
            // Between segment intervals the newest point follows the transform and returns to full
            // opacity.
            controlPoints[controlPoints.Count - 1] = transform;
            controlPointAlphas[controlPoints.Count - 1] = 1.0f;
        }

   }
    /// <summary>
    /// Builds two triangles per quad from the left and right vertices of the start and end slices.
    /// </summary>
    private void AddIndicesToMesh(ref int[] startSlice, ref int[] endSlice)
    {
        indices.Add(endSlice[0]);
        indices.Add(startSlice[1]);
        indices.Add(startSlice[0]);
        indices.Add(endSlice[0]);
        indices.Add(endSlice[1]);
        indices.Add(startSlice[1]);
    }
    private void constructRibbonSlice(int[] verts, Matrix4x4 mat, float alpha)
    {
        // The vertices sit at plus and minus width, so the ribbon's full width is twice this
        // value.
        Vector3 offsetL = new Vector3(width, 0, 0);
        Vector3 offsetR = new Vector3(-width, 0, 0);
        Vector3 normal = new Vector3(0, 1, 0);
        Vector2 uv = new Vector2(0.0f, 0.0f);

        vertices.Add(mat.MultiplyPoint3x4(offsetL));
        verts[0] = vertices.Count - 1;

        vertices.Add(mat.MultiplyPoint3x4(offsetR));
        verts[1] = vertices.Count - 1;

        // MultiplyVector leaves the translation out, so this stays a direction.
        Vector3 normalT = mat.MultiplyVector(normal);
        normals.Add(normalT);
        normals.Add(normalT);

        uvs.Add(uv);
        uvs.Add(uv);

        Color color = new Color(1.0f, 1.0f, 1.0f, alpha);
        colors.Add(color);
        colors.Add(color);
    }

};
