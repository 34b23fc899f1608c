/*
 * Pairs a key with an optional modifier name and gives value equality over both fields, so
 * combinations can be compared with == and used as hash keys.
 */
using System;
using UnityEngine;

public class KeyCombination : IEquatable<KeyCombination> {
	public KeyCode key;
	public string mod;

	public KeyCombination (KeyCode k, string m) {
		key = k;
		mod = m;
	}

	public KeyCombination (KeyCode k) {
		key = k;
	}

	public KeyCombination () { }

	public bool Equals (KeyCombination other) {
		if (other is null) return false;
		return key == other.key && mod == other.mod;
	}

	public override int GetHashCode () {
		// A null mod adds 0, so (K, null) hashes the same as the key alone.
		return key.GetHashCode() + ((mod != null ? mod.GetHashCode() : 0) * 3739);
	}

	public override bool Equals (object obj) {
		return Equals(obj as KeyCombination);
	}

	public static bool operator == (KeyCombination one, KeyCombination two) {
		// Two nulls compare equal and a null never equals a combination, so == never dereferences
		// null.
		if (one is null || two is null) return System.Object.Equals(one, two);
		return one.Equals(two);
	}

	public static bool operator != (KeyCombination one, KeyCombination two) {
		return !(one == two);
	}

	public override string ToString () {
		if (mod == null) return Utility.GetUppercaseFirst(key.ToString().ToLowerInvariant());
		return Utility.GetUppercaseFirst(mod.ToLowerInvariant()) + " + " + Utility.GetUppercaseFirst(key.ToString().ToLowerInvariant());
	}
}
