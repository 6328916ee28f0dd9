using UnityEngine;

/// <summary>
/// Base for the game's moving objects: keeps the transform so per-frame code does not look it up.
/// </summary>
public class GameBehavior : MonoBehaviour
{
	Transform mCachedTransform;

	public Transform cachedTransform
	{
		get
		{
			if (!mCachedTransform) mCachedTransform = transform;
			return mCachedTransform;
		}
	}
}
