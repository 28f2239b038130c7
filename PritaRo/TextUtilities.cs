/*
 * Returns the text between the first start marker and the next end marker after it, or "" if
 * either is missing or anything throws. When the start is found, posFound gets the index just past
 * it.
 */
using System;

namespace PritaRo
{
    public static class TextUtilities
    {
        public static string FindBetween(string input, string start, string end, out int posFound)
        {
            posFound = 0;
            string result = "";
            try
            {
                int lengthToStart = input.IndexOf(start, StringComparison.CurrentCulture);
                if (lengthToStart >= 0)
                {
                    posFound = lengthToStart + start.Length;
                    // For example, with input "a: 5\n", start "a: " and end "\n", posFound is 3
                    // and this cut leaves ": 5\n". The end is then found at 3, giving "5".
                    input = input.Substring(lengthToStart + 1);
                    int lengthToEnd = input.IndexOf(end, start.Length - 1, StringComparison.CurrentCulture);
                    if (lengthToEnd >= 0)
                    {
                        return input.Substring(start.Length - 1, lengthToEnd - (start.Length - 1));
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
            return result;
        }
    }
}
