// Stand-in for PlayMaker's FSM component and its global variables.
using System;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	readonly Fsm fsm;

	public PlayMakerFSM()
	{
		fsm = new Fsm();
		fsm.Owner = this;
	}

	public Fsm Fsm { get { return fsm; } }
	public FsmVariables FsmVariables { get { return fsm.Variables; } }

	public void SendEvent(string eventName) { throw new NotImplementedException(); }

	void OnEnable() { throw new NotImplementedException(); }
	void Update() { throw new NotImplementedException(); }
}

public class PlayMakerGlobals : ScriptableObject
{
	static PlayMakerGlobals instance;

	public static PlayMakerGlobals Instance
	{
		get { return instance ?? (instance = CreateInstance<PlayMakerGlobals>()); }
	}

	public FsmVariables Variables { get; } = new FsmVariables();
}
