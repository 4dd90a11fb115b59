// Stand-in for the Arabic text fixer plug-in (SolroVex.Localization.LocalizedArabicText):
// a small working shaper written for this project. Each Arabic letter takes its joining form
// (isolated, final, initial, medial) from Arabic Presentation Forms-B, lam + alef become one
// ligature, and the result is reversed for a left-to-right renderer.
using System.Text;

namespace SolroVex
{
    public static class Localization
    {
        // Number of presentation forms for each letter U+0621..U+064A, in the order the forms
        // follow each other in U+FE80..U+FEF4: 1 = hamza (never joins), 2 = isolated/final
        // (joins the letter before only), 4 = isolated/final/initial/medial, 0 = no form here.
        private const string FormCounts =
            "1222242424444422224444444400000" + // U+0621..U+063F
            "0" +                               // U+0640 tatweel (joins both sides, kept as is)
            "4444444224";                       // U+0641..U+064A

        private const char FirstLetter = '\u0621';
        private const char LastLetter = '\u064A';
        private const char Tatweel = '\u0640';
        private const char Lam = '\u0644';

        private static int[] formBase;

        private static void BuildTable()
        {
            formBase = new int[FormCounts.Length];
            int next = 0xFE80;
            for (int i = 0; i < FormCounts.Length; i++)
            {
                int count = FormCounts[i] - '0';
                formBase[i] = count > 0 ? next : 0;
                next += count;
            }
        }

        private static int Forms(char c)
        {
            if (c < FirstLetter || c > LastLetter)
            {
                return 0;
            }
            return FormCounts[c - FirstLetter] - '0';
        }

        // Harakat and other marks sit on a letter and do not break the joining.
        private static bool IsMark(char c)
        {
            return (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
        }

        // Can this letter join the letter that follows it (to its left)?
        private static bool JoinsNext(char c)
        {
            return c == Tatweel || Forms(c) == 4;
        }

        // Can this letter join the letter that comes before it (to its right)?
        private static bool JoinsPrev(char c)
        {
            return c == Tatweel || Forms(c) >= 2;
        }

        private static char Neighbour(string text, int i, int step)
        {
            for (int j = i + step; j >= 0 && j < text.Length; j += step)
            {
                if (!IsMark(text[j]))
                {
                    return text[j];
                }
            }
            return '\0';
        }

        // The lam-alef ligature (isolated form) for lam followed by c, or 0.
        private static int LamAlef(char c)
        {
            switch (c)
            {
                case '\u0622': return 0xFEF5;
                case '\u0623': return 0xFEF7;
                case '\u0625': return 0xFEF9;
                case '\u0627': return 0xFEFB;
            }
            return 0;
        }

        public static string LocalizedArabicText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            if (formBase == null)
            {
                BuildTable();
            }

            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int forms = Forms(c);
                if (forms == 0)
                {
                    sb.Append(c);
                    continue;
                }

                bool joinPrev = JoinsPrev(c) && JoinsNext(Neighbour(text, i, -1));
                int next = i + 1;
                while (next < text.Length && IsMark(text[next]))
                {
                    next++;
                }

                if (c == Lam && next < text.Length && LamAlef(text[next]) != 0)
                {
                    // The ligature ends the joined run: alef never joins the letter after it.
                    sb.Append((char)(LamAlef(text[next]) + (joinPrev ? 1 : 0)));
                    sb.Append(text, i + 1, next - i - 1);
                    i = next;
                    continue;
                }

                bool joinNext = JoinsNext(c) && JoinsPrev(Neighbour(text, i, 1));
                int form = 0;
                if (forms == 4)
                {
                    form = joinPrev ? (joinNext ? 3 : 1) : (joinNext ? 2 : 0);
                }
                else if (forms == 2)
                {
                    form = joinPrev ? 1 : 0;
                }
                sb.Append((char)(formBase[c - FirstLetter] + form));
            }

            char[] chars = sb.ToString().ToCharArray();
            System.Array.Reverse(chars);
            return new string(chars);
        }
    }
}
