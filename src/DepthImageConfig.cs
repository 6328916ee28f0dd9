/*
 * Copies the three inspector colors into the InputManager singleton's depth colors at Start, and
 * again whenever inspector values change, so edits take effect without a restart. OnValidate skips
 * the copy while no instance exists.
 */
using UnityEngine;

public class DepthImageConfig : MonoBehaviour {
    public Color highlightColor = new Color(0, 0, 1, 0.2f);
    public Color closeColor = new Color(0, 0, 0.5f, 0.15f);
    public Color ghostColor = new Color(1, 1, 1, 0.05f);

    // Use this for initialization
    void Start() {
        InputManager.Instance.depthHighlightColor = highlightColor;
        InputManager.Instance.depthCloseColor = closeColor;
        InputManager.Instance.depthGhostColor = ghostColor;
    }

    void OnValidate() {
        if (InputManager.Instance != null) {
            InputManager.Instance.depthHighlightColor = highlightColor;
            InputManager.Instance.depthCloseColor = closeColor;
            InputManager.Instance.depthGhostColor = ghostColor;
        }
    }
}
