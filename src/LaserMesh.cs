using UnityEngine;

/// <summary>
/// Fading tube mesh built from a ring buffer of control points; each point owns one ring of
/// numSidesPerSegment vertices.
/// </summary>
public class LaserMesh
{
    private class ControlPoint
    {
        public Vector3 center;
        public Vector3[] tubeVerts;
        public float alpha;

        // Cached intersection values with the camera near clip plane.
        public Vector3 bubbleDelta;
        // Slice index when the bubbleDelta value was calculated.
        public int sliceIndex;

        public ControlPoint(int numSidesPerSegment)
        {
            tubeVerts = new Vector3[numSidesPerSegment];
            alpha = 0.0f;
            bubbleDelta = Vector3.zero;
            sliceIndex = -1;
        }
    }
    
    private int maxCtrlPnts;
    private ControlPoint[] controlPoints;
    /// <summary>
    /// Ring buffer start: slice 0 of the mesh always comes from controlPoints[controlPointHead].
    /// </summary>
    private int controlPointHead;
    private int numControlPoints;
    private Vector3[] vertices;
    private Vector3[] normals;
    private Vector2[] uvs;
    private Color[] colors;
    private int[] indices;
    private bool dirtyVerts;
    private bool dirtyTris;
    private Mesh mesh;
    private Material mat;
    private float maxSegmentTime;
    private float timeSince;
    private float radius;
    private int numSidesPerSegment;
    private float radiusDelta;
    private Vector3[] tubeOffsets;
    private Vector3[] tubeNormals;

    private Vector3 bubbleCenter;
    private float bubbleRadius;

    /// <summary>
    /// Lower modelQualityLevel keeps fewer control points and spaces them further apart in time, so
    /// the beam length in seconds stays about the same.
    /// </summary>
    public LaserMesh(Material _mat, float initRadius, float initFlattenRadius, int initMaxCtrlPnts, float segmentTime, int renderQueue = 3100)
    {
        switch (GameOptions.modelQualityLevel)
        {
        case 0:
            // Integer division: an initMaxCtrlPnts below 4 gives 0 points here, and the modulo in
            // AddControlPoint then divides by zero.
            initMaxCtrlPnts /= 4;
            maxSegmentTime = 4.0f * segmentTime;
            break;
        case 1:
            initMaxCtrlPnts /= 2;
            maxSegmentTime = 2.0f * segmentTime;
            break;
        case 2:
            initMaxCtrlPnts = 3 * initMaxCtrlPnts / 4;
            maxSegmentTime = segmentTime;
            break;
        default:
            maxSegmentTime = segmentTime;
            break;
        }

        controlPoints = new ControlPoint[initMaxCtrlPnts];
        controlPointHead = 0;
        numControlPoints = 0;

        // Level 0 gives 3 sides (a triangular tube), level 1 gives 6, level 2 gives 9.
        numSidesPerSegment = 3 * (GameOptions.modelQualityLevel + 1);
        radiusDelta = 2.0f * Mathf.PI / numSidesPerSegment;
        for (uint i = 0; i < controlPoints.Length; i++)
        {
            controlPoints[i] = new ControlPoint(numSidesPerSegment);
        }

        tubeOffsets = new Vector3[numSidesPerSegment];
        tubeNormals = new Vector3[numSidesPerSegment];
        for (int i = 0; i < numSidesPerSegment; i++)
        {
            float angle = i * radiusDelta;
            tubeNormals[i].Set(Mathf.Cos(angle), Mathf.Sin(angle), 0.0f);
            tubeOffsets[i] = initRadius * tubeNormals[i];
        }

        // The extra cap ring is reserved only when useCap is true, which it never is as shown.
        int maxNumControlPoints = initMaxCtrlPnts + (useCap ? 1 : 0);
        int maxNumVertsGenerated = numSidesPerSegment * maxNumControlPoints;
        vertices = new Vector3[maxNumVertsGenerated];
        normals = new Vector3[maxNumVertsGenerated];
        uvs = new Vector2[maxNumVertsGenerated];
        colors = new Color[maxNumVertsGenerated];

        //Set normals and uvs once.
        for (int c = 0, vertIndex = 0; c < maxNumControlPoints; ++c)
        {
            for (int i = 0; i < numSidesPerSegment; i++, vertIndex++)
            {
                normals[vertIndex] = tubeNormals[i];
                uvs[vertIndex] = Vector2.zero;
            }
        }

        // Placeholder until CalcIndices runs; Update never draws before there are two points, by
        // which time dirtyTris is set.
        indices = new int[1];
        timeSince = 0.0f;
        radius = initRadius;
        maxCtrlPnts = initMaxCtrlPnts;
        mesh = new Mesh();
        mesh.MarkDynamic();
        mat = _mat;
        mat.renderQueue = renderQueue;
        mUseCameraBubble = GameOptions.modelQualityLevel >= 1;
    }
    private bool useCap
    {
        get { return false; }
    }
    private bool useCameraBubble
    {
        get { return mUseCameraBubble; }
    }
    bool mUseCameraBubble;

