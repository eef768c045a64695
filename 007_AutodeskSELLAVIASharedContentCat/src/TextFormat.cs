/*
 * Turns message strings with escaped characters and simple <bold>/<italic> tags into display text.
 * ReformatSpecialChars unescapes newlines and quotes and normalizes line endings. SetFormatedText
 * either fills a TextBlock with styled runs or, in its string overload, strips the tags. Both use
 * the shared tag regex after the unescape step.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    class TextFormat
    {
        /// <summary>
        /// Each tag is its own capture group, so Split returns the tags as separate elements;
        /// matching ignores case.
        /// </summary>
        private static Regex m_FormatRegexObj = new Regex(@"(<bold>)|(</bold>)|(<italic>)|(</italic>)", RegexOptions.IgnoreCase);

        /// <summary>
        /// A literal backslash-n becomes a line break and a backslash-quote becomes a quote; null
        /// or empty input is returned unchanged.
        /// </summary>
        public static string ReformatSpecialChars(string baseString)
        {
            if (!String.IsNullOrEmpty(baseString))
            {
                baseString = baseString.Replace("\\n", "\n");
                baseString = baseString.Replace("\\\"", "\"");
                // Existing "\r\n" pairs become "\r\r\n" after this replace; the loop below
                // collapses the doubled "\r" back to "\r\n".
                baseString = baseString.Replace("\n", Environment.NewLine);
                while (baseString.IndexOf("\r\r") > -1)
                {
                    baseString = baseString.Replace("\r\r", "\r");
                }
            }

            return (baseString);
        }

        /// <summary>
        /// Tags toggle state rather than nest, so "&lt;bold&gt;a&lt;italic&gt;b&lt;/bold&gt;c"
        /// gives bold "a", bold-italic "b" and italic "c". Empty strings between adjacent tags
        /// produce empty runs.
        /// </summary>
        public static void SetFormatedText(string value, TextBlock MessageTextBlock)
        {
            string[] subStrings = null;

            try
            {
                // Setting Text clears any earlier content, so the new runs are not appended after
                // old ones.
                MessageTextBlock.Text = "";

                // A null value reaches Split as null, which throws ArgumentNullException; the
                // ArgumentException handler below then shows the value as plain text.
                subStrings = m_FormatRegexObj.Split(ReformatSpecialChars(value));

                bool IsBold = false;
                bool IsItalic = false;
                foreach (string str in subStrings)
                {
                    if (str.Equals("<bold>", StringComparison.InvariantCultureIgnoreCase))
                    {
                        IsBold = true;
                    }
                    else if (str.Equals("</bold>", StringComparison.InvariantCultureIgnoreCase))
                    {
                        IsBold = false;
                    }
                    else if (str.Equals("<italic>", StringComparison.InvariantCultureIgnoreCase))
                    {
                        IsItalic = true;
                    }
                    else if (str.Equals("</italic>", StringComparison.InvariantCultureIgnoreCase))
                    {
                        IsItalic = false;
                    }
                    else if (IsBold && IsItalic)
                    {
                        MessageTextBlock.Inlines.Add(new Italic(new Bold(new Run(str))));
                    }
                    else if (IsBold)
                    {
                        MessageTextBlock.Inlines.Add(new Bold(new Run(str)));
                    }
                    else if (IsItalic)
                    {
                        MessageTextBlock.Inlines.Add(new Italic(new Run(str)));
                    }
                    else
                    {
                        MessageTextBlock.Inlines.Add(new Run(str));
                    }
                }
            }
            catch (ArgumentException)
            {
                MessageTextBlock.Text = value;
            }
        }

        /// <summary>
        /// Returns the unescaped text with every tag removed and no styling; a null value throws
        /// ArgumentNullException from Regex.Replace.
        /// </summary>
        public static string SetFormatedText(string value)
        {
            string strForamatValue = ReformatSpecialChars(value);
            strForamatValue = m_FormatRegexObj.Replace(strForamatValue, new MatchEvaluator(SetFormatedTextReplace));
            return strForamatValue;
        }

        /// <summary>
        /// Replacing each tag match with an empty string is what removes the tags.
        /// </summary>
        private static string SetFormatedTextReplace(Match m)
        {
            return string.Empty;
        }
    }
}
