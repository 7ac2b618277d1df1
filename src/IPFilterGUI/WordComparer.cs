/*
 * Matches text against wildcard patterns, ignoring case. The static Compare walks a pattern over
 * any string. The instance lowercases one word once, and its constructor indexes where each byte
 * value occurs in the word's Encoding.Default bytes, so the first literal after a star is found by
 * jumping through that position list instead of scanning. Pattern tokens are ? for one character,
 * * for any run, %hhhh for a character given in four hex digits, ^nnnn to skip n characters, and /
 * to take the next character literally. GetString rebuilds the word's text from the index.
 */
using System;
using System.Text;

namespace IPFilterGUI
{
    class WordComparer
    {
        const int data_len = 256;
        readonly string word;
        readonly int len;
        /// <summary>
        /// False only when the constructor leaves early; Compare(string) then falls back to the
        /// static matcher.
        /// </summary>
        bool indexed;
        /// <summary>
        /// Entries 0 to 255 count how often each byte value occurs, and the block starting at
        /// data_len + ch * len lists the positions of byte ch in ascending order. Example: "aba"
        /// has len 3, table[97] = 2 and table[98] = 1, with positions 0 and 2 at index 547 and
        /// position 1 at index 550.
        /// </summary>
        short[] table;

        /// <summary>
        /// Writes each byte value back at every position listed for it. max ends one past the
        /// highest position, so the result is as long as the indexed bytes. For "aba", 97 goes to
        /// positions 0 and 2 and 98 to position 1, giving max = 3.
        /// </summary>
        public string GetString()
        {
            byte[] buffer = new byte[len];
            int max = 0;
            int ch, i, j;
            for (i = 0; i < data_len; i++)
                for (j = 0; j < table[i]; j++)
                {
                    ch = table[data_len + j + i * len];
                    buffer[ch] = (byte)i;
                    ch++;
                    if (max < ch)
                        max = ch;
                }
            return Encoding.Default.GetString(buffer, 0, max);
        }

        /// <summary>
        /// Example: "abcabd" against "*abd". The star makes a the anchor, found at 0; a and b
        /// match, but d meets c, so the retry looks for a again from 1 and finds it at 3. Then abd
        /// ends exactly at the end of the string, giving true.
        /// </summary>
        public static bool Compare(string str, string compare)
        {
            bool any = false;
            int i = 0, j = 0;
            int rest = 0;
            // Position in str of the last star's anchor; a retry resumes one past it.
            int start = 0;
            str = str.ToLower();
            compare = compare.ToLower();
            while (j < compare.Length)
            {
                // Start of this token, so a retry reads a '%' code or a '/' escape whole again.
                int token = j;
                int ch = compare[j];
                if (ch == '?')
                {
                    j++;
                    i++;
                    continue;
                }
                else if (ch == '*')
                {
                    any = true;
                    j++;
                    // rest records where the star's anchor token starts in the pattern; 0 means
                    // no star is active, so a mismatch fails at once instead of backtracking.
                    rest = 0;
                    continue;
                }
                else if (ch == '%')
                {
                    j++;
                    // Fewer than four characters left fails the match. Otherwise j += 3 plus the
                    // later j++ moves past all four hex digits.
                    if (j > compare.Length - 4) return false;
                    ch = Convert.ToInt32(compare.Substring(j, 4), 16);
                    j += 3;
                }
                else if (ch == '^')
                {
                    j++;
                    if (j > compare.Length - 4) return false;
                    // The four decimal digits give a number of characters in str that are skipped
                    // without being checked.
                    int len = Convert.ToInt32(compare.Substring(j, 4), 10);
                    if (len < 0) return false;
                    j += 4;
                    i += len;
                    continue;
                }
                else if (ch == '/')
                {
                    j++;
                    if (j == compare.Length) return false;
                    ch = compare[j];
                }
                if (any)
                {
                    any = false;
                    for (; i < str.Length; i++)
                    {
                        if (str[i] == ch) break;
                    }
                    if (i == str.Length) return false;
                    rest = token;
                    start = i;
                }

                if (i >= str.Length)
                    return false;
                // On a mismatch after a star, the retry searches for the anchor again from one
                // past where it was last found.
                if (ch != str[i])
                {
                    if (rest == 0) return false;
                    any = true;
                    j = rest;
                    i = start + 1;
                    continue;
                }
                j++;
                i++;
                if (j == compare.Length)
                {
                    if (i == str.Length) break;
                    if (rest == 0) return false;
                    any = true;
                    j = rest;
                    i = start + 1;
                    continue;
                }
            }
            // A pattern ending in a star accepts any remaining text; otherwise the whole string
            // must have been consumed. A trailing ? or ^ that pushes i past the end also fails
            // here.
            if (!any && i != str.Length) return false;
            return true;
        }

