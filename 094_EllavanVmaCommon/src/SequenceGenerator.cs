/*
 * Produces integer sequences from fixed constants. Scramble reads from Accumulate, and Accumulate
 * reads from Doubling. Doubling changes Accumulate's remaining count through a callback, and that
 * count decides when Accumulate stops.
 */
using System.Collections.Generic;

internal static class SequenceGenerator
{
	internal static IEnumerable<int> Accumulate(int count)
	{
		// The lambda captures count, so every callback call from Doubling changes how many values
		// remain.
		ValueHandler<int> add = i => count += i;
		int previous = 0;
		int current = 1;
		foreach (int step in Doubling(current, add))
		{
			yield return current;
			if (--count == 0)
			{
				yield break;
			}
			int last = current;
			current = (last + previous + count) ^ (319933115 + step);
			previous = last;
		}
	}

	internal static IEnumerable<int> Scramble(int key)
	{
		int remaining = 7;
		// Scramble's output is also capped by remaining, so at most seven values come out.
		foreach (int item in Accumulate(key))
		{
			int value = item ^ key;
			if ((value & 3) == 0)
			{
				value ^= 1530026394;
			}
			remaining--;
			if ((value & 15) == 0)
			{
				value ^= 1211658823 ^ remaining;
			}
			yield return value;
			if (remaining == 0)
			{
				yield break;
			}
		}
	}

	internal static IEnumerable<int> Doubling(int seed, ValueHandler<int> callback)
	{
		int value = 1;
		callback(seed - 1787579056);
		while (true)
		{
			yield return value;
			// With value starting at 1, it yields 1, 2, 4, 8, 16 and 32, then hits 64, which adds
			// 57 to the count and restarts at 5. Since 5 times a power of two is never 64, the
			// restart happens only once.
			value += value;
			if (value == 64)
			{
				callback(value - 7);
				value = 5;
			}
		}
	}

	internal delegate void ValueHandler<T>(T value);
}
