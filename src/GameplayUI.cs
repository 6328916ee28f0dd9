using UnityEngine;

/// <summary>
/// The gameplay HUD that HudManager drives through HudManager.proxy. Each scene's HUD registers
/// itself on Awake; CameraGameplayUI and ControllerGameplayUI skip that in the other control mode.
/// Missing labels are skipped, so a HUD may show only some of the values.
/// </summary>
public class GameplayUI : MonoBehaviour
{
    public UILabel scoreLabel;
    public UILabel chainLabel;
    public UILabel numMoleculesLabel;
    public UILabel totalMoleculesLabel;
    public UILabel percentLabel;
    public UISprite oneStar, twoStars, threeStars;
    public UIProgressBar progressBar;

    public GameObject startLabelsGroup;
    public GameObject levelEndGroup;
    public GameObject phase1SuccessGroup;
    public GameObject phase1FailureGroup;
    public GameObject hudGroup;
    public GameObject collectTutorialGroup;

    /// <summary>
    /// Timing popups are placed under this, in the 1280x720 NGUI space centred on it.
    /// </summary>
    public Transform timingLabelHolder;
    public LimitedLifeSpan goodLabel;
    public LimitedLifeSpan greatLabel;
    public LimitedLifeSpan perfectLabel;

    protected void Awake()
    {
        HudManager.proxy = this;

        // HudManager pushes only changes, so a HUD that comes in with a scene shows what it already holds.
        HudManager hud = HudManager.Instance;
        if (hud)
        {
            SetScore(hud.score);
            SetChain(hud.chainCounter);
            SetStars(hud.numStars);
            SetPercent(hud.percent);
            SetNumMoleclues(hud.numMolecules);
            SetTotalMolecules(hud.totalMolecules);
            SetProgress(hud.totalProgress);
        }

        // The end screens, start labels and tutorials start hidden and are shown by HudManager.
        SetActive(startLabelsGroup, false);
        SetActive(levelEndGroup, false);
        SetActive(phase1SuccessGroup, false);
        SetActive(phase1FailureGroup, false);
        SetActive(collectTutorialGroup, false);
        SetActive(hudGroup, true);
    }

    protected void OnDestroy()
    {
        if (HudManager.proxy == this) HudManager.proxy = null;
    }

    static void SetActive(GameObject go, bool active)
    {
        if (go) go.SetActive(active);
    }

    static void SetText(UILabel label, string text)
    {
        if (label) label.text = text;
    }

    public void SetScore(int value)
    {
        SetText(scoreLabel, value.ToString());
    }

    public void SetChain(int value)
    {
        // The chain is shown as the score multiplier, e.g. "x12".
        SetText(chainLabel, "x" + value);
    }

    public void SetStars(int value)
    {
        if (oneStar) oneStar.cachedGameObject.SetActive(value >= 1);
        if (twoStars) twoStars.cachedGameObject.SetActive(value >= 2);
        if (threeStars) threeStars.cachedGameObject.SetActive(value >= 3);
    }

    public void SetNumMoleclues(int value)
    {
        SetText(numMoleculesLabel, value.ToString());
    }

    public void SetTotalMolecules(int value)
    {
        SetText(totalMoleculesLabel, value.ToString());
    }

    public void SetPercent(int value)
    {
        SetText(percentLabel, value + "%");
    }

    public void SetProgress(float value)
    {
        if (progressBar) progressBar.value = value;
    }

    public void ShowStartLabels()
    {
        SetActive(startLabelsGroup, true);
    }

    public void HideStartLabels()
    {
        SetActive(startLabelsGroup, false);
    }

    public void ShowLevelEnd()
    {
        SetActive(levelEndGroup, true);
    }

    /// <summary>
    /// Pops the label for the timing rank over the target's place on screen; None shows nothing.
    /// </summary>
    public void CreateTimingLabel(Transform target, HudManager.TimingLabel timing)
    {
        LimitedLifeSpan template = null;
        if (timing == HudManager.TimingLabel.Good) template = goodLabel;
        else if (timing == HudManager.TimingLabel.Great) template = greatLabel;
        else if (timing == HudManager.TimingLabel.Perfect) template = perfectLabel;
        if (template == null || target == null) return;

        // Viewport 0..1 maps to the 1280x720 NGUI space, as in MainMenu.ViewportToNgui.
        Vector3 viewPos = Camera.main.WorldToViewportPoint(target.position);
        GameObject label = PoolManager.Instance.Create(template.gameObject);
        label.transform.localScale = Vector3.one;
        label.transform.SetParent(timingLabelHolder ? timingLabelHolder : transform, false);
        label.transform.localPosition = new Vector3(1280f * (viewPos.x - .5f), 720f * (viewPos.y - .5f), 0f);
    }

    /// <summary>
    /// The base HUD shows no nucleus scores.
    /// </summary>
    public virtual void CreateNucleusScore(string text, bool isLeft = true)
    {
    }
}