        /// <summary>
        /// Uses the same token rules as the static Compare, but matches against the lowercased word
        /// stored at construction.
        /// </summary>
        public bool Compare(string compare)
        {
            if (!indexed)
            {
                return Compare(word, compare);
            }
            bool any = false;
            int i = 0, j = 0;
            int rest = 0;
            int left = 0;
            int slot = 0;
            // Position in the word of the last star's anchor; a retry resumes one past it.
            int start = 0;
            compare = compare.ToLower();
            byte[] b = Encoding.Default.GetBytes(compare);
            while (j < b.Length)
            {
                int token = j;
                int ch = b[j];
                if (ch == '?')
                {
                    j++;
                    i++;
                    continue;
                }
                else if (ch == '*')
                {
                    any = true;
                    j++;
                    rest = 0;
                    continue;
                }
                else if (ch == '%')
                {
                    j++;
                    if (j > b.Length - 4) return false;
                    ch = Convert.ToInt32(compare.Substring(j, 4), 16);
                    j += 3;
                }
                else if (ch == '^')
                {
                    j++;
                    if (j > b.Length - 4) return false;
                    int len = Convert.ToInt32(compare.Substring(j, 4), 10);
                    if (len < 0) return false;
                    j += 4;
                    i += len;
                    continue;
                }
                else if (ch == '/')
                {
                    j++;
                    if (j == b.Length) return false;
                    ch = b[j];
                }
                if (any)
                {
                    any = false;
                    if (rest == 0)
                    {
                        // The first anchor after a star starts a scan of that byte's position
                        // list; later retries continue in the same list through left and slot.
                        // A code above 255 has no list: the plain matcher compares it.
                        if (ch >= data_len)
                            return Compare(word, compare);
                        left = table[ch];
                        if (left == 0)
                            return false;
                        slot = data_len + ch * len;
                    }
                    // Skips listed positions before i and takes the first at or after it. That
                    // slot is then consumed, so a retry starts after it. Example: with a listed at
                    // 0 and 3 and i = 1, i moves to 3.
                    while (left > 0)
                    {
                        if (table[slot] >= i)
                        {
                            i = table[slot];
                            break;
                        }
                        left--;
                        slot++;
                    }
                    if (left == 0)
                        return false;
                    left--;
                    slot++;
                    rest = token;
                    start = i;
                }

                if (i >= word.Length)
                    return false;
                if (ch != word[i])
                {
                    if (rest == 0) return false;
                    any = true;
                    j = rest;
                    i = start + 1;
                    continue;
                }
                j++;
                i++;
                if (j == b.Length)
                {
                    if (i == word.Length) break;
                    if (rest == 0) return false;
                    any = true;
                    j = rest;
                    i = start + 1;
                    continue;
                }
            }
            if (!any && i != word.Length) return false;
            return true;
        }

        /// <summary>
        /// Positions are stored as i rises, so each byte's list is ascending, which the search in
        /// Compare relies on.
        /// </summary>
        public WordComparer(string word)
        {
            word = word.ToLower();
            this.word = word;
            byte[] buffer = Encoding.Default.GetBytes(word);
            this.len = buffer.Length;
            table = new short[(len + 1) * data_len];
            int index;
            for (int i = 0; i < len; i++)
            {
                int ch = buffer[i];
                if (ch >= table.Length)
                {
                    indexed = false;
                    return;
                }
                index = (data_len + table[ch]++) + ch * len;
                if (index >= table.Length)
                {
                    indexed = false;
                    return;
                }
                table[index] = (short)i;
            }
            indexed = true;
        }
    }
}
