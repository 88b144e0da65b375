/*
 * Compares titles in one pass over both strings, taking digit runs as whole numbers and other
 * characters one at a time ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Velnelor.Desktop.Common
{
    /// <summary>
    /// Orders titles so that runs of digits compare by value, e.g. "File 2" before "File 10";
    /// text compares without regard to case.
    /// </summary>
    public class SemiNumericComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    var startX = i;
                    var startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Dropping leading zeros lets "007" tie with "7", so the scan goes on past
                    // them.
                    var numberX = x.Substring(startX, i - startX).TrimStart('0');
                    var numberY = y.Substring(startY, j - startY).TrimStart('0');
                    // A longer zero-free run is the larger number: for "File 2" and "File 10" the
                    // lengths 1 and 2 decide, with no parsing that could overflow.
                    var result = numberX.Length != numberY.Length
                        ? numberX.Length.CompareTo(numberY.Length)
                        : string.CompareOrdinal(numberX, numberY);
                    if (result != 0) return result;
                }
                else
                {
                    var result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0) return result;
                    i++;
                    j++;
                }
            }

            // At most one side has characters left, so a prefix sorts first: "File" before "File
            // 2".
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
