using UnityEngine;
using System.Collections;

/// <summary>
/// The front menu's idle state: while this object is active its input layer sits on top, so the
/// menus below ignore input and the first press only wakes the menu (FrontMenu.ResetIdle turns this
/// object off). The layer is removed at the end of that frame, so menus that read the same press
/// later in the frame still ignore it.
/// </summary>
public class IdleLayer : MonoBehaviour
{
	void OnEnable()
	{
		InputManager.PushLayer(gameObject);
	}

	void OnDisable()
	{
		if (InputManager.Instance != null && InputManager.Instance.isActiveAndEnabled)
		{
			InputManager.Instance.StartCoroutine(RemoveLayerAtEndOfFrame(this, gameObject));
		}
		else
		{
			InputManager.RemoveLayer(gameObject);
		}
	}

	/// <summary>
	/// The GameObject is passed on its own so a layer destroyed with its scene is still removed.
	/// </summary>
	static IEnumerator RemoveLayerAtEndOfFrame(IdleLayer layer, GameObject go)
	{
		yield return new WaitForEndOfFrame();
		// Turned back on within the frame: the layer stays.
		if (layer && layer.isActiveAndEnabled)
		{
			yield break;
		}
		InputManager.RemoveLayer(go);
	}
}
