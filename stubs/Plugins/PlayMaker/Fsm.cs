// Stand-in for PlayMaker's state machine core (Fsm, FsmState, FsmEvent, FsmStateAction).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class FsmEvent
	{
		static readonly Dictionary<string, FsmEvent> events = new Dictionary<string, FsmEvent>();

		public FsmEvent(string name)
		{
			Name = name;
			if (!events.ContainsKey(name)) events[name] = this;
		}

		public string Name { get; private set; }

		public static FsmEvent GetFsmEvent(string name)
		{
			FsmEvent e;
			return events.TryGetValue(name, out e) ? e : new FsmEvent(name);
		}
	}

	// Event name to target state name.
	internal class FsmTransition
	{
		public string EventName;
		public string ToState;
	}

	public class FsmState
	{
		public FsmState(string name)
		{
			Name = name;
			Actions = new FsmStateAction[0];
			Transitions = new List<FsmTransition>();
		}

		public string Name { get; private set; }
		public FsmStateAction[] Actions { get; set; }
		internal List<FsmTransition> Transitions { get; private set; }
		public int ActiveActionIndex { get; internal set; }
	}

	public class Fsm
	{
		internal List<FsmState> states = new List<FsmState>();
		internal List<FsmTransition> globalTransitions = new List<FsmTransition>();
		internal bool started;
		bool variablesBound;
		bool exiting;
		bool finishedSent;
		// Bumped on every state entry and exit, so a loop over the actions can tell the state was left.
		int generation;

		public Fsm() { Variables = new FsmVariables(); }

		public MonoBehaviour Owner { get; internal set; }
		public FsmVariables Variables { get; private set; }
		public FsmState ActiveState { get; internal set; }

		bool Runnable { get { return Owner != null && Owner.isActiveAndEnabled; } }

		public void Event(FsmEvent fsmEvent)
		{
			if (fsmEvent != null) Event(fsmEvent.Name);
		}

		public void Event(string eventName)
		{
			if (string.IsNullOrEmpty(eventName) || exiting || !Runnable) return;
			if (!started) Start();
			if (ActiveState == null) return;
			FsmTransition t = globalTransitions.Find(x => x.EventName == eventName)
				?? ActiveState.Transitions.Find(x => x.EventName == eventName);
			if (t == null) return;
			FsmState to = FindState(t.ToState);
			if (to == null) {
				Debug.LogError("PlayMaker: no state '" + t.ToState + "' in FSM on " + Owner.name);
				return;
			}
			ExitState();
			EnterState(to);
		}

		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault != null && ownerDefault.OwnerOption == OwnerDefaultOption.SpecifyGameObject)
				return ownerDefault.GameObject;
			return Owner == null ? null : Owner.gameObject;
		}

		internal FsmState FindState(string name) { return states.Find(s => s.Name == name); }

		// Enters the start state: the first state added.
		internal void Start()
		{
			started = true;
			if (!variablesBound) {
				variablesBound = true;
				foreach (FsmState s in states)
					foreach (FsmStateAction a in s.Actions) BindVariables(a);
			}
			if (states.Count > 0) EnterState(states[0]);
		}

		internal void Stop()
		{
			ExitState();
		}

		internal void Update()
		{
			FsmState s = ActiveState;
			if (s == null) return;
			int gen = generation;
			for (int i = 0; i < s.Actions.Length; i++) {
				FsmStateAction a = s.Actions[i];
				if (a.finished) continue;
				s.ActiveActionIndex = i;
				a.OnUpdate();
				if (gen != generation) return;
			}
			CheckFinished();
		}

		void EnterState(FsmState s)
		{
			ActiveState = s;
			int gen = ++generation;
			finishedSent = false;
			foreach (FsmStateAction a in s.Actions) {
				a.Fsm = this;
				a.finished = false;
			}
			for (int i = 0; i < s.Actions.Length; i++) {
				s.ActiveActionIndex = i;
				s.Actions[i].OnEnter();
				if (gen != generation) return;
			}
			CheckFinished();
		}

		void ExitState()
		{
			FsmState s = ActiveState;
			if (s == null) return;
			generation++;
			exiting = true;
			try {
				for (int i = 0; i < s.Actions.Length; i++) {
					s.ActiveActionIndex = i;
					s.Actions[i].OnExit();
				}
			} finally {
				exiting = false;
			}
			ActiveState = null;
		}

		// FINISHED is sent once per entry, when every action of the state has finished.
		void CheckFinished()
		{
			if (finishedSent || ActiveState == null) return;
			foreach (FsmStateAction a in ActiveState.Actions)
				if (!a.finished) return;
			finishedSent = true;
			Event("FINISHED");
		}

		// A variable field that names a variable (UseVariable with a name) is replaced by the FSM's
		// variable of that name and type, or else the global one, so both share the value.
		void BindVariables(FsmStateAction action)
		{
			foreach (FieldInfo f in action.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				object value = f.GetValue(action);
				NamedVariable v = value as NamedVariable;
				if (v != null) {
					f.SetValue(action, Bind(v));
					continue;
				}
				FsmVar fv = value as FsmVar;
				if (fv != null) fv.NamedVar = Bind(fv.NamedVar);
				FsmVar[] fvs = value as FsmVar[];
				if (fvs != null)
					foreach (FsmVar p in fvs)
						if (p != null) p.NamedVar = Bind(p.NamedVar);
			}
		}

		NamedVariable Bind(NamedVariable v)
		{
			if (v == null || !v.UseVariable || string.IsNullOrEmpty(v.Name)) return v;
			return Variables.Find(v.Name, v.GetType()) ?? PlayMakerGlobals.Instance.Variables.Find(v.Name, v.GetType()) ?? v;
		}

		// What the PlayMaker editor does to a new action: Reset(), then null variable fields created
		// (a field hinted as a variable starts as "None").
		internal static void InitAction(FsmStateAction action)
		{
			action.Reset();
			foreach (FieldInfo f in action.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				Type t = f.FieldType;
				bool named = typeof(NamedVariable).IsAssignableFrom(t) && !t.IsAbstract;
				if (f.GetValue(action) != null || !(named || t == typeof(FsmOwnerDefault) || t == typeof(FsmVar))) continue;
				object created = Activator.CreateInstance(t);
				if (named) {
					UIHintAttribute hint = (UIHintAttribute)Attribute.GetCustomAttribute(f, typeof(UIHintAttribute));
					((NamedVariable)created).UseVariable = hint != null && hint.Hint == UIHint.Variable;
				}
				f.SetValue(action, created);
			}
		}
	}

	public abstract class FsmStateAction
	{
		internal bool finished;

		public Fsm Fsm { get; internal set; }

		public virtual void Reset() {}
		public virtual void OnEnter() {}
		public virtual void OnUpdate() {}
		public virtual void OnExit() {}
		// Editor validation: null or empty means no error.
		public virtual string ErrorCheck() { return null; }

		// Marks the action done: no more OnUpdate in this state; FINISHED follows when all are done.
		public void Finish() { finished = true; }
	}
}
