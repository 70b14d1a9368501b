// Stand-in for PlayMaker's FSM variables (value holders looked up by name).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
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

	public class FsmBool : NamedVariable
	{
		public FsmBool() {}
		public FsmBool(string name) : base(name) {}

		public bool Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (bool)value; } }

		public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
	}

	public class FsmInt : NamedVariable
	{
		public FsmInt() {}
		public FsmInt(string name) : base(name) {}

		public int Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (int)value; } }

		public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
	}

	public class FsmFloat : NamedVariable
	{
		public FsmFloat() {}
		public FsmFloat(string name) : base(name) {}

		public float Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (float)value; } }
	}

	public class FsmString : NamedVariable
	{
		public FsmString() {}
		public FsmString(string name) : base(name) {}

		public string Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (string)value; } }

		public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
	}

	public class FsmObject : NamedVariable
	{
		public FsmObject() { ObjectType = typeof(UnityEngine.Object); }
		public FsmObject(string name) : base(name) { ObjectType = typeof(UnityEngine.Object); }

		public UnityEngine.Object Value { get; set; }
		public Type ObjectType { get; set; }
		public override object RawValue { get { return Value; } set { Value = (UnityEngine.Object)value; } }
	}

	public enum OwnerDefaultOption
	{
		UseOwner,
		SpecifyGameObject
	}

	// The FSM's owner, or a given object.
	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }
		public GameObject GameObject { get; set; }
	}

	// A reference to a variable of any type (CallMethod's parameters and result).
	public class FsmVar
	{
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
		public FsmBool GetFsmBool(string name) { return FindFsmBool(name) ?? new FsmBool(name); }
		public FsmObject GetFsmObject(string name)
		{
			return ObjectVariables.Find(v => v.Name == name) ?? new FsmObject(name);
		}
	}
}
