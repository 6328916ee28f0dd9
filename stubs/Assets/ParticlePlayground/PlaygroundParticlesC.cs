// Stand-in for Particle Playground: PlaygroundParticlesC (emission state, source transform, manipulators and the
// saved snapshots that Load selects by name), ManipulatorObjectC, PlaygroundTransformC, PlaygroundEventParticle.
// Its enums are in src/ParticlePlayground/PlaygroundEnums.cs. No particles are simulated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
	public partial class PlaygroundParticlesC : MonoBehaviour
	{
		public bool emit = true;
		public Transform sourceTransform;
		public List<ManipulatorObjectC> manipulators = new List<ManipulatorObjectC>();
		public List<PlaygroundSave> snapshots = new List<PlaygroundSave>();
		/// <summary>
		/// Index in snapshots of the last one loaded, or -1.
		/// </summary>
		public int loadPointer = -1;

		public void Emit (bool setEmission)
		{
			emit = setEmission;
		}

		/// <summary>
		/// Loads the saved snapshot of that name; an unknown name changes nothing.
		/// </summary>
		public void Load (string snapshotName)
		{
			int index = snapshots.FindIndex(s => s.name == snapshotName);
			if (index < 0) {
				Debug.LogWarning("Particle Playground: no snapshot named " + snapshotName + " on " + name);
				return;
			}
			loadPointer = index;
		}
	}

	[Serializable]
	public partial class PlaygroundSave
	{
		public string name;
	}

	[Serializable]
	public partial class ManipulatorObjectC
	{
		public PlaygroundTransformC transform = new PlaygroundTransformC();
	}

	/// <summary>
	/// A manipulator's transform: the scene Transform it follows and the pose copied from it.
	/// </summary>
	[Serializable]
	public partial class PlaygroundTransformC
	{
		public Transform transform;
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public void SetFromTransform (Transform t)
		{
			transform = t;
			position = t.position;
			rotation = t.rotation;
			localScale = t.localScale;
		}
	}

	public partial class PlaygroundEventParticle
	{
	}
}
