/*
 * Modal message and confirmation dialogs that share one overlay. Showing either dialog pauses the
 * game, hides the other dialog and swaps its input layer, so only one dialog owns input at a time.
 * Closing hides both dialogs, pops the layer and passes the stored callback true for Confirm or
 * false for Dismiss.
 */
using UnityEngine;

public class Overlay : MonoBehaviour {
	public UIWidget messageRoot;
	public UIWidget confirmRoot;
	public UILabel messageLabel;
	public UILabel confirmLabel;
	/// <summary>
	/// Root object of the dialog currently shown; this object is also its input layer.
	/// </summary>
	GameObject mActiveGroup;
	/// <summary>
	/// Called once by Close; it is replaced each time a dialog is shown.
	/// </summary>
	OnDialogClose mCallback;

	public delegate void OnDialogClose (bool result);

	public bool visible {
		get { return messageRoot.gameObject.activeInHierarchy || confirmRoot.gameObject.activeInHierarchy; }
	}

	/// <summary>
	/// Both roots start hidden and fully transparent.
	/// </summary>
	void Awake() {
		messageRoot.gameObject.SetActive(false);
		messageRoot.alpha = 0;
		confirmRoot.gameObject.SetActive(false);
		confirmRoot.alpha = 0;
	}

	public void ShowMessage (string message, OnDialogClose callback = null) {
		if (GameManager.Instance != null) {
			GameManager.Instance.Pause();
		}
		// Removes the previous dialog's input layer so that the layers do not stack.
		if (mActiveGroup) {
			InputManager.RemoveLayer(mActiveGroup);
		}
		messageRoot.alpha = 1;
		messageLabel.text = message;
		confirmRoot.cachedGameObject.SetActive(false);
		confirmRoot.alpha = 0;
		mCallback = callback;
		mActiveGroup = messageRoot.cachedGameObject;
		GameManager.ShowMouseCursor("overlay", true);
		InputManager.PushLayer(mActiveGroup);
		mActiveGroup.SetActive(true);
	}

	public void ShowLocalizedMessage (string key, OnDialogClose callback = null) {
		string message = Localization.Get(key);
		// A key with no translation is shown as is.
		if (message == null) {
			message = key;
		}
		ShowMessage(message, callback);
	}
	
	public void ShowConfirmation (string message, OnDialogClose callback)
	{
		GameManager.Instance.Pause();
		if (mActiveGroup) {
			InputManager.RemoveLayer(mActiveGroup);
		}
		messageRoot.cachedGameObject.SetActive(false);
		messageRoot.alpha = 0;
		confirmRoot.alpha = 1;
		confirmLabel.text = message;
		mCallback = callback;
		mActiveGroup = confirmRoot.gameObject;
		GameManager.ShowMouseCursor("overlay", true);
		InputManager.PushLayer(mActiveGroup);
		mActiveGroup.SetActive(true);
	}
	
	public void ShowLocalizedConfirmation (string key, OnDialogClose callback)
	{
		string message = Localization.Get(key);
		if (message == null) {
			message = key;
		}
		ShowConfirmation(message, callback);
	}

	private void Close (bool result) {
		GUISFXManager.Instance.PlayConfirm();
		messageRoot.gameObject.SetActive(false);
		confirmRoot.gameObject.SetActive(false);
		GameManager.ShowMouseCursor("overlay", false);
		InputManager.RemoveLayer(mActiveGroup);
		mActiveGroup = null;
		// The callback runs after the input layer is gone, so it may open another dialog.
		if (mCallback != null) {
			mCallback.Invoke(result);
		}
	}

	public void Dismiss () {
		Close(false);
	}

	public void Confirm () {
		Close(true);
	}

	public bool OwnsLayer (GameObject layer) {
		return layer == messageRoot.gameObject || layer == confirmRoot.gameObject;
	}

	/// <summary>
	/// Soak-test mode confirms any open dialog on every frame.
	/// </summary>
	void Update () {
		if (GameOptions.debugSoakTest && visible) {
			Debug.Log("SOAK: closing overlay");
			Confirm();
		}
	}
}
