using System.Windows.Forms;

namespace SulUtils
{
    /// <summary>
    /// Limits what can be typed into a text box.
    /// </summary>
    public static class SulValidateText
    {
        /// <summary>
        /// Limits pBox to pMaxLength characters (when above 0) and to the characters of pAllowed, a comma list of
        /// characters and ranges such as a-z (an empty item, as in ",,,", allows the comma itself).
        /// </summary>
        public static void initialise(TextBox pBox, int pMaxLength, string pAllowed, bool pUpperCase)
        {
            if (pMaxLength > 0) pBox.MaxLength = pMaxLength;
            if (pUpperCase) pBox.CharacterCasing = CharacterCasing.Upper;
            // Control keys such as Backspace always pass so the text can still be edited; setting
            // Handled drops the key.
            pBox.KeyPress += (pSender, pArgs) => pArgs.Handled = !char.IsControl(pArgs.KeyChar) && !isAllowed(pArgs.KeyChar, pAllowed);
        }

        private static bool isAllowed(char pChar, string pAllowed)
        {
            foreach (string lItem in pAllowed.Split(','))
            {
                // Only an item of exactly three characters with a dash in the middle is an
                // inclusive range ("a-z"); any other item, even "-" or "abc", lists single
                // characters.
                if (lItem.Length == 0 ? pChar == ','
                    : lItem.Length == 3 && lItem[1] == '-' ? pChar >= lItem[0] && pChar <= lItem[2]
                    : lItem.IndexOf(pChar) >= 0)
                    return true;
            }
            // An empty pAllowed splits into one empty item, so only the comma can be typed.
            return false;
        }
    }
}
