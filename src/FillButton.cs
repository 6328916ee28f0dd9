using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Camera-mode button. While a tracked hand holds over the widget the fill grows; when it is full
/// the button presses once (onClick), and the hand has to leave before it can fill again. Leaving
/// empties the fill.
/// </summary>
public class FillButton : MonoBehaviour {
    /// <summary>
    /// Hand updates may come slower than frames (the depth camera's rate), so a hover holds for
    /// this long after the last update that was over the widget.
    /// </summary>
    private const float kHoverHoldSec = 0.1f;

    public UIWidget widget;
    public UISprite fillSprite;
    public float fillSec = 1f;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    private float mFill;
    private float mHoverTimer;
    private bool mPressed;

    public GameObject cachedGameObject { get { return gameObject; } }

    private void Awake() {
        if (!this.widget) {
            this.widget = GetComponent<UIWidget>();
        }
    }

    private void OnEnable() {
        InputManager.OnHandUpdated += this.OnHandUpdated;
        this.mHoverTimer = 0f;
        this.mPressed = false;
        SetFill(0f);
    }

    private void OnDisable() {
        InputManager.OnHandUpdated -= this.OnHandUpdated;
    }

    private void OnHandUpdated(InputManager.HandInfo hand) {
        if (this.widget && IsOver(hand.pos)) {
            this.mHoverTimer = kHoverHoldSec;
        }
    }

    /// <summary>
    /// Hand positions are viewport-like with y growing downward, as in CalibrationMenu; the widget's
    /// rectangle (pivot in the centre) is compared on screen through its UI camera.
    /// </summary>
    private bool IsOver(Vector2 handPos) {
        UIRoot root = this.widget.root;
        Camera cam = root ? root.GetCamera() : null;
        if (!cam) { return false; }
        Vector3 hand = cam.ViewportToScreenPoint(new Vector3(handPos.x, 1f - handPos.y, cam.nearClipPlane));
        Vector3 half = new Vector3(this.widget.width, this.widget.height, 0f) * 0.5f;
        Vector3 a = cam.WorldToScreenPoint(this.widget.cachedTransform.TransformPoint(-half));
        Vector3 b = cam.WorldToScreenPoint(this.widget.cachedTransform.TransformPoint(half));
        return hand.x >= Mathf.Min(a.x, b.x) && hand.x <= Mathf.Max(a.x, b.x)
            && hand.y >= Mathf.Min(a.y, b.y) && hand.y <= Mathf.Max(a.y, b.y);
    }

    private void SetFill(float value) {
        this.mFill = value;
        if (this.fillSprite) {
            this.fillSprite.fillAmount = value;
        }
    }

    private void Update() {
        bool hovered = this.mHoverTimer > 0f && InputManager.CanReceiveInput(this);
        this.mHoverTimer -= Time.unscaledDeltaTime;
        if (!hovered) {
            this.mPressed = false;
            SetFill(0f);
            return;
        }
        if (this.mPressed) { return; }

        SetFill(Mathf.Min(1f, this.mFill + Time.unscaledDeltaTime / Mathf.Max(this.fillSec, 0.0001f)));
        if (this.mFill >= 1f) {
            this.mPressed = true;
            SetFill(0f);
            EventDelegate.Execute(this.onClick);
        }
    }
}
