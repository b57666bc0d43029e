namespace Briteto
{
	public static class MathCL
	{
		public static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}

		/// <summary>
		/// Number of ways to choose k of n items, order not mattering.
		/// </summary>
		public static int Combinations(int n, int k)
		{
			if (k < 0 || k > n)
			{
				return 0;
			}

			long result = 1;
			for (int i = 1; i <= k; i++)
			{
				result = result * (n - k + i) / i;
			}
			return (int)result;
		}

		/// <summary>
		/// Number of ways to arrange k of n items, order mattering.
		/// </summary>
		public static int Permutations(int n, int k)
		{
			if (k < 0 || k > n)
			{
				return 0;
			}

			long result = 1;
			for (int i = 0; i < k; i++)
			{
				result *= n - i;
			}
			return (int)result;
		}

		/// <summary>
		/// Brings the angle within -360 to 360 degrees, then clamps it between min and max.
		/// </summary>
		public static float ClampAngle(float angle, float min, float max)
		{
			return UnityEngine.Mathf.Clamp(angle % 360f, min, max);
		}
	}
}
