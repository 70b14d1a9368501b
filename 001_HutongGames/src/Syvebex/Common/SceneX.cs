/*
 * Defines two member-less marker attributes, a tagged value type that pairs a System.TypeCode with
 * a primitive payload and an optional object, BinaryWriter and BinaryReader extensions that move a
 * primitive by type code, and parent-chain helpers for Unity components. In oprimitive, the type
 * code fixed at construction decides how ToString, Get and hashing read the payload. Strings are
 * the exception: they keep their text in obj and only their length in prim. TryWrite and TryRead
 * take the type code from the caller, so a reader must pass the same code the writer used.
 */
using UnityEngine;

/// <summary>
/// Carries no data; it matters only to code that checks a field for it.
/// </summary>
public class
NonSceneAssetAttribute
: PropertyAttribute
{}

public class
ReadOnlyAttribute
: PropertyAttribute
{}

namespace Syvebex.Common
{
public struct
oprimitive
{
	/// <summary>
	/// Empty marks a null string or a null object; String and Object mean the value lives in obj.
	/// </summary>
	public readonly System.TypeCode	type;

	// base
	public readonly primitive		prim;
	/// <summary>
	/// Only the string and object constructors fill this; every typed value constructor leaves it
	/// null.
	/// </summary>
	public readonly object			obj;

	// struct ctor
	public				oprimitive(bool val) : this(System.TypeCode.Boolean,	val)	{}
	public				oprimitive(char val) : this(System.TypeCode.Char,		val)	{}
	public				oprimitive(byte val) : this(System.TypeCode.Byte,		val)	{}
	public				oprimitive(ushort val) : this(System.TypeCode.UInt16,	val)	{}
	public				oprimitive(uint val) : this(System.TypeCode.UInt32,		val)	{}
	public				oprimitive(ulong val) : this(System.TypeCode.UInt64,	val)	{}
	public				oprimitive(sbyte val) : this(System.TypeCode.SByte,		val)	{}
	public				oprimitive(short val) : this(System.TypeCode.Int16,		val)	{}
	public				oprimitive(int val) : this(System.TypeCode.Int32,		val)	{}
	public				oprimitive(long val) : this(System.TypeCode.Int64,		val)	{}
	public				oprimitive(float val) : this(System.TypeCode.Single,	val)	{}
	public				oprimitive(double val) : this(System.TypeCode.Double,	val)	{}
	public				oprimitive(System.DateTime val) : this(System.TypeCode.DateTime, val)	{}
	/// <summary>
	/// A null string gives type Empty and payload 0; otherwise prim holds the length, so "abc"
	/// yields String with prim 3 and obj pointing at the text.
	/// </summary>
	public				oprimitive(string str)
	{
		if (str != null)
		{
			type = System.TypeCode.String;
			prim = str.Length;
		}
		else
		{
			type = System.TypeCode.Empty;
			prim = 0;
		}
		obj	= str;
	}

	// base ctor
	public				oprimitive(System.TypeCode type, primitive prim)
	{
		this.type	= type;
		this.prim	= prim;
		this.obj	= null;
	}
	/// <summary>
	/// Convert.GetTypeCode returns Empty for null, so a null object takes the Empty branch in Get
	/// and ToString.
	/// </summary>
	public				oprimitive(object obj)
	{
		type		= System.Convert.GetTypeCode(obj);
		prim		= new primitive(obj);
		this.obj	= obj;
	}

	// implicit conversion for values
	public static implicit operator oprimitive(bool val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(char val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(byte val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(ushort val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(uint val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(ulong val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(sbyte val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(short val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(int val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(long val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(float val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(double val) 			{ return new oprimitive(val); }
	public static implicit operator oprimitive(System.DateTime val) { return new oprimitive(val); }
	/// <summary>
	/// Routing through the string constructor makes a null string become Empty rather than String.
	/// </summary>
	public static implicit operator oprimitive(string val) 			{ return new oprimitive(val != null ? val.ToString() : null); }

	// implicit conversion for primitive
	public static implicit operator bool(oprimitive sprim)				{ return sprim.prim.@bool; }
	public static implicit operator char(oprimitive sprim)				{ return sprim.prim.@char; }
	public static implicit operator byte(oprimitive sprim)				{ return sprim.prim.@byte; }
	public static implicit operator ushort(oprimitive sprim)			{ return sprim.prim.@ushort; }
	public static implicit operator uint(oprimitive sprim)				{ return sprim.prim.@uint; }
	public static implicit operator ulong(oprimitive sprim)				{ return sprim.prim.@ulong; }
	public static implicit operator sbyte(oprimitive sprim)				{ return sprim.prim.@sbyte; }
	public static implicit operator short(oprimitive sprim)				{ return sprim.prim.@short; }
	public static implicit operator int(oprimitive sprim)				{ return sprim.prim.@int; }
	public static implicit operator long(oprimitive sprim)				{ return sprim.prim.@long; }
	public static implicit operator float(oprimitive sprim)				{ return sprim.prim.@float; }
	public static implicit operator double(oprimitive sprim)			{ return sprim.prim.@double; }
	/// <summary>
	/// The payload's long field is decoded as DateTime binary form, matching DateTime being written
	/// and read as Int64 below.
	/// </summary>
	public static implicit operator System.DateTime(oprimitive sprim)	{ return System.DateTime.FromBinary(sprim.prim.@long); }
	public static implicit operator string(oprimitive sprim)			{ return sprim.ToString(); }

	/// <summary>
	/// For String the stored reference is returned; every other type, Empty included, is formatted
	/// by the payload using the stored type code.
	/// </summary>
	public override string ToString()
	{
		if (type == System.TypeCode.String)
			return (string)obj;
		return prim.ToString(type, null);
	}

	/// <summary>
	/// Value types come back boxed through the payload, so an Int32 entry returns a boxed int while
	/// a String entry returns obj unchanged.
	/// </summary>
	public object Get()
	{
		switch (type)
		{
			case System.TypeCode.String:
			case System.TypeCode.Object:
				return obj;
			case System.TypeCode.Empty:
				return null;
			default: // primitives
				return prim.Get(type);
		}
	}

	/// <summary>
	/// All three parts must match; obj is compared with object.Equals, so two strings with equal
	/// text are equal, and value entries compare by type and payload since both obj are null.
	/// </summary>
	public static bool		operator == (oprimitive left, oprimitive right)
	{
		if		(left.type != right.type)	return false;
		else if	(left.prim != right.prim)	return false;
		else if	(!Equals(left.obj, right.obj))	return false;
		return true;
	}
	public static bool		operator != (oprimitive left, oprimitive right)
	{
		if		(left.type != right.type)	return true;
		else if	(left.prim != right.prim)	return true;
		else if	(!Equals(left.obj, right.obj))	return true;
		return false;
	}
	/// <summary>
	/// This uses the default field-by-field struct comparison, not the == operator above.
	/// </summary>
	public override bool	Equals(object obj)	{ return base.Equals(obj); }
	/// <summary>
	/// Value kinds and Empty hash the payload's long field; String and Object hash obj, giving 0
	/// when it is null.
	/// </summary>
	public override int		GetHashCode()
	{
		return	(type != System.TypeCode.Object && type != System.TypeCode.String) ? prim.@long.GetHashCode() :
				(obj != null) ? obj.GetHashCode() : 0;
	}
}

public static class
Extensions
{
	/// <summary>
	/// Returns false and writes nothing for String, Object, Empty, Decimal and DBNull; DateTime
	/// goes out as the payload's long field.
	/// </summary>
	public static bool
	TryWrite(this System.IO.BinaryWriter writer, System.TypeCode code, primitive pr)
	{
		switch (code)
		{
			case System.TypeCode.Boolean:	writer.Write(pr.@bool);		return true;
			case System.TypeCode.Char:		writer.Write(pr.@char);		return true;
			case System.TypeCode.Byte:		writer.Write(pr.@byte);		return true;
			case System.TypeCode.UInt16:	writer.Write(pr.@ushort);	return true;
			case System.TypeCode.UInt32:	writer.Write(pr.@uint);		return true;
			case System.TypeCode.UInt64:	writer.Write(pr.@ulong);	return true;
			case System.TypeCode.SByte:		writer.Write(pr.@sbyte);	return true;
			case System.TypeCode.Int16:		writer.Write(pr.@short);	return true;
			case System.TypeCode.Int32:		writer.Write(pr.@int);		return true;
			case System.TypeCode.Int64:		writer.Write(pr.@long);		return true;
			case System.TypeCode.Single:	writer.Write(pr.@float);	return true;
			case System.TypeCode.Double:	writer.Write(pr.@double);	return true;
			case System.TypeCode.DateTime:	writer.Write(pr.@long);		return true;
		}
		return false;
	}

	/// <summary>
	/// Each case reads the same width its TryWrite case writes; when it returns false, pr is left
	/// untouched and nothing is consumed.
	/// </summary>
	public static bool
	TryRead(this System.IO.BinaryReader reader, System.TypeCode code, ref primitive pr)
	{
		switch (code)
		{
			case System.TypeCode.Boolean:	pr = reader.ReadBoolean();	return true;
			case System.TypeCode.Char:		pr = reader.ReadChar();		return true;
			case System.TypeCode.Byte:		pr = reader.ReadByte();		return true;
			case System.TypeCode.UInt16:	pr = reader.ReadUInt16();	return true;
			case System.TypeCode.UInt32:	pr = reader.ReadUInt32();	return true;
			case System.TypeCode.UInt64:	pr = reader.ReadUInt64();	return true;
			case System.TypeCode.SByte:		pr = reader.ReadSByte();	return true;
			case System.TypeCode.Int16:		pr = reader.ReadInt16();	return true;
			case System.TypeCode.Int32:		pr = reader.ReadInt32();	return true;
			case System.TypeCode.Int64:		pr = reader.ReadInt64();	return true;
			case System.TypeCode.Single:	pr = reader.ReadSingle();	return true;
			case System.TypeCode.Double:	pr = reader.ReadDouble();	return true;
			case System.TypeCode.DateTime:	pr = reader.ReadInt64();	return true;
		}
		return false;
	}

	public static primitive
	ToPrim(this long val) { return new primitive(val); }
}

public static class
SceneX
{
	/// <summary>
	/// The walk starts at c's parent, so c is never its own ancestor, and matching is by reference
	/// against each Transform, so it can only succeed when a is itself a Transform.
	/// </summary>
	public static bool
	IsAncestorOf(this Component a, Component c)
	{
		for (Transform closest = c.transform.parent; !ReferenceEquals(closest, null); closest = closest.parent)
		{
			if (ReferenceEquals(closest, a))
				return true;
		}
		return false;
	}

	/// <summary>
	/// At each level TA is tried before TB, so a TA on the same object wins; the first hit is
	/// returned, otherwise null once the root is passed.
	/// </summary>
	public static Component
	GetClosestInAncestry<TA, TB>(this Component c, out TA aa, out TB ab, bool includeSelf)
	where TA : Component
	where TB : Component
	{
		aa = null;
		ab = null;
		// With includeSelf the search begins at c's own transform; Unity's != stops the loop after
		// the root.
		for (Transform closest = includeSelf ? c.transform : c.transform.parent; closest != null; closest = closest.parent)
		{
			aa = closest.GetComponent<TA>();
			if (!ReferenceEquals(aa, null))
				return aa;

			ab = closest.GetComponent<TB>();
			if (!ReferenceEquals(ab, null))
				return ab;
		}
		return null;
	}

	/// <summary>
	/// localPosition is a Vector3 struct returned by value, so the whole vector must be reassigned
	/// for the change to take effect.
	/// </summary>
	public static void SetLocalPosY(this Transform xform, float y)
	{
		xform.localPosition = VectorX.RepY(xform.localPosition, y);
	}
}
}
