/*
 * Strips location details from log text in three regex passes. The first removes whole lines that
 * start with a label such as File, Path or Database followed by a colon. The second removes
 * everything from a drive letter or UNC prefix to the end of the line. The third removes bare file
 * names with the listed extensions.
 */
using System.Text.RegularExpressions;

namespace RENRENOR.Services
{
    public static class LogSanitizer
    {
        // Linii cu căi locale / surse pe calculator
        private static readonly Regex DropLine = new(
            @"(?im)^\s*(Fișier|Fisier|File|Path|Cale|Din|From|Database|Server|DataSource|Connection|Conn|FDB)\s*:.*$",
            RegexOptions.Compiled);

        private static readonly Regex AnyPath = new(
            @"(?i)([a-z]:\\|\\\\)[^\r\n]+",
            RegexOptions.Compiled);

        private static readonly Regex AnyFileExt = new(
            @"(?i)\b[\w\-.]+\.(fdb|zip|json|txt|log|db)\b",
            RegexOptions.Compiled);

        public static string Sanitize(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return string.Empty;

            var s = DropLine.Replace(message, string.Empty);
            s = AnyPath.Replace(s, string.Empty);
            s = AnyFileExt.Replace(s, string.Empty);
            // Three or more line breaks left behind by removed lines collapse to one blank line,
            // so "a\n\n\n\nb" becomes "a\n\nb".
            s = Regex.Replace(s, @"(\r?\n){3,}", "\n\n").Trim();
            return s;
        }
    }
}
