/*
 * A ScriptableObject base that keeps a serialized, inspector-read-only resource path and
 * overridable validation hooks.
 */
using System;
using UnityEngine;

[Serializable] public class ScriptableResource : ScriptableObject
{
	[ReadOnly, SerializeField] string _resourcePath;
	public string resourcePath => _resourcePath;

	protected virtual bool requiresResourceFolder => true;

	protected virtual void OnValidate()
	{

	}
}
