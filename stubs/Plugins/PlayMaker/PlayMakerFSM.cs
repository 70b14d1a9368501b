// Stand-in for PlayMaker's FSM component and its global variables.
using System;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	Fsm fsm;

	public PlayMakerFSM()
	{
		fsm = new Fsm();
		fsm.Owner = this;
	}

	public Fsm Fsm { get { return fsm; } }
	public FsmVariables FsmVariables { get { return fsm.Variables; } }

	// Ignored while the FSM is disabled or its object inactive.
	public void SendEvent(string eventName) { fsm.Event(eventName); }

	// Host API for building an FSM in code. Actions are created here, reset as the PlayMaker editor
	// does, and then returned for the host to set their fields.
	public FsmState AddState(string name)
	{
		var state = new FsmState(name);
		fsm.states.Add(state);
		return state;
	}

	public T AddAction<T>(string stateName) where T : FsmStateAction, new()
	{
		FsmState state = fsm.FindState(stateName);
		var action = new T();
		Fsm.InitAction(action);
		var actions = new FsmStateAction[state.Actions.Length + 1];
		state.Actions.CopyTo(actions, 0);
		actions[actions.Length - 1] = action;
		state.Actions = actions;
		return action;
	}

	public void AddTransition(string fromState, string eventName, string toState)
	{
		fsm.FindState(fromState).Transitions.Add(new FsmTransition { EventName = eventName, ToState = toState });
	}

	public void AddGlobalTransition(string eventName, string toState)
	{
		fsm.globalTransitions.Add(new FsmTransition { EventName = eventName, ToState = toState });
	}

	// A copy made by Instantiate points back at itself.
	void Awake() { fsm.Owner = this; }

	// Enabling again restarts at the start state; the first start waits for Start (or the first event).
	void OnEnable()
	{
		if (fsm.started) fsm.Start();
	}

	void Start()
	{
		if (!fsm.started) fsm.Start();
	}

	void Update() { fsm.Update(); }

	void OnDisable() { fsm.Stop(); }
}

public class PlayMakerGlobals : ScriptableObject
{
	static PlayMakerGlobals instance;

	// The defaults come from Resources/PlayMakerGlobals.txt: one "type name [value]" a line.
	public static PlayMakerGlobals Instance
	{
		get {
			if (instance == null) {
				instance = CreateInstance<PlayMakerGlobals>();
				instance.Load(Resources.Load("PlayMakerGlobals") as TextAsset);
			}
			return instance;
		}
	}

	public FsmVariables Variables { get; } = new FsmVariables();

	void Load(TextAsset asset)
	{
		if (asset == null) return;
		foreach (string line in asset.text.Split('\n')) {
			string[] parts = line.Trim().Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 2) continue;
			string value = parts.Length > 2 ? parts[2] : null;
			switch (parts[0]) {
			case "bool": Variables.AddBool(parts[1], value != null && bool.Parse(value)); break;
			case "object": Variables.AddObject(parts[1], null); break;
			default: throw new FormatException("PlayMakerGlobals: unknown variable type '" + parts[0] + "'");
			}
		}
	}
}
