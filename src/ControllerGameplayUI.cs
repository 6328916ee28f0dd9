/*
 * Controller-mode gameplay UI that deactivates itself outside controller mode and ignores nucleus
 * score requests.
 */
using UnityEngine;

public class ControllerGameplayUI : GameplayUI {

    private void Awake() {
        if (!Game.isController) {
            gameObject.SetActive(false);
            return;
        }
        base.Awake();
    }

    public override void CreateNucleusScore(string text, bool isLeft = true) {
    }
}
