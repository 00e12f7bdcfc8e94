using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MK500IODevices;
using StaticNames;

namespace fallover
{
    /// <summary>
    /// Makes the text that stands for a password in "check password " and "set password " and is
    /// kept as the controller's prefix, and holds the rule that a new password must meet.
    /// </summary>
    public static class PasswordManager
    {
        public const int MIN_PASSWORD_LENGTH = 10;

        /// <summary>
        /// KEY_LEN hex characters of a SHA-256 over the password, the controller's product code and
        /// serial number, and the prefix and postfix constants, so that one password hashes
        /// differently on two controllers.
        /// </summary>
        public static string HashValue(CPU50x_LLDPDevice cpu, string password)
        {
            using (var sha = SHA256.Create())
            {
                var salted = OthersParameters.PREFIX_CONST + cpu.ProductCode + cpu.SerialNumber + password +
                             OthersParameters.POSTFIX_CONST;
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(salted)))
                    .Substring(0, OthersParameters.KEY_LEN);
            }
        }

        /// <summary>
        /// At least MIN_PASSWORD_LENGTH characters from three of the four groups: latin letters,
        /// digits, both cases, special characters.
        /// </summary>
        public static bool PasswordIsValid(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < MIN_PASSWORD_LENGTH)
            {
                return false;
            }

            var groups = 0;
            if (password.Any(c => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')))
            {
                groups++;
            }

            if (password.Any(char.IsDigit))
            {
                groups++;
            }

            if (password.Any(char.IsUpper) && password.Any(char.IsLower))
            {
                groups++;
            }

            if (password.Any(c => !char.IsLetterOrDigit(c)))
            {
                groups++;
            }

            return groups >= 3;
        }
    }
}
