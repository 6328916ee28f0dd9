/*
 * Camera-mode gameplay UI that deactivates itself outside camera mode and shows nucleus score text
 * by taking a pooled copy of the nucleusScore prefab and parenting it under a left or right
 * holder.
 */
using UnityEngine;

public class CameraGameplayUI : GameplayUI {
    public Transform nucleusScoreHolderLeft;
    public Transform nucleusScoreHolderRight;
    public LimitedLifeSpan nucleusScore;

    private void Awake() {
        // Deactivating before base.Awake keeps the base setup from running when not in camera
        // mode.
        if (!Game.isCamera) {
            gameObject.SetActive(false);
            return;
        }
        base.Awake();
    }

    public override void CreateNucleusScore(string text, bool isLeft = true) {
        if (nucleusScore == null || (nucleusScoreHolderLeft == null && nucleusScoreHolderRight == null)) {
            Debug.LogWarning("Cannot create Nucleus Score widget.", gameObject);
            return;
        }
        // Left is used when requested and present, or when there is no right holder; otherwise
        // right. For example, isLeft false with no right holder still picks left.
        Transform holderTransform = (nucleusScoreHolderLeft != null && (isLeft || (!isLeft && nucleusScoreHolderRight == null))) ? nucleusScoreHolderLeft : nucleusScoreHolderRight;

        GameObject widget = PoolManager.Instance.Create(nucleusScore.gameObject);
        widget.transform.localScale = Vector3.one;
        // worldPositionStays false keeps the unit local scale set above.
        widget.transform.SetParent(holderTransform, false);

        UILabel label = widget.GetComponent<UILabel>();
        if (label != null) {
            label.text = text;
        }
    }
}
