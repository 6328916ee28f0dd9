// Stand-in for NGUI: UISprite.fillAmount (a filled sprite's visible share, 0..1), used by the game's FillButton.
using UnityEngine;

public partial class UISprite
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}
