/*
 * Static checks for user input: an email pattern, a ten-character serial format, and a formatter
 * that shows "N/A" for null or empty text.
 */
using System;
using System.Text.RegularExpressions;

namespace PritaRo
{
    public static class VerifyDataUtility
    {
        public static bool IsValidEmailId(string InputEmail)
        {
            Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
            Match match = regex.Match(InputEmail);
            if (match.Success)
                return true;
            else
                return false;
        }

        public static bool VerifySerial(string serialNumber)
        {
            // For example, "AB1234C567" passes. Lengths other than 10 are rejected before any
            // Substring, which keeps the indexes in range.
            if (serialNumber == null)
                return false;
            if (serialNumber.Length != 10)
                return false;
            if (Regex.Matches(serialNumber.Substring(0, 2), "[A-Z]").Count != 2)//First two chars must be letter
                return false;
            if (Regex.Matches(serialNumber.Substring(2, 4), "[0-9]").Count != 4)//Next four chars must be number
                return false;
            if (Regex.Matches(serialNumber.Substring(6, 1), "[A-Z]").Count != 1)//Seventh char must be letter
                return false;
            if (Regex.Matches(serialNumber.Substring(7, 3), "[0-9]").Count != 3)//Last three chars must be number
                return false;
            return true;
        }
        public static Func<string, string> ReturnNAifNullOrEmpty = (x) => x == null || x == "" ? "N/A" : x;
    }
}
