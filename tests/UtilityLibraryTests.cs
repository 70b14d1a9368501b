// J22: the Syvebex utility library and the animated values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syvebex;
using Syvebex.Common;
using UnityEngine;
using Xunit;

/// <summary>
/// Exercises the library's value types, collection helpers, scene helpers and animated values as
/// independent xUnit facts, each building its own inputs and asserting the results. The primitive
/// test writes every value through one BinaryWriter, rewinds the shared MemoryStream and reads the
/// values back in the same type-code order. The lazy-set tests build their sets over the iterator
/// helpers Items and WithSetup, so changes made to the source list afterwards show up on the next
/// enumeration. The animation tests pass explicit time slices to Update, and the traced numbers
/// depend on those slices adding up.
/// </summary>
public class UtilityLibraryTests
{
	/// <summary>
	/// Empty components that act only as distinct markers for the ancestry lookups.
	/// </summary>
	public class MarkA : MonoBehaviour {}
	public class MarkB : MonoBehaviour {}

	/// <summary>
	/// Yields the list lazily, so each enumeration sees the list's current contents rather than a
	/// snapshot.
	/// </summary>
	static IEnumerable<int> Items(List<int> list)
	{
		foreach (var x in list) yield return x;
	}

	/// <summary>
	/// Counts each run of its setup step in runs[0] and yields -1 before the items; the prestep
	/// test expects that -1 to be left out of the set.
	/// </summary>
	static IEnumerable<int> WithSetup(List<int> list, int[] runs)
	{
		runs[0]++;
		yield return -1;
		foreach (var x in list) yield return x;
	}

