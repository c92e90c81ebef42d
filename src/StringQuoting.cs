using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;

/// <summary>
/// General extensions used throughout the provider to make life easier
/// </summary>
internal static class StringQuoting
{
    /// <summary>
    /// Backslash, the ASCII apostrophe, and Unicode lookalikes of both. Each one gets a backslash
    /// written in front of it.
    /// </summary>
    private static readonly HashSet<char> QuoteReplacements = new HashSet<char>()
    {
        '\\',
        '\'',
        '\u02B9',
        '\u02BC',
        '\u02C8',
        '\u2018',
        '\u2019',
        '\u2032',
        '\uFF07',
        '\uFF3C'
    };

    /// <summary>
    /// General formatting to change the supplied string into a Sphinx style string for searching
    /// </summary>
    /// <param name="val">The string to escape and quote</param>
    /// <returns></returns>
    internal static string QuoteLiteral(this string val)
    {
        // Capacity covers the two quotes, and each escape adds one more character. Example:
        // O'Brien becomes 'O\'Brien'. An empty string gives '', and a null one throws on Length.
        StringBuilder builder = new StringBuilder("'", val.Length + 2);
        foreach (char ch in val)
        {
            if (QuoteReplacements.Contains(ch))
                builder.Append('\\');//add the escape character for any special character
            builder.Append(ch);//append original char
        }
        builder.Append('\'');
        return builder.ToString();
    }
}
