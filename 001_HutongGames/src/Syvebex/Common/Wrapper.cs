/*
 * Two value holders. Wrapper<T> keeps any value inside a serializable reference object and offers
 * an explicit cast back to T. primitive is an 8-byte union whose fields overlap, so the same bits
 * can be written as one numeric type and read back as another or as single bytes. Implicit
 * conversions in both directions let it stand in for the numeric types, bool, char, DateTime and
 * pointer-sized integers. Its TypeCode-driven members store, read, print and map a value whose
 * type is known only at run time.
 */
using System.Runtime.InteropServices;
using System;

namespace Syvebex.Common
{
    public static class Wrapper
    {
        /// <summary>
        /// Generic factory, so T is inferred from the argument; with no argument the wrapper holds
        /// default(T).
        /// </summary>
        public static Wrapper<T> Around<T>(T valIn = default(T))
        {
            return new Wrapper<T>(valIn);
        }
    }

    [Serializable]
    public class Wrapper<T>
    {
        /// <summary>
        /// Public field on a shared reference object, so a change made through one reference to the
        /// wrapper is seen through all of them.
        /// </summary>
        public T val;

        public Wrapper(T valIn)
        {
            val = valIn;
        }

        /// <summary>
        /// Explicit cast back to the wrapped value; a null wrapper throws on the field access.
        /// </summary>
        public static explicit operator T (Wrapper<T> wrapper)
        {
            return wrapper.val;
        }