	[Fact]
	public void Primitives_RoundTripThroughBinaryByTypeCode()
	{
		// Each value sits at an extreme of its width or sign, so a wrong width or sign extension
		// would fail the round trip.
		var values = new object[] { true, 'Ω', (byte)200, (ushort)60000, uint.MaxValue, ulong.MaxValue, (sbyte)-5,
			(short)-300, int.MinValue, long.MinValue, 1.5f, -2.25, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		foreach (var v in values) {
			var code = Convert.GetTypeCode(v);
			Assert.Equal(v.GetType(), code.GetCodedType());
			Assert.True(writer.TryWrite(code, new primitive(v)));
		}
		// A long value cannot be written under the String code, so TryWrite reports false.
		Assert.False(writer.TryWrite(TypeCode.String, 1L.ToPrim()));
		writer.Flush();
		// Recording the written length lets the read loop be checked to consume exactly the bytes
		// written.
		var before = stream.Length;

		stream.Position = 0;
		var reader = new BinaryReader(stream);
		foreach (var v in values) {
			var code = Convert.GetTypeCode(v);
			var pr = default(primitive);
			Assert.True(reader.TryRead(code, ref pr));
			Assert.Equal(v, pr.Get(code));
			Assert.Equal(v, new oprimitive(v).Get());
		}
		Assert.Equal(before, stream.Position);
		Assert.Equal(DateTimeKind.Utc, ((DateTime)new primitive(new DateTime(1, DateTimeKind.Utc))).Kind);

		var kept = 7L.ToPrim();
		// A failed read must leave the ref value as it was, so kept still holds 7.
		Assert.False(reader.TryRead(TypeCode.Object, ref kept));
		Assert.Equal(7L, (long)kept);
		Assert.Null(TypeCode.Object.GetCodedType());
		Assert.Null(TypeCode.Decimal.GetCodedType());
		Assert.Equal(typeof(string), TypeCode.String.GetCodedType());
	}

	[Fact]
	public void Primitive_ReinterpretsAndComparesRawBits()
	{
		// The bits of 1.0f, 0x3F800000, read back as an int.
		Assert.Equal(1065353216, (int)(primitive)1.0f);
		primitive p = 0x0102030405060708L;
		// byte_0 is the low byte 0x08 and int_1 the upper 32 bits, which shows a little-endian
		// layout.
		Assert.Equal(8, p.byte_0);
		Assert.Equal(0x01020304, p.int_1);
		// Equality compares raw bits, so +0.0 and -0.0 differ while NaN equals NaN.
		Assert.True((primitive)0.0 != (primitive)(-0.0));
		Assert.True((primitive)double.NaN == (primitive)double.NaN);
		// 1 and 1u have the same bits, so they compare equal and hash alike.
		Assert.True((primitive)1 == (primitive)1u);
		Assert.Equal(((primitive)1).GetHashCode(), ((primitive)1u).GetHashCode());

		Assert.Equal("FF", ((primitive)255).ToString(TypeCode.Int32, "X"));
		// The "X" format is not applied to a Boolean; its plain text comes back instead.
		Assert.Equal(true.ToString(), ((primitive)true).ToString(TypeCode.Boolean, "X"));
		Assert.Null(p.ToString(TypeCode.String));
		Assert.Null(p.Get(TypeCode.Object));

		// A boxed int given the Int64 code throws rather than converting.
		Assert.Throws<InvalidCastException>(() => new primitive((object)1, TypeCode.Int64));
		// A string or null object yields zero bits.
		Assert.Equal(0L, (long)new primitive("text"));
		Assert.Equal(0L, (long)new primitive((object)null));
	}

	[Fact]
	public void Oprimitive_TagsValuesStringsAndObjects()
	{
		oprimitive n = 42;
		Assert.Equal(TypeCode.Int32, n.type);
		Assert.Null(n.obj);
		Assert.Equal("42", (string)n);
		Assert.True(n == (oprimitive)42);
		// 42 and 42L differ because their type tags differ, even though their bits match.
		Assert.True(n != (oprimitive)42L);

		oprimitive s = "abc";
		Assert.Equal(TypeCode.String, s.type);
		// A string cast to int gives its length, 3 for "abc".
		Assert.Equal(3, (int)s);
		Assert.Equal("abc", (string)s);
		Assert.Same(s.obj, s.Get());
		// Equal strings built apart compare by value, as Equals and the hash do.
		oprimitive built = new string(new[] { 'a', 'b', 'c' });
		Assert.True(s == built && !(s != built));
		Assert.Equal(s.GetHashCode(), built.GetHashCode());

		// A null string is tagged Empty rather than String.
		var none = new oprimitive((string)null);
		Assert.Equal(TypeCode.Empty, none.type);
		Assert.Null(none.Get());

		var list = new List<int>();
		var o = new oprimitive((object)list);
		Assert.Equal(TypeCode.Object, o.type);
		Assert.Same(list, o.Get());
		// An object payload hashes as the object itself.
		Assert.Equal(list.GetHashCode(), o.GetHashCode());
	}

	[Fact]
	public void Wrapper_CopiesShareOneValue()
	{
		var w = Wrapper.Around(5);
		var copy = w;
		// Both variables refer to one wrapper, so writing through copy changes the value read from
		// w.
		copy.val = 7;
		Assert.Equal(7, (int)w);
		Assert.Equal("null", Wrapper.Around<string>().ToString());
		// Casting a null wrapper to its value throws NullReferenceException.
		Assert.Throws<NullReferenceException>(() => (int)(Wrapper<int>)null);
	}

	[Fact]
	public void ArrayX_ContainsDuplicatesAndShuffle()
	{
		Assert.True(ArrayX.IsNullOrEmpty(null));
		Assert.True(ArrayX.IsNullOrEmpty(new int[0]));
		Assert.False(ArrayX.IsNullOrEmpty(new[] { 0 }));

		var arr = new[] { "a", "b", null };
		Assert.True(ArrayX.Contains(arr, "a"));
		Assert.True(ArrayX.Contains(arr, null));
		Assert.False(ArrayX.Contains(arr, "c"));
		// A null array throws instead of returning false.
		Assert.Throws<NullReferenceException>(() => ArrayX.Contains(null, 1));

		Assert.True(new[] { 1, 2, 1 }.HasDuplicates());
		// Two nulls count as duplicates.
		Assert.True(new string[] { null, null }.HasDuplicates());
		Assert.False(new[] { 1, 2, 3 }.HasDuplicates());
		Assert.False(new[] { 1 }.HasDuplicates());

		var shuffled = Enumerable.Range(0, 10).ToArray();
		shuffled.Shuffle();
		// Shuffling permutes in place, so sorting gives back 0..9.
		Assert.Equal(Enumerable.Range(0, 10), shuffled.OrderBy(x => x));
		// An element may keep its place: two elements come out in both orders.
		var orders = Enumerable.Range(0, 50).Select(_ => { var pair = new[] { 0, 1 }; pair.Shuffle(); return pair[0]; });
		Assert.Equal(new[] { 0, 1 }, orders.Distinct().OrderBy(x => x));
	}

	[Fact]
	public void DynamicSet_FiltersTheLiveSourceAndReusesItsFrame()
	{
		var list = new List<int> { 1, 2, 3, 4, 5, 6 };
		var set = Items(list).ToSet(x => x % 2 == 0);
		Assert.Equal(new[] { 2, 4, 6 }, set);
		list.Remove(2);
		list.Add(8);
		// After 2 is removed and 8 added, the even filter yields 4, 6, 8.
		Assert.Equal(new[] { 4, 6, 8 }, set);
		Assert.Equal(4, set.First());
		// First() stops early, yet the next full enumeration still starts from the beginning.
		Assert.Equal(new[] { 4, 6, 8 }, set);

		IEnumerator<int> first, second;
		using (first = ((IEnumerable<int>)set).GetEnumerator()) first.MoveNext();
		using (second = ((IEnumerable<int>)set).GetEnumerator()) {}
		// Disposing hands the enumerator back, so the next GetEnumerator returns the same
		// instance.
		Assert.Same(first, second);

		Assert.Equal(list, Items(list).ToSet());
	}

	[Fact]
	public void DynamicSet_PrestepRunsTheSetupOnce()
	{
		var runs = new int[1];
		var list = new List<int> { 1, 2 };
		// With prestep, the setup runs once across both enumerations, and its -1 never appears.
		var set = WithSetup(list, runs).ToSet(prestep: true);
		Assert.Equal(list, set);
		Assert.Equal(list, set);
		Assert.Equal(1, runs[0]);
	}

	[Fact]
	public void DynamicSet_CapLimitsOpenEnumerations()
	{
		var list = new List<int> { 1, 2, 3 };
		var twice = Items(list).ToSet(cap: 2);
		// A cap of 2 allows two enumerations open at once, so the nested query gives 3 × 3 = 9
		// products.
		Assert.Equal(9, (from a in twice from b in twice select a * b).Count());

		var once = Items(list).ToSet();
		// The default cap allows only one open enumeration, so the nested one throws; the set
		// still enumerates fully afterwards.
		Assert.Throws<NullReferenceException>(() => (from a in once from b in once select a * b).Count());
		Assert.Equal(list, once);
		Assert.Throws<NullReferenceException>(() => list.ToSet().ToArray());
	}

	[Fact]
	public void DynamicFilteredSet_ParameterChangesTheSameInstance()
	{
		var set = Items(new List<int> { 1, 2, 3, 4, 5, 6 }).ToSet<int, int>((x, min) => x > min);
		// `|` sets the parameter on the same instance and returns it; a min of 3 keeps 4, 5, 6.
		Assert.Same(set, set | 3);
		Assert.Equal(new[] { 4, 5, 6 }, set);
		using (var e = ((IEnumerable<int>)(set | 0)).GetEnumerator()) {
			Assert.True(e.MoveNext());
			Assert.Equal(1, e.Current);
			// The new min applies to the items not yet read: after 1, a min of 4 skips 2 to 4 and
			// gives 5.
			set = set | 4;
			Assert.True(e.MoveNext());
			Assert.Equal(5, e.Current);
		}
	}

	[Fact]
	public void SerialisableHashSet_DeserialiseReplacesContents()
	{
		var set = new SerialisableHashSet<int>(new[] { 1, 2 });
		set.OnBeforeSerialize();
		set.Add(3);
		// The contents captured before serialising replace the live set, so the 3 added afterwards
		// is dropped.
		set.OnAfterDeserialize();
		Assert.Equal(new[] { 1, 2 }, set.OrderBy(x => x));
	}

	[Fact]
	public void SceneX_AncestryHelpers()
	{
		var root = new GameObject("root");
		var mid = new GameObject("mid");
		var leaf = new GameObject("leaf");
		mid.transform.SetParent(root.transform);
		leaf.transform.SetParent(mid.transform);
		var rootA = root.AddComponent<MarkA>();
		var midB = mid.AddComponent<MarkB>();
		var leafA = leaf.AddComponent<MarkA>();

		Assert.True(root.transform.IsAncestorOf(leafA));
		// The transform on root reports leafA as a descendant, but the MarkA on root does not, and
		// a transform is not its own ancestor.
		Assert.False(rootA.IsAncestorOf(leafA));
		Assert.False(leaf.transform.IsAncestorOf(leafA));
		Assert.False(leaf.transform.IsAncestorOf(root.transform));

		MarkA a;
		MarkB b;
		// With false the search starts above the leaf, so mid's MarkB is returned and also set in
		// b.
		Assert.Same(midB, leafA.GetClosestInAncestry(out a, out b, false));
		Assert.Same(midB, b);
		Assert.Same(leafA, leafA.GetClosestInAncestry(out a, out b, true));
		Assert.Same(leafA, a);
		var midA = mid.AddComponent<MarkA>();
		// Once mid holds both markers, the MarkA is returned.
		Assert.Same(midA, leafA.GetClosestInAncestry(out a, out b, false));
		// Nothing above root matches, so the result and both outs are null.
		Assert.Null(rootA.GetClosestInAncestry(out a, out b, false));
		Assert.Null(a);
		Assert.Null(b);
	}

	[Fact]
	public void AnimFloat_DelayThenTimeThenHolds()
	{
		var f = new AnimFloat(0f);
		// One second of delay, then two seconds of motion: at 1.5 s the value is 0.5 s into the
		// motion, 10 × 0.25 = 2.5, and at 3 s it reaches 10 and holds.
		f.AnimateTo(10f, 2f, 1f);
		Assert.Equal(0f, f.Update(0.5f));
		Assert.Equal(2.5f, f.Update(1f));
		Assert.Equal(10f, f.Update(1.5f));
		Assert.Equal(10f, f.Update(1f));

		f.AnimateTo(20f, 1f);
		// 10 to 20 over one second: at half a second the value is 15.
		Assert.Equal(15f, f.Update(0.5f));
		// A zero-time animation sets vCurrent at once.
		f.AnimateTo(3f, 0f);
		Assert.Equal(3f, f.vCurrent);
		Assert.Equal(3f, f.Update(0.1f));
		f.AnimateTo(7f);
		Assert.Equal(7f, f.Update(1f));
	}

	// Zero-time animations end on the first Update() whatever Time.deltaTime is.
	[Fact]
	public void AnimValue_OnCompleteRunsOnceFromUpdateAndMayChain()
	{
		var f = new AnimFloat(0f);
		var calls = 0;
		// The first completion chains a second zero-time animation; later completions only count.
		f.OnComplete = () => { if (++calls == 1) f.AnimateTo(5f, 0f); };
		f.AnimateTo(10f, 0f);
		// AnimateTo does not run OnComplete; only Update does.
		Assert.Equal(0, calls);
		f.Update();
		Assert.Equal(1, calls);
		Assert.Equal(5f, f.Update());
		Assert.Equal(2, calls);
		f.Update();
		f.AnimateTo(1f);
		// This completion leaves the count at 2.
		Assert.Equal(1f, f.Update());
		Assert.Equal(2, calls);
	}

	[Fact]
	public void AnimValues_EaseAndOnlyLerpTypesClamp()
	{
		var f = new AnimFloat(0f) { Interpolate = AnimValue<float>.SmoothStep };
		f.AnimateTo(10f, 4f);
		// SmoothStep at t = 0.25 gives 3t² − 2t³ = 0.15625, times 10 = 1.5625; at t = 0.5 it gives
		// 0.5, so the value is 5.
		Assert.Equal(1.5625f, f.Update(1f));
		Assert.Equal(5f, f.Update(1f));

		Func<float, float> over = t => 2f * t;
		var g = new AnimFloat(0f) { Interpolate = over };
		g.AnimateTo(10f, 1f);
		// The float value is not clamped, so an ease of 2 overshoots to 20.
		Assert.Equal(20f, g.Update(1f));
		var v = new AnimVec3(Vector3.zero) { Interpolate = over };
		v.AnimateTo(Vector3.one, 1f);
		// Vector and colour values stop at the target even though over gives 2, as Unity's Lerp
		// clamps t to 0..1.
		Assert.Equal(Vector3.one, v.Update(1f));
		var c = new AnimColor(Color.red) { Interpolate = over };
		c.AnimateTo(Color.blue, 1f);
		Assert.Equal(Color.blue, c.Update(1f));
	}
}
