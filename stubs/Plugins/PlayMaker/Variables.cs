// Stand-in for PlayMaker's FSM variables (value holders looked up by name).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public abstract class NamedVariable
	{
		protected NamedVariable() : this(string.Empty) {}
		protected NamedVariable(string name) { Name = name; }

		public string Name { get; set; }
		public bool UseVariable { get; set; }
		// "None": set to use a variable but no variable chosen.
		public bool IsNone { get { return UseVariable && string.IsNullOrEmpty(Name); } }
		public abstract object RawValue { get; set; }
	}

	[Serializable]
	public class FsmBool : NamedVariable
	{
		public FsmBool() {}
		public FsmBool(string name) : base(name) {}

		public bool Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (bool)value; } }

		public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
	}

	[Serializable]
	public class FsmInt : NamedVariable
	{
		public FsmInt() {}
		public FsmInt(string name) : base(name) {}

		public int Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (int)value; } }

		public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
	}

	[Serializable]
	public class FsmFloat : NamedVariable
	{
		public FsmFloat() {}

		public float Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (float)value; } }

		public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
	}

	[Serializable]
	public class FsmString : NamedVariable
	{
		public FsmString() {}

		public string Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (string)value; } }

		public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
	}

	[Serializable]
	public class FsmObject : NamedVariable
	{
		public FsmObject() { ObjectType = typeof(UnityEngine.Object); }
		public FsmObject(string name) : base(name) { ObjectType = typeof(UnityEngine.Object); }

		public UnityEngine.Object Value { get; set; }
		public Type ObjectType { get; set; }
		public override object RawValue { get { return Value; } set { Value = (UnityEngine.Object)value; } }

		public static implicit operator FsmObject(UnityEngine.Object value) { return new FsmObject { Value = value }; }
	}

	public enum OwnerDefaultOption
	{
		UseOwner,
		SpecifyGameObject
	}

	// The FSM's owner, or a given object.
	[Serializable]
	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }
		public GameObject GameObject { get; set; }
	}

	// A reference to a variable of any type (CallMethod's parameters and result): an FSM or global
	// variable, one named for the FSM to bind when it starts, or a holder of a fixed value.
	[Serializable]
	public class FsmVar
	{
		public FsmVar() {}
		public FsmVar(NamedVariable variable) { NamedVar = variable; }

		public NamedVariable NamedVar { get; set; }
	}

	public class FsmVariables
	{
		public List<FsmBool> BoolVariables { get; } = new List<FsmBool>();
		public List<FsmInt> IntVariables { get; } = new List<FsmInt>();
		public List<FsmFloat> FloatVariables { get; } = new List<FsmFloat>();
		public List<FsmString> StringVariables { get; } = new List<FsmString>();
		public List<FsmObject> ObjectVariables { get; } = new List<FsmObject>();

		// Find* give null for an unknown name; Get* give a new unlisted variable instead.
		public FsmBool FindFsmBool(string name) { return BoolVariables.Find(v => v.Name == name); }
		public FsmInt FindFsmInt(string name) { return IntVariables.Find(v => v.Name == name); }
		public FsmFloat FindFsmFloat(string name) { return FloatVariables.Find(v => v.Name == name); }
		public FsmString FindFsmString(string name) { return StringVariables.Find(v => v.Name == name); }
		public FsmObject FindFsmObject(string name) { return ObjectVariables.Find(v => v.Name == name); }
		public FsmBool GetFsmBool(string name) { return FindFsmBool(name) ?? new FsmBool(name); }
		public FsmObject GetFsmObject(string name) { return FindFsmObject(name) ?? new FsmObject(name); }

		// Host API: declare a variable with its starting value.
		public FsmBool AddBool(string name, bool value) { return Add(BoolVariables, new FsmBool(name) { Value = value }); }
		public FsmInt AddInt(string name, int value) { return Add(IntVariables, new FsmInt(name) { Value = value }); }
		public FsmObject AddObject(string name, UnityEngine.Object value) { return Add(ObjectVariables, new FsmObject(name) { Value = value }); }

		static T Add<T>(List<T> list, T variable) where T : NamedVariable
		{
			list.RemoveAll(v => v.Name == variable.Name);
			list.Add(variable);
			return variable;
		}

		internal NamedVariable Find(string name, Type type)
		{
			if (type == typeof(FsmBool)) return FindFsmBool(name);
			if (type == typeof(FsmInt)) return FindFsmInt(name);
			if (type == typeof(FsmFloat)) return FindFsmFloat(name);
			if (type == typeof(FsmString)) return FindFsmString(name);
			if (type == typeof(FsmObject)) return FindFsmObject(name);
			return null;
		}
	}
}