    //Start of member functions
    public bool IsEmpty()
    {
        return (numControlPoints == 0);
    }

    // Once every point has decayed to zero the tube draws nothing more.
    public bool IsFaded()
    {
        for (int i = 0; i < maxCtrlPnts; ++i)
        {
            if (controlPoints[i].alpha > 0.0f)
            {
                return false;
            }
        }
        return true;
    }

    private void DecayAlphas()
    {
        // Spreads the full fade from 1 to 0 across the whole buffer's lifetime, for example 0.1s
        // segments × 20 points = 2s to fade out.
        float alphaDecay = Time.deltaTime / (maxSegmentTime * maxCtrlPnts);

        // Decays every slot, including unused ones, which stay at zero.
        for (int i = 0; i < maxCtrlPnts; ++i)
        {
            controlPoints[i].alpha = Mathf.Max(0.0f, controlPoints[i].alpha - alphaDecay);
        }
    }

    //Writes transformed sets of points.
    void SetControlPointAt(int index, Matrix4x4 transform)
    {
        controlPoints[index].center = transform.GetColumn(3);
        for (int i = 0; i < numSidesPerSegment; ++i)
        {
            controlPoints[index].tubeVerts[i] = transform.MultiplyPoint3x4(tubeOffsets[i]);
        }
        controlPoints[index].alpha = 1.0f;
        controlPoints[index].sliceIndex = -1;
    }

    public void Update()
    {
        DecayAlphas();

        if (numControlPoints < 2)
        {
            return;
        }

        // Clearing first lets the vertex arrays be assigned before the new triangle list without
        // indices pointing past the old vertex count.
        if (dirtyTris)
        {
            mesh.Clear();
        }
        // The bubble path rewrites all vertices every frame, so it also covers whatever dirtyVerts
        // would have handled.
        if (useCameraBubble)
        {
            float nearDistance = Camera.main.nearClipPlane ;
            bubbleCenter = Camera.main.transform.TransformPoint(new Vector3(0.0f, 0.0f, nearDistance));
            float halfHeight = nearDistance * Mathf.Tan(Camera.main.fieldOfView * 0.5F * Mathf.Deg2Rad);
            float halfWidth = Camera.main.aspect * halfHeight;
            // Half-diagonal of the near-plane rectangle plus the tube radius: the distance the
            // beam is kept away from the camera.
            bubbleRadius = Mathf.Sqrt(halfWidth * halfWidth + halfHeight * halfHeight) + radius;

            SetBubbleVerts();
        }
        else if (dirtyVerts)
        {
            SetAllVerts();
        }
        else
        {
            UpdateColors();
        }

        if (useCap)
        {
            UpdateCapVerts();
        }

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.colors = colors;

        if (dirtyTris)
        {
            CalcIndices();
            mesh.triangles = indices;
        }
        else
        {
            // Triangles were not reassigned, so bounds have to be recomputed by hand for the moved
            // vertices.
            mesh.RecalculateBounds();
        }

        const int layer = 10; //Render in Projected layer which is separate from world layer.
        Graphics.DrawMesh(mesh, Vector3.zero, Quaternion.identity, mat, layer);
    }
    public void AddControlPoint(Matrix4x4 transform)
    {
        timeSince += Time.deltaTime;

        // First call seeds two identical points so a drawable segment exists at once.
        if (numControlPoints == 0)
        {
            // Start the segment at the head now, with a minimum number of
            // control points already in place, because we need a minimum
            // of two control points before we can draw a segment of the
            // laser beam mesh.

            controlPointHead = 0;
            SetControlPointAt(controlPointHead, transform);
            SetControlPointAt((controlPointHead + 1) % maxCtrlPnts, transform);
            numControlPoints = 2;

            timeSince = 0.0f;
            dirtyVerts = true;
            dirtyTris = true;
        }
        else if (timeSince >= maxSegmentTime)
        {
            int index;
            // Buffer is full: the oldest slot is overwritten and the head advances, keeping the
            // count and triangle layout.
            if (numControlPoints >= maxCtrlPnts)
            {
                index = controlPointHead;
                controlPointHead = (controlPointHead + 1) % maxCtrlPnts;
            }
            else
            {
                index = (controlPointHead + numControlPoints) % maxCtrlPnts;
                numControlPoints++;
                dirtyTris = true;
            }
            SetControlPointAt(index, transform);
            timeSince = 0.0f;
            dirtyVerts = true;
        }
        else
        {
            // Between segment ticks, the newest point follows the transform instead of adding a
            // new slice.
            int index = (controlPointHead + numControlPoints - 1) % maxCtrlPnts;
            SetControlPointAt(index, transform);
            // Writes that slice straight away because dirtyVerts stays false on this path.
            SetTubeVerts(numControlPoints - 1, index);
        }
    }

