/*
 * PlayMaker action that plays the sound registered for sfxType, chosen by music level when modal
 * is set, and finishes at once without waiting for the sound to end.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[Tooltip("Example Studio: Plays a SFX prefab")]
[ActionCategory(ActionCategory.Audio)]
public class PlaySFX : FsmStateAction
{
	public SFX sfxType;
	public bool modal = false;
	public bool oneShot = true;

	public override void Reset ()
	{
	}

	public override void OnEnter ()
	{
		ModalRoundRobin modalSFX = SFXManager.Instance.GetModalSFX(sfxType);
		if (modal)
			modalSFX.PlayModal(oneShot);
		else
			modalSFX.Play(oneShot);
		Finish();
	}
}
