/*
 * Checks hex colour parsing, keyed SHA-256 hashing and seeded random ranges against fixed expected
 * values.
 */
using Briteto.ContentLibrary;
using UnityEngine;
using Xunit;

namespace Briteto.Tests
{
	public class UtilitiesTests
	{
		static void Same(Color expected, Color actual) => Assert.True(expected == actual, expected + " != " + actual);

		[Fact]
		public void ColourHexParsing()
		{
			Same(new Color(1f, 0f, 0f, 1f), UtilityColor.FromRGBColor("FF0000"));
			Same(new Color(0f, 1f, 0f, 0.5f), UtilityColor.FromRGBColor("#00FF00", 0.5f));
			// ARGB puts alpha first, so FF,00,00,FF parses as opaque blue.
			Same(new Color(0f, 0f, 1f, 1f), UtilityColor.FromARGBColor("FF0000FF"));
			Same(new Color(1f, 1f, 1f, 0f), UtilityColor.FromRGBAColor("FFFFFF00"));
		}

		[Fact]
		public void Sha256IsTheKeyedHashInLowerCaseHex()
		{
			Assert.Equal("f7bc83f430538424b13298e6aa6fb143ef4d59a14946175997479dbc2d1a3cd8",
				UtilitySha256.HashString("The quick brown fox jumps over the lazy dog", "key"));
		}

		[Fact]
		public void RandomRangeNoRepeatNeverGivesThePreviousValue()
		{
			for (int seed = 0; seed < 200; seed++)
			{
				// Every seed must give 0, 1 or 3, because the upper bound is exclusive and the
				// previous value 2 is skipped.
				int value = UtilityRandom.RangeNoRepeat(0, 4, 2, seed);
				Assert.InRange(value, 0, 3);
				Assert.NotEqual(2, value);
			}
			// A one-value range still returns that value, even when it equals the previous one.
			Assert.Equal(7, UtilityRandom.RangeNoRepeat(7, 7, 7));
			Assert.Equal(UtilityRandom.Range(0, 1000, 42), UtilityRandom.Range(0, 1000, 42));
		}
	}
}
