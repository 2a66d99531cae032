/*
 * Checks a company tax code: it removes an optional "RO" prefix and any whitespace, requires 6 to
 * 10 digits, then compares the last digit with ComputeControlDigit of the digits before it. The
 * result says whether the code is valid and, on failure, why.
 */
using System.Text.RegularExpressions;

namespace RENRENOR.Infrastructure.Fiscal
{
    /// <summary>
    /// Validates the CUI/CIF control digit using the standard Romanian algorithm:
    ///   key = 753217532 (9 weight digits)
    ///   LT = sum(base digit × key digit)  for the 9 base digits
    ///   control = (LT × 10) % 11          (must be ≤ 9; if 10 → treat as 0)
    /// </summary>
    public static class CuiValidationService
    {
        private const string Key = "753217532";

        public static int ComputeControlDigit(string baseDigits)
        {
            // A short base is left-padded with zeros to nine digits. For base "123456", the padded
            // form is "000123456", the weighted sum is 72, and 720 % 11 gives 5, so "1234565" is
            // valid. Validate never passes more than nine base digits, so the loop reads the whole
            // base.
            string padded = (baseDigits ?? "").PadLeft(9, '0');
            int sum = 0;
            for (int i = 0; i < 9; i++)
                sum += (padded[i] - '0') * (Key[i] - '0');
            int rest = (sum * 10) % 11;
            return rest == 10 ? 0 : rest;
        }

        /// <summary>
        /// Validates a CUI string. Returns a ValidationResult with IsValid and an optional message.
        /// Accepts: plain number or with RO prefix.
        /// </summary>
        public static ValidationResult Validate(string? input)
        {
            string cleaned = (input ?? "").Trim().ToUpperInvariant();
            // The prefix is removed before whitespace is stripped, so both "RO 1234565" and
            // "ro1234565" reach the digit check as "1234565".
            if (cleaned.StartsWith("RO", StringComparison.Ordinal))
                cleaned = cleaned[2..];
            cleaned = Regex.Replace(cleaned, @"\s+", "");

            if (!Regex.IsMatch(cleaned, @"^\d{6,10}$"))
                return new ValidationResult { IsValid = false, Message = "Format invalid. Introdu doar cifre (6-10 caractere), opțional cu prefixul RO." };

            string baseDigits = cleaned[..^1];
            int expectedControl = ComputeControlDigit(baseDigits);
            // Subtracting the '0' character turns the last digit character into its number, 0 to
            // 9. The regex has already made sure it is a digit.
            int inputControl = cleaned[^1] - '0';

            if (inputControl != expectedControl)
                return new ValidationResult { IsValid = false, Message = $"CUI invalid. Cifra de control corectă ar trebui să fie {expectedControl}, nu {inputControl}." };

            return new ValidationResult { IsValid = true, Message = string.Empty };
        }

        public sealed class ValidationResult
        {
            public bool IsValid { get; set; }
            public string? Message { get; set; }
        }
    }
}
