// Stand-in for the host's utility assembly PWUtil4 (older generation): the debug sender object,
// string splitting and the language texts. Only the members the add-in calls are here.
using System;
using System.Collections.Generic;
using System.IO;

namespace PWUtil4
{
    /// <summary>
    /// The object the trace helper names as the sender of its log and error entries.
    /// </summary>
    public class clsDebug
    {
    }

    public class clsStringUtil
    {
        /// <summary>
        /// Returns the text before the first separator and removes it and the separator from
        /// text; without a separator the whole text is returned and text becomes empty. token
        /// receives the separator found, or an empty string.
        /// </summary>
        public static string NextString(ref string text, string separator, ref string token, bool trim)
        {
            string lResult;
            int lIndex = text.IndexOf(separator, StringComparison.Ordinal);

            if (lIndex < 0)
            {
                lResult = text;
                text = "";
                token = "";
            }
            else
            {
                lResult = text.Substring(0, lIndex);
                text = text.Substring(lIndex + separator.Length);
                token = separator;
            }
            return trim ? lResult.Trim() : lResult;
        }
    }

    /// <summary>
    /// Texts of a language file: "[group]" lines open a group, "item=text" lines give its texts.
    /// Without a file, or for a text the file lacks, the default text is returned.
    /// </summary>
    public class clsLanguage
    {
        private Dictionary<string, string> mTexts = new Dictionary<string, string>();

        public clsLanguage(string languageFile)
        {
            if (!string.IsNullOrEmpty(languageFile) && File.Exists(languageFile))
            {
                string lGroup = "";
                foreach (string lLine in File.ReadAllLines(languageFile))
                {
                    string lText = lLine.Trim();
                    int lEqual = lText.IndexOf('=');

                    if (lText.StartsWith("[") && lText.EndsWith("]"))
                    {
                        lGroup = lText.Substring(1, lText.Length - 2);
                    }
                    else if (lEqual > 0)
                    {
                        this.mTexts[lGroup + "/" + lText.Substring(0, lEqual).Trim()] = lText.Substring(lEqual + 1).Trim();
                    }
                }
            }
        }

        public string GetString(string group, string item, string defaultText)
        {
            string lText;
            return this.mTexts.TryGetValue(group + "/" + item, out lText) ? lText : defaultText;
        }
    }
}