        public override string ToString()
        {
            // A null value prints as the text null instead of throwing.
            return val != null ? val.ToString() : "null";
        }
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct primitive
    {
        /// <summary>
        /// These views all start at offset 0, so reading a wider one than was written also returns
        /// the bytes beyond the written width, which the constructors zero first.
        /// </summary>
        [FieldOffset(0)] public readonly bool @bool;
        [FieldOffset(0)] public readonly char @char;
        [FieldOffset(0)] public readonly byte @byte;
        [FieldOffset(0)] public readonly ushort @ushort;
        [FieldOffset(0)] public readonly uint @uint;
        [FieldOffset(0)] public readonly ulong @ulong;
        [FieldOffset(0)] public readonly sbyte @sbyte;
        [FieldOffset(0)] public readonly short @short;
        [FieldOffset(0)] public readonly int @int;
        [FieldOffset(0)] public readonly long @long;
        [FieldOffset(0)] public readonly float @float;
        [FieldOffset(0)] public readonly double @double;
        
        /// <summary>
        /// One view for each of the eight bytes; bool_n reads byte n as a bool.
        /// </summary>
        [FieldOffset(0)] public readonly bool bool_0;
        [FieldOffset(1)] public readonly bool bool_1;
        [FieldOffset(2)] public readonly bool bool_2;
        [FieldOffset(3)] public readonly bool bool_3;
        [FieldOffset(4)] public readonly bool bool_4;
        [FieldOffset(5)] public readonly bool bool_5;
        [FieldOffset(6)] public readonly bool bool_6;
        [FieldOffset(7)] public readonly bool bool_7;

        [FieldOffset(0)] public readonly byte byte_0;
        [FieldOffset(1)] public readonly byte byte_1;
        [FieldOffset(2)] public readonly byte byte_2;
        [FieldOffset(3)] public readonly byte byte_3;
        [FieldOffset(4)] public readonly byte byte_4;
        [FieldOffset(5)] public readonly byte byte_5;
        [FieldOffset(6)] public readonly byte byte_6;
        [FieldOffset(7)] public readonly byte byte_7;

        /// <summary>
        /// The two 4-byte halves of the 8 bytes, viewed as integers and as floats.
        /// </summary>
        [FieldOffset(0)] public readonly int int_0;
        [FieldOffset(4)] public readonly int int_1;

        [FieldOffset(0)] public readonly float float_0;
        [FieldOffset(4)] public readonly float float_1;

        public primitive(bool val)
            : this()
        {
            this.@bool = val;
        }
        public primitive(char val)
            : this()
        {
            this.@char = val;
        }
        public primitive(byte val)
            : this()
        {
            this.@byte = val;
        }
        public primitive(ushort val)
            : this()
        {
            this.@ushort = val;
        }
        public primitive(uint val)
            : this()
        {
            this.@uint = val;
        }
        public primitive(ulong val)
            : this()
        {
            this.@ulong = val;
        }
        public primitive(sbyte val)
            : this()
        {
            this.@sbyte = val;
        }
        public primitive(short val)
            : this()
        {
            this.@short = val;
        }
        public primitive(int val)
            : this()
        {
            this.@int = val;
        }
        public primitive(long val)
            : this()
        {
            this.@long = val;
        }
        public primitive(float val)
            : this()
        {
            this.@float = val;
        }
        public primitive(double val)
            : this()
        {
            this.@double = val;
        }
        public primitive(DateTime val)
            : this()
        {
            // Stored through ToBinary, so reading it back with FromBinary restores the ticks
            // together with the Kind.
            this.@long = val.ToBinary();
        }
        public primitive(IntPtr val)
            : this()
        {
            // Writes only as many bytes as a pointer takes, 4 or 8; the rest stay 0.
            if (IntPtr.Size == sizeof(int))
                this.@int = val.ToInt32();
            else
                this.@long = val.ToInt64();
        }
        public primitive(UIntPtr val)
            : this()
        {
            if (UIntPtr.Size == sizeof(uint))
                this.@uint = val.ToUInt32();
            else
                this.@ulong = val.ToUInt64();
        }
        /// <summary>
        /// Convert.GetTypeCode of a null reference is Empty, which matches no case below, so a null
        /// object leaves all 8 bytes 0.
        /// </summary>
        public primitive(object obj)
            : this(obj, Convert.GetTypeCode(obj))
        { }

        public primitive(object obj, TypeCode code)
            : this()
        {
            // Each case unboxes to exactly the named type; codes not listed, such as String or
            // Empty, leave every byte zero.
            switch (code)
            {
                case TypeCode.Boolean: this.@bool = (bool)obj; break;
                case TypeCode.Char: this.@char = (char)obj; break;
                case TypeCode.Byte: this.@byte = (byte)obj; break;
                case TypeCode.UInt16: this.@ushort = (ushort)obj; break;
                case TypeCode.UInt32: this.@uint = (uint)obj; break;
                case TypeCode.UInt64: this.@ulong = (ulong)obj; break;
                case TypeCode.SByte: this.@sbyte = (sbyte)obj; break;
                case TypeCode.Int16: this.@short = (short)obj; break;
                case TypeCode.Int32: this.@int = (int)obj; break;
                case TypeCode.Int64: this.@long = (long)obj; break;
                case TypeCode.Single: this.@float = (float)obj; break;
                case TypeCode.Double: this.@double = (double)obj; break;
                // Uses the same ToBinary encoding as the DateTime constructor.
                case TypeCode.DateTime: this.@long = ((DateTime)obj).ToBinary(); break;
            }
        }

        public static implicit operator primitive(bool val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(char val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(byte val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(ushort val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(uint val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(ulong val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(sbyte val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(short val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(int val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(long val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(float val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(double val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(DateTime val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(IntPtr val)
        {
            return new primitive(val);
        }
        public static implicit operator primitive(UIntPtr val)
        {
            return new primitive(val);
        }

        /// <summary>
        /// The reading conversions just return the matching overlapped field, so reading a type
        /// other than the one stored reinterprets the bits: a primitive made from 1.0f converts to
        /// int as 1065353216.
        /// </summary>
        public static implicit operator bool(primitive prim)
        {
            return prim.@bool;
        }
        public static implicit operator char(primitive prim)
        {
            return prim.@char;
        }
        public static implicit operator byte(primitive prim)
        {
            return prim.@byte;
        }
        public static implicit operator ushort(primitive prim)
        {
            return prim.@ushort;
        }
        public static implicit operator uint(primitive prim)
        {
            return prim.@uint;
        }
        public static implicit operator ulong(primitive prim)
        {
            return prim.@ulong;
        }
        public static implicit operator sbyte(primitive prim)
        {
            return prim.@sbyte;
        }
        public static implicit operator short(primitive prim)
        {
            return prim.@short;
        }
        public static implicit operator int(primitive prim)
        {
            return prim.@int;
        }
        public static implicit operator long(primitive prim)
        {
            return prim.@long;
        }
        public static implicit operator float(primitive prim)
        {
            return prim.@float;
        }
        public static implicit operator double(primitive prim)
        {
            return prim.@double;
        }
        /// <summary>
        /// Decodes the 8 bytes with FromBinary, matching the encoding used when a DateTime is
        /// stored.
        /// </summary>
        public static implicit operator DateTime(primitive prim)
        {
            return DateTime.FromBinary(prim.@long);
        }
        public static implicit operator IntPtr(primitive prim)
        {
            // Picks the 4-byte or 8-byte field to match the pointer size that the storing
            // constructor used.
            return IntPtr.Size == 4 ? new IntPtr(prim.@int) : new IntPtr(prim.@long);
        }
        public static implicit operator UIntPtr(primitive prim)
        {
            return UIntPtr.Size == 4 ? new UIntPtr(prim.@uint) : new UIntPtr(prim.@ulong);
        }

        /// <summary>
        /// Formats the field selected by code; Boolean and Char ignore format, and an unhandled
        /// code returns null.
        /// </summary>
        public string ToString(TypeCode code, string format = null)
        {
            switch (code)
            {
                case TypeCode.Boolean: return @bool.ToString();
                case TypeCode.Char: return @char.ToString();
                case TypeCode.Byte: return @byte.ToString(format);
                case TypeCode.UInt16: return @ushort.ToString(format);
                case TypeCode.UInt32: return @uint.ToString(format);
                case TypeCode.UInt64: return @ulong.ToString(format);
                case TypeCode.SByte: return @sbyte.ToString(format);
                case TypeCode.Int16: return @short.ToString(format);
                case TypeCode.Int32: return @int.ToString(format);
                case TypeCode.Int64: return @long.ToString(format);
                case TypeCode.Single: return @float.ToString(format);
                case TypeCode.Double: return @double.ToString(format);
                case TypeCode.DateTime: return DateTime.FromBinary(@long).ToString(format);
            }

            return null;
        }

        /// <summary>
        /// Boxes the field selected by code, so the result's runtime type follows code rather than
        /// whatever was stored; unhandled codes give null.
        /// </summary>
        public object Get(TypeCode code)
        {
            switch (code)
            {
                case TypeCode.Boolean: return @bool;
                case TypeCode.Char: return @char;
                case TypeCode.Byte: return @byte;
                case TypeCode.UInt16: return @ushort;
                case TypeCode.UInt32: return @uint;
                case TypeCode.UInt64: return @ulong;
                case TypeCode.SByte: return @sbyte;
                case TypeCode.Int16: return @short;
                case TypeCode.Int32: return @int;
                case TypeCode.Int64: return @long;
                case TypeCode.Single: return @float;
                case TypeCode.Double: return @double;
                case TypeCode.DateTime: return DateTime.FromBinary(@long);
            }

            return null;
        }

        public static bool operator ==(primitive left, primitive right)
        {
            // Equality compares all 8 bytes as one long, so two values are equal when their bits
            // match, whatever type each was stored as: (primitive)1.0f == (primitive)1065353216 is
            // true.
            return left.@long == right.@long;
        }
        public static bool operator !=(primitive left, primitive right)
        {
            return left.@long != right.@long;
        }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            // Hashes the same 8 bytes that == compares, so values equal under == share a hash.
            return @long.GetHashCode();
        }
    }

    public static class PrimitiveExtensions
    {
        /// <summary>
        /// Maps a TypeCode to its Type; String is mapped here although primitive cannot hold a
        /// string, and any other code returns null.
        /// </summary>
        public static System.Type GetCodedType(this TypeCode code)
        {
            switch (code)
            {
                case TypeCode.Boolean: return typeof(bool);
                case TypeCode.Char: return typeof(char);
                case TypeCode.Byte: return typeof(byte);
                case TypeCode.UInt16: return typeof(ushort);
                case TypeCode.UInt32: return typeof(uint);
                case TypeCode.UInt64: return typeof(ulong);
                case TypeCode.SByte: return typeof(sbyte);
                case TypeCode.Int16: return typeof(short);
                case TypeCode.Int32: return typeof(int);
                case TypeCode.Int64: return typeof(long);
                case TypeCode.Single: return typeof(float);
                case TypeCode.Double: return typeof(double);
                case TypeCode.DateTime: return typeof(DateTime);
                case TypeCode.String: return typeof(string);
            }

            return null;
        }
    }
}
