// Replacement for the maker's WPF view-model library (Welvidor.WPFAPI), written from the add-in's calls.
using System;
using System.Collections.Generic;

namespace Welvidor.WPFAPI.Converter
{
	/// <summary>
	/// Natural string order: runs of ASCII digits compare by numeric value ("abc2" &lt; "abc10"),
	/// other runs compare by the current culture, ignoring case. Null sorts before any string.
	/// Strings that are equal under these rules (e.g. "a01"/"a1", "A"/"a") are then ordered by
	/// current culture with case, then ordinally, so the order is total.
	/// </summary>
	public class NaturalStringOrderComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			if (ReferenceEquals(x, y)) return 0;
			if (x == null) return -1;
			if (y == null) return 1;

			int ix = 0, iy = 0;
			while (ix < x.Length && iy < y.Length)
			{
				bool digitX = IsDigit(x[ix]);
				bool digitY = IsDigit(y[iy]);
				int endX = RunEnd(x, ix, digitX);
				int endY = RunEnd(y, iy, digitY);

				int result = digitX && digitY
					? CompareNumbers(x, ix, endX, y, iy, endY)
					: string.Compare(x.Substring(ix, endX - ix), y.Substring(iy, endY - iy), StringComparison.CurrentCultureIgnoreCase);
				if (result != 0)
					return result;

				ix = endX;
				iy = endY;
			}

			// One string is a prefix (run-wise) of the other: the shorter comes first.
			bool xDone = ix >= x.Length;
			bool yDone = iy >= y.Length;
			if (xDone != yDone)
				return xDone ? -1 : 1;

			int tie = string.Compare(x, y, StringComparison.CurrentCulture);
			return tie != 0 ? tie : string.CompareOrdinal(x, y);
		}

		private static bool IsDigit(char c) => c >= '0' && c <= '9';

		private static int RunEnd(string s, int start, bool digits)
		{
			int i = start + 1;
			while (i < s.Length && IsDigit(s[i]) == digits)
				i++;
			return i;
		}

		/// <summary>Compares two digit runs by value, without overflow for long runs.</summary>
		private static int CompareNumbers(string x, int startX, int endX, string y, int startY, int endY)
		{
			// Skip leading zeros.
			while (startX < endX - 1 && x[startX] == '0') startX++;
			while (startY < endY - 1 && y[startY] == '0') startY++;

			int lengthX = endX - startX;
			int lengthY = endY - startY;
			if (lengthX != lengthY)
				return lengthX < lengthY ? -1 : 1;

			for (int i = 0; i < lengthX; i++)
			{
				int d = x[startX + i] - y[startY + i];
				if (d != 0)
					return d < 0 ? -1 : 1;
			}
			return 0;
		}
	}
}
