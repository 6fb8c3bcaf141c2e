using System;
using System.Text;

namespace VelraVel.Common.Runtime.ExtensionMethods
{
    public static class StringExtension
    {
        /// <summary>
        ///     Insert a space before each capital letter that starts a word, e.g. "LevelManager" gives
        ///     "Level Manager". With preserveAcronyms, capitals in a row stay together: "HTTPRequest"
        ///     gives "HTTP Request" instead of "H T T P Request".
        /// </summary>
        public static string AddSpaceBeforeCapitalLetter(this string text, bool preserveAcronyms)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var builder = new StringBuilder(text.Length * 2);
            builder.Append(text[0]);
            for (var i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]) && text[i - 1] != ' ')
                {
                    var previousIsUpper = char.IsUpper(text[i - 1]);
                    var nextIsLower = i + 1 < text.Length && char.IsLower(text[i + 1]);
                    if (!previousIsUpper || !preserveAcronyms || nextIsLower)
                    {
                        builder.Append(' ');
                    }
                }

                builder.Append(text[i]);
            }

            return builder.ToString();
        }

        /// <summary>
        ///     Return the member of the enum whose [Description] text, or else whose name, equals the string.
        /// </summary>
        public static T GetValueFromDescription<T>(this string description) where T : Enum
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (value.GetDescription() == description || value.ToString() == description)
                {
                    return value;
                }
            }

            throw new ArgumentException(string.Format("No {0} has the description \"{1}\".", typeof(T).Name, description), "description");
        }
    }
}
