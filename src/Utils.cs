using System;
using System.Globalization;

public static class Utils
{
	static readonly string[] suffixes = { "", "K", "M", "B", "T" };

	/// <summary>
	/// Short display text for a number: 999 stays 999, 1500 gives 1.5K, 2345678 gives 2.3M.
	/// </summary>
	public static string ParseNumber(double number)
	{
		int suffix = 0;
		while (Math.Abs(number) >= 1000 && suffix < suffixes.Length - 1)
		{
			number /= 1000;
			suffix++;
		}

		if (suffix == 0)
			return Math.Floor(number).ToString(CultureInfo.InvariantCulture);

		return (Math.Truncate(number * 10) / 10).ToString("0.#", CultureInfo.InvariantCulture) + suffixes[suffix];
	}
}
