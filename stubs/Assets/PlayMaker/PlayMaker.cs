// Stand-in for PlayMaker (HutongGames.PlayMaker): FSMs of states whose actions run on entry and whose transitions
// follow events sent to the FSM or broadcast to every FSM; a state whose actions have all finished sends FINISHED.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Only two categories are declared here; PlayMaker's ActionCategory enum has many more.
	/// </summary>
	public enum ActionCategory { Animation, Audio }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute (ActionCategory category) { Category = category.ToString(); }
		public ActionCategoryAttribute (string category) { Category = category; }
		public string Category { get; private set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute (string text) { Text = text; }
		public string Text { get; private set; }
	}

	public partial class FsmEvent
	{
		static readonly Dictionary<string, FsmEvent> sEvents = new Dictionary<string, FsmEvent>();

		public static FsmEvent Finished { get { return GetFsmEvent("FINISHED"); } }

		public string Name { get; private set; }
		public bool IsGlobal { get; set; }

		FsmEvent (string name) { Name = name; }

		public static FsmEvent GetFsmEvent (string name)
		{
			FsmEvent e;
			if (!sEvents.TryGetValue(name, out e)) sEvents[name] = e = new FsmEvent(name);
			return e;
		}
	}

	public partial class PlayMakerGlobals
	{
		static PlayMakerGlobals sInstance;

		/// <summary>
		/// Made empty on first use in this stub; in PlayMaker the globals are a ScriptableObject
		/// asset loaded from Resources.
		/// </summary>
		public static PlayMakerGlobals Instance { get { return sInstance ?? (sInstance = new PlayMakerGlobals()); } }

		public List<string> Events = new List<string>();

		public FsmEvent AddEvent (string eventName)
		{
			if (!Events.Contains(eventName)) Events.Add(eventName);
			FsmEvent e = FsmEvent.GetFsmEvent(eventName);
			e.IsGlobal = true;
			return e;
		}
	}

	[Serializable]
	public partial class FsmTransition
	{
		public string EventName;
		public string ToState;
	}

	[Serializable]
	public partial class FsmState
	{
		public string Name;
		public List<FsmStateAction> Actions = new List<FsmStateAction>();
		public List<FsmTransition> Transitions = new List<FsmTransition>();
	}

	[Serializable]
	public partial class Fsm
	{
		public string Name = "FSM";
		public string StartState;
		public List<FsmState> States = new List<FsmState>();
		public List<FsmTransition> GlobalTransitions = new List<FsmTransition>();

		public PlayMakerFSM Owner { get; internal set; }
		public GameObject GameObject { get { return Owner != null ? Owner.gameObject : null; } }
		public FsmState ActiveState { get; private set; }
		public string ActiveStateName { get { return ActiveState != null ? ActiveState.Name : ""; } }
		public bool Started { get; private set; }

		public FsmState GetState (string name) { return States.Find(s => s.Name == name); }

		public void Start ()
		{
			if (Started) return;
			Started = true;
			FsmState start = StartState != null ? GetState(StartState) : (States.Count > 0 ? States[0] : null);
			if (start != null) EnterState(start);
		}

		/// <summary>
		/// Follows the global transition for the event, else the active state's; unknown events are ignored.
		/// </summary>
		public void Event (string eventName)
		{
			Start();
			FsmTransition t = GlobalTransitions.Find(x => x.EventName == eventName);
			if (t == null && ActiveState != null) t = ActiveState.Transitions.Find(x => x.EventName == eventName);
			if (t == null) return;
			FsmState to = GetState(t.ToState);
			if (to == null) {
				Debug.LogError(Name + ": no state " + t.ToState);
				return;
			}
			if (ActiveState != null) {
				foreach (FsmStateAction a in ActiveState.Actions) a.OnExit();
			}
			EnterState(to);
		}

		void EnterState (FsmState state)
		{
			ActiveState = state;
			foreach (FsmStateAction a in state.Actions) {
				a.Fsm = this;
				a.Finished = false;
			}
			foreach (FsmStateAction a in state.Actions) {
				if (ActiveState != state) return;
				a.OnEnter();
			}
		}

		internal void Update ()
		{
			FsmState state = ActiveState;
			if (state == null) return;
			bool finished = true;
			foreach (FsmStateAction a in state.Actions) {
				if (!a.Finished) a.OnUpdate();
				if (ActiveState != state) return;
				finished &= a.Finished;
			}
			if (finished) Event("FINISHED");
		}
	}

	[Serializable]
	public abstract partial class FsmStateAction
	{
		public Fsm Fsm { get; internal set; }
		public GameObject Owner { get { return Fsm != null ? Fsm.GameObject : null; } }
		public bool Finished { get; internal set; }

		public virtual void Reset () { }
		public virtual void OnEnter () { }
		public virtual void OnUpdate () { }
		public virtual void OnExit () { }

		public void Finish () { Finished = true; }
	}
}

/// <summary>
/// The FSM component. Its FSM starts in Start, or at the first event it receives.
/// </summary>
public partial class PlayMakerFSM : MonoBehaviour
{
	static readonly List<PlayMakerFSM> sFsmList = new List<PlayMakerFSM>();

	public static List<PlayMakerFSM> FsmList { get { return sFsmList; } }

	[SerializeField] HutongGames.PlayMaker.Fsm fsm = new HutongGames.PlayMaker.Fsm();

	public HutongGames.PlayMaker.Fsm Fsm { get { fsm.Owner = this; return fsm; } }

	void OnEnable () { sFsmList.Add(this); }
	void OnDisable () { sFsmList.Remove(this); }
	void Start () { Fsm.Start(); }
	void Update () { Fsm.Update(); }

	public void SendEvent (string eventName) { Fsm.Event(eventName); }

	public static void BroadcastEvent (HutongGames.PlayMaker.FsmEvent fsmEvent) { BroadcastEvent(fsmEvent.Name); }

	public static void BroadcastEvent (string eventName)
	{
		foreach (PlayMakerFSM f in sFsmList.ToArray()) {
			if (f != null) f.SendEvent(eventName);
		}
	}
}
