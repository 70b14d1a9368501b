// Stand-in for PlayMaker's action attributes (editor metadata only, for this project's actions).
using System;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Only seven categories are defined here; PlayMaker's enum has many more, such as Math and
	/// Logic.
	/// </summary>
	public enum ActionCategory
	{
		Animation,
		Audio,
		GameObject,
		GUI,
		Input,
		Physics,
		StateMachine
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category) { Category = category; }
		public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
		public string Category { get; private set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text) { Text = text; }
		public string Text { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute {}

	public enum UIHint
	{
		FsmBool,
		FsmFloat,
		Tag,
		Variable
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint) { Hint = hint; }
		public UIHint Hint { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute
	{
		public CheckForComponentAttribute(Type type) { Type = type; }
		public Type Type { get; private set; }
	}
}
