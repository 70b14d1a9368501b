using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;

namespace Syvebex.Common
{
	/// <summary>
	/// Binary serialiser following Unity's field rules: public or [SerializeField] instance fields
	/// that are not [NonSerialized] or readonly, base class fields first. Each value is written as
	/// its TypeCode byte; Empty is null, String is a length-prefixed string, and Object is followed
	/// by the type's assembly-qualified name and then an enum's value, an array's or List's length
	/// and elements, or the fields. So the reader gets back the saved type, whatever T it is asked
	/// for.
	/// </summary>
	public static class Serializer
	{
		private static int retentions;
		/// <summary>
		/// Serialised fields per type. Guarded by its own lock, as SaveLoad serialises on its worker
		/// thread.
		/// </summary>
		private static Dictionary<Type, FieldInfo[]> fieldCache;

		private static bool initialised => retentions > 0;

		/// <summary>
		/// Reference counted like SaveLoad: each Retain needs a matching Release, and only the first
		/// Retain initialises.
		/// </summary>
		public static void Retain(bool silent = false)
		{
			if (retentions++ > 0)
				return;

			fieldCache = new Dictionary<Type, FieldInfo[]>();

			if (!silent) Debug.Log("Serializer initialised.");
		}

		public static void Release(bool silent = false)
		{
			if (retentions == 0)
			{
				Debug.LogError("Serializer over-released!");
				return;
			}

			if (--retentions > 0)
				return;

			fieldCache = null;

			if (!silent) Debug.Log("Serializer cleaned up.");
		}

		public static void SerializeToWriter(object dataObject, BinaryWriter writer, bool log = false)
		{
			ValidateUsage();

			WriteValue(writer, dataObject);

			if (log) Debug.LogFormat("Serializer wrote {0}.", dataObject != null ? dataObject.GetType().FullName : "null");
		}

		/// <summary>
		/// Throws InvalidCastException when the saved object is not a T.
		/// </summary>
		public static T DeserialiseFromReader<T>(BinaryReader reader, bool log = false)
		{
			ValidateUsage();

			object dataObject = ReadValue(reader);

			if (log) Debug.LogFormat("Serializer read {0}.", dataObject != null ? dataObject.GetType().FullName : "null");

			return (T)dataObject;
		}

		private static void ValidateUsage()
		{
			if (!initialised)
				throw new InvalidOperationException("Serializer must be initialised before use.");
		}

		private static void WriteValue(BinaryWriter writer, object value)
		{
			if (value == null)
			{
				writer.Write((byte)TypeCode.Empty);
				return;
			}

			Type type = value.GetType();
			TypeCode code = Type.GetTypeCode(type);

			// An enum's TypeCode is its underlying type's, so only an exact match is a coded value.
			if (code.GetCodedType() == type)
			{
				writer.Write((byte)code);
				if (code == TypeCode.String)
					writer.Write((string)value);
				else
					writer.TryWrite(code, new primitive(value, code));
				return;
			}

			writer.Write((byte)TypeCode.Object);
			writer.Write(type.AssemblyQualifiedName);

			if (type.IsEnum)
			{
				writer.TryWrite(code, new primitive(value, code));
			}
			else if (type.IsArray)
			{
				if (type.GetArrayRank() != 1)
					throw new NotSupportedException("Serializer cannot write multidimensional array " + type);

				var array = (Array)value;
				writer.Write(array.Length);
				foreach (object element in array)
					WriteValue(writer, element);
			}
			else if (IsList(type))
			{
				var list = (IList)value;
				writer.Write(list.Count);
				foreach (object element in list)
					WriteValue(writer, element);
			}
			else
			{
				var receiver = value as ISerializationCallbackReceiver;
				if (receiver != null)
					receiver.OnBeforeSerialize();

				foreach (FieldInfo field in GetFields(type))
					WriteValue(writer, field.GetValue(value));
			}
		}

		private static object ReadValue(BinaryReader reader)
		{
			var code = (TypeCode)reader.ReadByte();

			switch (code)
			{
				case TypeCode.Empty:
					return null;
				case TypeCode.String:
					return reader.ReadString();
				case TypeCode.Object:
					return ReadObject(reader);
			}

			primitive pr = default(primitive);
			if (!reader.TryRead(code, ref pr))
				throw new FormatException("Serializer read unknown type code " + (int)code);
			return pr.Get(code);
		}

		private static object ReadObject(BinaryReader reader)
		{
			Type type = Type.GetType(reader.ReadString(), true);

			if (type.IsEnum)
			{
				TypeCode code = Type.GetTypeCode(type);
				primitive pr = default(primitive);
				reader.TryRead(code, ref pr);
				return Enum.ToObject(type, pr.Get(code));
			}

			if (type.IsArray)
			{
				var array = Array.CreateInstance(type.GetElementType(), reader.ReadInt32());
				for (int i = 0; i < array.Length; i++)
					array.SetValue(ReadValue(reader), i);
				return array;
			}

			if (IsList(type))
			{
				int count = reader.ReadInt32();
				var list = (IList)Activator.CreateInstance(type, count);
				while (--count >= 0)
					list.Add(ReadValue(reader));
				return list;
			}

			// Like Unity, run the default constructor where there is one, so unsaved fields keep
			// their initialisers.
			object obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: FormatterServices.GetUninitializedObject(type);

			// Structs are set through this one box, which is what gets returned.
			foreach (FieldInfo field in GetFields(type))
				field.SetValue(obj, ReadValue(reader));

			var receiver = obj as ISerializationCallbackReceiver;
			if (receiver != null)
				receiver.OnAfterDeserialize();

			return obj;
		}

		private static bool IsList(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}

		private static FieldInfo[] GetFields(Type type)
		{
			lock (fieldCache)
			{
				FieldInfo[] fields;
				if (fieldCache.TryGetValue(type, out fields))
					return fields;

				var found = new List<FieldInfo>();
				// Base classes first, as each level's private fields are only seen on that level.
				var hierarchy = new Stack<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
					hierarchy.Push(t);

				foreach (Type t in hierarchy)
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (field.IsNotSerialized || field.IsInitOnly)
							continue;
						if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
							found.Add(field);
					}

				fields = found.ToArray();
				fieldCache[type] = fields;
				return fields;
			}
		}
	}
}
