/*
 * Holds a three-part version as integers, parses it from dotted text, orders versions part by part
 * and converts to a string or System.Version where one is wanted. Equality and the comparison
 * operators all go through CompareTo, so two versions are equal exactly when all three parts
 * match.
 */
using System;
using UnityEngine;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// The app's version, major.minor.patch ("1.1.3"). Compares part by part and turns into its string where one is taken
	/// (PlayerPrefs keeps the last logged in version as that string).
	/// </summary>
	[Serializable]
	public class Version : IComparable<Version>
	{
		[SerializeField] private int major;
		[SerializeField] private int minor;
		[SerializeField] private int patch;

		public Version(int major, int minor, int patch)
		{
			this.major = major;
			this.minor = minor;
			this.patch = patch;
		}

		/// <summary>Parts missing from the text, or not numbers, count as 0.</summary>
		public Version(string version)
		{
			// For example "1.2" gives 1.2.0 and "1.x.3" gives 1.0.3; parts after the third are
			// ignored.
			string[] parts = string.IsNullOrEmpty(version) ? new string[0] : version.Split('.');
			major = GetPart(parts, 0);
			minor = GetPart(parts, 1);
			patch = GetPart(parts, 2);
		}

		private static int GetPart(string[] parts, int index)
		{
			int value;
			return index < parts.Length && int.TryParse(parts[index], out value) ? value : 0;
		}

		public int CompareTo(Version other)
		{
			if (other is null)
				return 1;
			if (major != other.major)
				return major.CompareTo(other.major);
			if (minor != other.minor)
				return minor.CompareTo(other.minor);
			return patch.CompareTo(other.patch);
		}

		private static int Compare(Version a, Version b)
		{
			// Orders null below any version and equal to another null, so the operators work with
			// null on either side.
			return a is null ? (b is null ? 0 : -1) : a.CompareTo(b);
		}

		public override bool Equals(object obj)
		{
			return obj is Version other && CompareTo(other) == 0;
		}

		public override int GetHashCode()
		{
			// Hashes the same three parts that CompareTo uses, so equal versions hash alike.
			return (major, minor, patch).GetHashCode();
		}

		public override string ToString()
		{
			return major + "." + minor + "." + patch;
		}

		public static bool operator ==(Version a, Version b) { return Compare(a, b) == 0; }
		public static bool operator !=(Version a, Version b) { return Compare(a, b) != 0; }
		public static bool operator >(Version a, Version b) { return Compare(a, b) > 0; }
		public static bool operator <(Version a, Version b) { return Compare(a, b) < 0; }

		public static implicit operator string(Version version)
		{
			// A null version converts to a null string rather than throwing.
			return version?.ToString();
		}

		public static implicit operator System.Version(Version version)
		{
			return version is null ? null : new System.Version(version.major, version.minor, version.patch);
		}
	}
}
