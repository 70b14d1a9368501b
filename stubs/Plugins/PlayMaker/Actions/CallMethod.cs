// Stand-in for PlayMaker's CallMethod action: calls a method on a behaviour, parameters taken from variables.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Call a method in a behaviour.")]
	public class CallMethod : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The behaviour whose method is called.")]
		public FsmObject behaviour;

		[RequiredField]
		[Tooltip("Name of the method; it is found by name and parameter count.")]
		public FsmString methodName;

		[Tooltip("The method's parameters, in order.")]
		public FsmVar[] parameters;

		[UIHint(UIHint.Variable)]
		[Tooltip("Store the method's result in a variable.")]
		public FsmVar storeResult;

		public bool everyFrame;

		public override void Reset()
		{
			behaviour = null;
			methodName = null;
			parameters = null;
			storeResult = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoMethodCall();
			if (!everyFrame) Finish();
		}

		public override void OnUpdate()
		{
			DoMethodCall();
		}

		void DoMethodCall()
		{
			UnityEngine.Object target = behaviour.Value;
			if (target == null) {
				Debug.LogError("CallMethod: no behaviour for " + methodName.Value);
				return;
			}
			int count = parameters == null ? 0 : parameters.Length;
			var args = new object[count];
			for (int i = 0; i < count; i++) args[i] = parameters[i].NamedVar.RawValue;
			MethodInfo method = null;
			// The first public instance method with this name and parameter count is taken,
			// whatever its parameter types are; PlayMaker's own CallMethod also matches the
			// parameter types.
			foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)) {
				if (m.Name == methodName.Value && m.GetParameters().Length == count) {
					method = m;
					break;
				}
			}
			if (method == null) {
				Debug.LogError("CallMethod: " + target.GetType().Name + " has no method " + methodName.Value + " with " + count + " parameter(s)");
				return;
			}
			object result;
			try {
				result = method.Invoke(target, args);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			if (storeResult != null && storeResult.NamedVar != null && !storeResult.NamedVar.IsNone)
				storeResult.NamedVar.RawValue = result;
		}
	}
}
