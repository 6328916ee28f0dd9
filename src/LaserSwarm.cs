/*
 * Drives one laser trail head and its child lasers. Awake copies the parent material, builds the
 * main mesh and spawns the children. Each frame, updateLaserHeadPosition moves the head and adds a
 * control point, and Draw updates the live mesh. Update advances only the detached meshes. Color
 * and emission setters change this swarm's material copy or forward to every child, or to one
 * child by index.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A main laser mesh plus a pool of child lasers. When the laser breaks, the detached meshes are
/// kept in oldMeshes and still updated so their trail can finish, then dropped once faded.
/// </summary>
public class LaserSwarm : GameBehavior {
    public Material parentLaserMaterial;
    public Material childLaserMaterial;
    Material parentMaterialInstance;
    
	List<LaserMesh> oldMeshes;
	
	ChildLaser[] children;
	LaserMesh mesh;
	
	Quaternion mLaserPathRotation;
	Vector3 mLaserPathPosition;
	
	public int numChildLasers = 10;
	public float parentLaserRadius = 0.05f;
    public float childLaserRadius = 0.005f;
    int maxControlPoints = 100; // #s of previous vertices
    public float maxSegmentTime = 0.07f;

	public Quaternion laserPathRotation { get { return mLaserPathRotation; } }
	public Vector3 laserPathPosition { get { return mLaserPathPosition; } }
	
    Vector3 mPosition = Vector3.zero;
    public Vector3 lastPosition { get { return mLastPosition; } }
	public Vector3 position { get { return mPosition; } }
	
	Vector3 mLastPosition = Vector3.zero;
	
	protected void Awake() {
		oldMeshes = new List<LaserMesh>();
		children = null;
		mesh = null;
		
		// Tint and emission changes go to this copy, so other swarms sharing the template material
		// are unaffected.
		parentMaterialInstance = new Material(parentLaserMaterial);
		initMainLaser();
		initSwarmLasers(numChildLasers);
		
		// GetFXTransform is only valid after Awake has created this object.
		fxGameObject = new GameObject();
	}
	
	private void Update() {
		for (int i = 0, iend = oldMeshes.Count; i < iend; ++i) {
			oldMeshes[i].Update();
		}
		// Faded meshes are dropped after this frame's update, so each detached mesh updates at
		// least once.
		oldMeshes.RemoveAll(m => m.IsFaded());
	}
	
	protected void initMainLaser() {
        mesh = new LaserMesh(parentMaterialInstance, parentLaserRadius, parentLaserRadius, maxControlPoints, maxSegmentTime, 3100);
	}
	protected void initSwarmLasers(int numLasers) {
		children = new ChildLaser[numLasers];
		for (int i = 0; i < numLasers; ++i) {
			children[i] = ChildLaser.Spawn(this, childLaserRadius);
		}
	}
	
	public int getNumSwarmLasers() {
		return children.Length;
	}
	
	public Vector2 trackPosition = Vector2.zero;
	
	public void updateLaserPathPosition(Quaternion rotation, Vector3 position) {
		mLaserPathRotation = rotation;
		mLaserPathPosition = position;
	}
	
	// note: does not modify anything about this game object, but does modify the laser transforms
	// beware when using this or modifying the code below
	public void updateLaserHeadPosition(Quaternion rotation, Vector3 position) {
		Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, new Vector3(1f, 1f, 1f));

		// The previous head position moves to lastPosition before the new one is stored.
		mLastPosition = mPosition;
		mPosition = position;
		
		cachedTransform.position = position;
		cachedTransform.rotation = rotation;

		// The transform follows the head even while the laser is broken. Only the control point
		// depends on having a mesh.
		if (mesh != null) {
        	mesh.AddControlPoint(matrix);
		}
	}
	
	public void Draw() {
		if (mesh != null) {
			mesh.Update();
		}
		fxGameObject.transform.position = transform.position;
		// The effects object follows the swarm but faces the main camera, turned 90 degrees about
		// X.
		fxGameObject.transform.rotation = Camera.main.transform.rotation * Quaternion.Euler(90, 0, 0);
	}
	
	public void removeLaser() {
		if (mesh != null) {
			Debug.Log ("detected laser break");
			// Repeated calls do nothing once the mesh is detached.
			oldMeshes.Add(mesh);
			mesh = null;
		}
	}
	
	public void restoreLaser(){
		if (mesh == null) {
			Debug.Log ("activating laser");
			// A restored mesh uses 0.15 of the parent radius as its second radius, while
			// initMainLaser uses the full radius for both.
			mesh = new LaserMesh(parentMaterialInstance, parentLaserRadius, parentLaserRadius*0.15f, 
		                maxControlPoints, maxSegmentTime, 3100);
		}
	}

	protected ChildLaser GetSwarmLaser(int i) {
		return children[i];
	}
	
	public ChildLaser GetIdleChildLaser() {
		for (int i = 0; i < children.Length; ++i) {
			if (children[i].idle) {
				ChildLaser childLaser = children[i];
				// The returned child is swapped to the last slot. For [A,B,C] with B idle, the
				// array becomes [A,C,B] and B is returned. If no child is idle, the result is
				// null.
				children[i] = children[children.Length-1];
				children[children.Length-1] = childLaser;
				return childLaser;
			}
		}
		return null;
	}
	
	public void setSwarmBeatPerMinuteFactor(float factor) {
		for (int i = 0; i < children.Length; ++i) {
			children[i].setBPMFactor(factor);
		}
	}
	
	public void setSwarmJitterRadius(float min, float max) {
		for (int i = 0; i < children.Length; ++i) {
			children[i].setJitterRadius(min, max);
		}
	}
	
	
	/// <summary>
	/// The per-index overloads do not check i, so an out-of-range index throws.
	/// </summary>
	public void setSwarmJitterRadius(int i, float min, float max) {
		children[i].setJitterRadius(min, max);
	}
	
	public void setSwarmJitterAngle(int i, float min, float max) {
		children[i].setJitterAngle(min, max);
	}

	public void setParentColor(Color newColor) {
		if (parentMaterialInstance != null) {
			parentMaterialInstance.SetColor("_TintColor", newColor);
		}
	}
	
	public void setSwarmColor(Color newColor, float time) {
		for (int i = 0; i < children.Length; ++i) {
			setSwarmColor(i, newColor, time);
		}
	}
	
	public void setSwarmColor(int i, Color newColor, float time) {
		
		children[i].setColor(newColor, time);
	}
	
	public void setSwarmFollow(int i, bool follow) {
		children[i].setFollow (follow);
	}
	
	public void setParentEmissionGain(float emission) {
		if (parentMaterialInstance != null) {
			parentMaterialInstance.SetFloat("_EmissionGain", emission);
		}
	}
	
	public void setSwarmEmissionGain(float emission) {
		for (int i = 0; i < children.Length; ++i) {
			children[i].setEmissionGain(emission);
		}
	}
	
	GameObject fxGameObject;
	public Transform GetFXTransform() {
		return fxGameObject.transform;
	}
}
