/*
 * Plays an Animation on a target object, either at once when the state is entered or on the next
 * metronome tick picked by timing. OnEnter subscribes OnBeat to that Metronome event. OnBeat plays
 * the clip, unsubscribes itself so it fires only once, and finishes the action. OnExit removes it
 * from all four events.
 */
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory(ActionCategory.Animation)]
[Tooltip("Brightfield Games: Triggers an animation")]
public class AnimTrigger : FsmStateAction {	
	public GameObject target = null;
	public MetronomeTiming timing = MetronomeTiming.kWhenever;
	public string animName = string.Empty;
	
	public override void Reset() { 
		timing = MetronomeTiming.kWhenever;
		target = null;
		animName = string.Empty;
	}
	
	void OnBeat()
	{	
		// With no target set, the FSM's own object is used and stored, so later entries reuse it.
		if (target == null)
			target = Fsm.GameObject;
		
		if (target != null && target.GetComponent<Animation>() != null)
		{
			// An empty name plays the component's default clip.
			if (animName == string.Empty)
				target.GetComponent<Animation>().Play();
			else
				target.GetComponent<Animation>().Play(animName);	
		}
		
		switch (timing) {
		// This timing was never subscribed, so there is nothing to remove.
		case MetronomeTiming.kWhenever:
			break;
		case MetronomeTiming.kMeasure:
			Metronome.OnMeasure -= OnBeat;
			break;
		case MetronomeTiming.kBeat:
			Metronome.OnBeat -= OnBeat;
			break;
		case MetronomeTiming.kHalfBeat:
			Metronome.On8thBeat -= OnBeat;
			break;
		case MetronomeTiming.kQuarterBeat:
			Metronome.On16thBeat -= OnBeat;
			break;
		}
		Finish();		
	}
	
	public override void OnEnter()
	{
		switch (timing) {
		case MetronomeTiming.kWhenever:
			OnBeat();
			break;
		case MetronomeTiming.kMeasure:
			Metronome.OnMeasure += OnBeat;
			break;
		case MetronomeTiming.kBeat:
			Metronome.OnBeat += OnBeat;
			break;
		case MetronomeTiming.kHalfBeat:
			Metronome.On8thBeat += OnBeat;
			break;
		case MetronomeTiming.kQuarterBeat:
			Metronome.On16thBeat += OnBeat;
			break;
		}
	}

	public override void OnExit()
	{
		// A state left before its beat must not play or finish later.
		Metronome.OnMeasure -= OnBeat;
		Metronome.OnBeat -= OnBeat;
		Metronome.On8thBeat -= OnBeat;
		Metronome.On16thBeat -= OnBeat;
	}
}
