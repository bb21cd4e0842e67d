/*
 * Checks a player name against a character pattern and rejects any run of spaces.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class RegexConstantsAndFunction
{
    public const int MIN_LENGTH = 3;
    public const int MAX_LENGTH = 16;

    /// <summary>
    /// Requires at least three characters. The first must be a letter or digit, the last cannot be
    /// a space, and spaces may appear only inside. The pattern sets no upper length, and MIN_LENGTH
    /// and MAX_LENGTH are not used here.
    /// </summary>
    private const string _NICK_REGEX = @"^[0-9a-zA-Z][0-9a-zA-Z-_ ]+[0-9a-zA-Z-_]$";

    /// <summary>
    /// Matches any run of two or more spaces, so a single double space rejects the name.
    /// </summary>
    private const string _MORE_THAN_TWO_SPACES_IN_A_ROW_REGEX = @" {2,}";

    public static bool NameIsCorrect(string name)
    {
        Regex regexNickReg = new Regex(_NICK_REGEX);
        Regex regexMoreThanTwoSpacesInARow = new Regex(_MORE_THAN_TWO_SPACES_IN_A_ROW_REGEX);

        // For example, "ab c" passes, "ab  c" fails on its double space, and "ab" fails the first
        // pattern for being too short.
        return regexNickReg.IsMatch(name) && !regexMoreThanTwoSpacesInARow.IsMatch(name);
    }
}