    //Set the colors of all the points on a slice.
    void UpdateSliceColor(int sliceIndex, int controlPointIndex)
    {
        Color color = new Color(1.0f, 1.0f, 1.0f, controlPoints[controlPointIndex].alpha);

        int colorIndex = numSidesPerSegment * sliceIndex;
        for (int i = 0; i < numSidesPerSegment; ++i)
        {
            colors[colorIndex] = color;
            colorIndex++;
        }
    }

    //Set all the colors in the tube.
    private void UpdateColors()
    {
        for (int vertexIndex = 0; vertexIndex < numControlPoints; ++vertexIndex)
        {
            UpdateSliceColor(vertexIndex, (controlPointHead + vertexIndex) % maxCtrlPnts);
        }
    }

    //Set the tube geometry centered at the camera.
    private void SetBubbleVerts()
    {
        for (int vertexIndex = 0, readIndex = controlPointHead;
            vertexIndex < numControlPoints; 
            ++vertexIndex, readIndex = ((readIndex+1)%maxCtrlPnts))
        {
            ControlPoint cp = controlPoints[readIndex];
            //Precalculate color.
            Color color = Color.white;
            color.a = cp.alpha;

            int index = numSidesPerSegment * vertexIndex;
            Vector3 delta = cp.center - bubbleCenter;

            // Clamp distance to control point so it's bounded by the bubble radius.
            // This should produce nice results, because the line never gets closer than a radius to the near clip plane.
            if (delta.sqrMagnitude < bubbleRadius * bubbleRadius)
            {
                // Pushes the point out so it sits bubbleRadius from the bubble centre: a point 1
                // unit away with radius 3 moves 2 units further out.
                delta = delta.normalized * (bubbleRadius - delta.magnitude);
            }
            else
            {
                delta = Vector3.zero;
            }

            //Update cached delta if cache is dirty or the delta changed.
            if (cp.sliceIndex != vertexIndex || (delta - cp.bubbleDelta).sqrMagnitude > 0.00001f)
            {
                for (int i = 0; i < numSidesPerSegment; ++i)
                {
                    vertices[index] = cp.tubeVerts[i] + delta;
                    colors[index] = color;
                    index++;
                }

                cp.bubbleDelta = delta;
                cp.sliceIndex = vertexIndex;
            }
            else
            {
                for (int i = 0; i < numSidesPerSegment; ++i)
                {
                    colors[index] = color;
                    index++;
                }
            }
            //No items in the vertices array can be invalid, every slide is reset each frame and invalid slices aren't counted.
        }

        dirtyVerts = false;
    }
    
    //Writes verts at one slice index based on a control point.
    private void SetTubeVerts(int sliceIndex, int controlPointIndex)
    {
        Color color = Color.white;
        color.a = controlPoints[controlPointIndex].alpha;

        int vertIndex = numSidesPerSegment * sliceIndex;
        for (int i = 0; i < numSidesPerSegment; ++i)
        {
            vertices[vertIndex] = controlPoints[controlPointIndex].tubeVerts[i];
            colors[vertIndex] = color;
            vertIndex++;
        }
    }

    //Regenerates entire tube.
    private void SetAllVerts()
    {
        for (int vertexIndex = 0; vertexIndex < numControlPoints; ++vertexIndex)
        {
            SetTubeVerts(vertexIndex, (controlPointHead + vertexIndex) % maxCtrlPnts);
        }
        dirtyVerts = false;
    }

