/*
 * Formats currency numbers as short strings with a magnitude suffix, as space-grouped integers, or
 * as floats with up to two decimals. The ulong path divides by a power of a thousand and trims the
 * quotient text with FormatText. The Big_Integer path counts digits to pick a suffix from a static
 * list that is filled on first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class DisplayedAmount
{
    public static string GetDisplayedAmount(ulong amount)
    {
        // After K and M the suffixes switch to two letters, matching the start of the Big_Integer
        // list.
        List<string> suffixList = new List<string>() { "K", "M", "aa", "ab", "ac", "ad" };

        if (amount >= 1000000000000000000)
            return FormatText((Convert.ToDouble(amount) / 1000000000000000000.0).ToString()) + suffixList[5];

        else if (amount >= 1000000000000000)
            return FormatText((Convert.ToDouble(amount) / 1000000000000000.0).ToString()) + suffixList[4];

        else if (amount >= 1000000000000)
            return FormatText((Convert.ToDouble(amount) / 1000000000000.0).ToString()) + suffixList[3];

        else if (amount >= 1000000000)
            return FormatText((Convert.ToDouble(amount) / 1000000000.0).ToString()) + suffixList[2];

        else if (amount >= 1000000)
            return FormatText((Convert.ToDouble(amount) / 1000000.0).ToString()) + suffixList[1];

        else if (amount >= 1000)
            return FormatText((Convert.ToDouble(amount) / 1000.0).ToString()) + suffixList[0];
        else
            return amount.ToString();
    }

    public static string GetDisplayedAmount(long amount)
    {
        return GetDisplayedAmount((ulong)amount);
    }

    /// <summary>
    /// Keeps the first three characters after turning a comma separator into a dot: 1.234567 gives
    /// "1.2", 12.345 gives "12." and then "12", and 1.05 gives "1.0" and then "1".
    /// </summary>
    private static string FormatText(string amount)
    {
        amount = amount.Replace(",", ".");

        int digits = 3;

        if (amount.Length < digits)
            return amount;

        amount = amount.Substring(0, digits);

        if (amount[amount.Length - 1] == '.')
            return amount.Replace(".", string.Empty);

        return amount.Replace(".0", string.Empty);
    }

    /// <summary>
    /// Invariant digits with a space as the group separator, so 1234567 gives "1 234 567" whatever
    /// the device culture.
    /// </summary>
    public static string GetDisplayedAmountWithSpaces(long amount)
    {
        NumberFormatInfo numberFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        numberFormatInfo.NumberGroupSeparator = " ";
        return amount.ToString("#,0", numberFormatInfo);
    }

    public static string Get(float amount)
    {
        return string.Format("{0:0.##}", amount);
    }

    private static List<string> suffixList = new List<string>();

    public static string GetDisplayedAmount(Big_Integer amount)
    {
        // Filled once and then kept: K, M, then aa through zz, 678 entries in all.
        if (suffixList.Count == 0)
        {
            suffixList.Add("K");
            suffixList.Add("M");

            for (var c1 = 'a'; c1 <= 'z'; c1++)
                for (var c2 = 'a'; c2 <= 'z'; c2++)
                    suffixList.Add(c1.ToString() + c2.ToString());
        }

        if (amount < 1000)
            return amount.ToString();

        int digits = 3;

        int totalAmountLength = amount.ToString().Length;

        int limit = digits;
        int suffixIndex = -1;

        // Each extra group of three digits moves one suffix along: 1,234,567 has 7 digits, so
        // limit reaches 9, suffixIndex ends at 1 ("M"), and limit drops back to 6 for the divisor.
        while (limit < totalAmountLength)
        {
            limit += digits;
            suffixIndex++;
        }

        limit -= digits;

        string firstPartOftheAmount = (amount / Big_Integer.Pow(10, limit)).ToString();

        string secondPartOfTheAmount = string.Empty;

        // At least three digits always remain, since amount is 1000 or more and limit is at least
        // 3, so the two-digit cut below cannot run short.
        string remainingAmount = amount.ToString().Substring(firstPartOftheAmount.Length, amount.ToString().Length - firstPartOftheAmount.Length);

        // The fraction is the first two digits after the leading part, cut rather than rounded, so
        // 1,999 shows as "1.99K". Example: "234567" gives ".23", so the result is "1.23M".
        secondPartOfTheAmount = "." + remainingAmount.Substring(0, 2);

        return firstPartOftheAmount + secondPartOfTheAmount + suffixList[suffixIndex];
    }

}
