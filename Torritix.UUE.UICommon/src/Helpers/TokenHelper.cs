using System;

namespace Torritix.UUE.UICommon.Helpers
{
    public class TokenHelper
    {
        /// <summary>
        /// Replace token in text
        /// </summary>
        /// <param name="fullText">full text including token</param>
        /// <param name="token">Token will be replaced</param>
        /// <param name="replacement">text will be used to replace token</param>
        public static string ReplaceToken(string fullText, string token, string replacement)
        {
            // A null text yields null rather than throwing.
            if (fullText == null)
            {
                return null;
            }

            // Ordinal match, and only the first occurrence is replaced.
            var startIndex = fullText.IndexOf(token, StringComparison.Ordinal);
            if (startIndex == -1)
            {
                return fullText;
            }

            // Example: "Wi-Fi {%value%}" with "{%value%}" and "On" gives "Wi-Fi On".
            return fullText.Substring(0, startIndex) + replacement + fullText[(startIndex + token.Length)..];
        }
    }
}