    //Adjust tip of line to project on near clip plane.
    //Special logic must be run for all segments of the line, because the line disappears at the bezier level when the
    //camera is too close. The long distance between two bezier points when the camera is near causes the issue.
    private void UpdateCapVerts()
    {
        Vector2 uv = Vector2.zero;
        Vector3 normal = -Camera.main.transform.forward;
        Color color = Color.white;
        color.a = controlPoints[controlPointHead].alpha;

        // The cap ring sits right after the last tube slice in the vertex arrays.
        int capBaseIndex = numControlPoints * numSidesPerSegment;
        for (int i = 0; i < numSidesPerSegment; i++)
        {
            vertices[capBaseIndex + i] = controlPoints[controlPointHead].tubeVerts[i];
            normals[capBaseIndex + i] = normal;
            uvs[capBaseIndex + i] = uv;
            colors[capBaseIndex + i] = color;
        }

        // Plane placed just past the near clip distance, facing back toward the camera.
        atrophy.Plane plane = new atrophy.Plane(Camera.main.transform.position - (Camera.main.nearClipPlane + 0.01f) * normal, normal);
        var controlPoint0 = controlPoints[controlPointHead];
        float sideDir0 = plane.GetSignedDistance(controlPoint0.center);
        for (int j = 1; j < numControlPoints; j++)
        {
            var controlPoint1 = controlPoints[(controlPointHead + j) % maxCtrlPnts];
            float sideDir1 = plane.GetSignedDistance(controlPoint1.center);
            //If classifications are different then some of the geometry has clipped the plane, meaning we need to correct the geometry.
            //If the plane lies between any of the tube verts then one of the points has to be very close to the near clip plane.
            //At that point we need to check intersection, since the points may not be close at all anymore.
            if (!atrophy.Math.HaveSameSign(sideDir0, sideDir1) || Mathf.Abs(sideDir0) < radius || Mathf.Abs(sideDir1) < radius)
            {
                //Check intersections then.
                for (int i = 0; i < numSidesPerSegment; i++)
                {
                    var vert0 = controlPoint0.tubeVerts[i];
                    var diff = (controlPoint1.tubeVerts[i] - controlPoint0.tubeVerts[i]);
                    float t;
                    if (plane.IntersectWithRay(out t, vert0, diff) && t >= 0.0f && t <= 1.0f)
                    {
                        vertices[capBaseIndex + i] = vert0 + t * diff;
                        colors[capBaseIndex + i].a = Mathf.Lerp(controlPoint0.alpha, controlPoint1.alpha, t);
                    }
                }
            }
            controlPoint0 = controlPoint1;
            sideDir0 = sideDir1;
        }
    }

    //Creates new index buffers, used when new points are added.
    private void CalcIndices()
    {
        // Two triangles per side per span; the cap is a fan with sides−2 triangles.
        int indicesPerSection = 6 * numSidesPerSegment;
        int indicesPerCap = 3 * (numSidesPerSegment - 2);
        int numIndices = indicesPerSection * (numControlPoints - 1) + (useCap ? indicesPerCap : 0);

        indices = new int[numIndices];
        int index = 0;

        //Starting down the tube, add all the triangles.
        for (int spanIndex = 1; spanIndex < numControlPoints; ++spanIndex)
        {
            int startControlPointIndex = spanIndex-1;
            int endControlPointIndex = spanIndex;
            AddTubeTris(ref index, startControlPointIndex, endControlPointIndex);
        }

        if (useCap)
        {
            int capBaseIndex = numControlPoints * numSidesPerSegment;
            for (int i = 2; i < numSidesPerSegment; ++i)
            {
                indices[index++] = capBaseIndex;
                indices[index++] = capBaseIndex + i - 1;
                indices[index++] = capBaseIndex + i - 2;
            }
        }

        dirtyTris = false;
    }

    //Associates indices with the verts, used when new points are added.
    private void AddTubeTris(ref int numIndices, int startControlPointIndex, int endControlPointIndex)
    {
        int startIndex = startControlPointIndex * numSidesPerSegment;
        int endIndex = endControlPointIndex * numSidesPerSegment;

        for (int sideIndex = 0; sideIndex < numSidesPerSegment; ++sideIndex)
        {
            // The last side wraps back to vertex 0 of each ring to close the tube.
            if(sideIndex == numSidesPerSegment - 1)
            {
                indices[numIndices++] = startIndex + sideIndex;
                indices[numIndices++] = endIndex;
                indices[numIndices++] = endIndex + sideIndex;
                indices[numIndices++] = startIndex + sideIndex;
                indices[numIndices++] = startIndex;
                indices[numIndices++] = endIndex;
            }
            else
            {
                indices[numIndices++] = startIndex + sideIndex;
                indices[numIndices++] = endIndex + sideIndex + 1;
                indices[numIndices++] = endIndex + sideIndex;
                indices[numIndices++] = startIndex + sideIndex;
                indices[numIndices++] = startIndex + sideIndex + 1;
                indices[numIndices++] = endIndex + sideIndex + 1;
            }
        }
    }
};
