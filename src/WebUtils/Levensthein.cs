using System;
using System.Resources;

namespace WebUtils
{
    /// <summary>
    /// Summary description for Levenshtein.
    /// </summary>
    public static class Levensthein
    {
        /// <summary>
        /// All calls share this matrix, and it is reused between calls to avoid allocating it each
        /// time.
        /// </summary>
        private static UInt16[,] D;

        #region Methods

        /// <summary>
        /// Reset matr.
        /// </summary>
        public static void Reset()
        {
            D = null;
        }

        /// <summary>
        /// Perform comparing operation for strings.
        /// </summary>
        /// <param name="s">string s param</param>
        /// <param name="t">string t param</param>
        /// <returns>returns weighted integer weighted number.</returns>
        public static UInt16 LD(string s, string t)
        {
            var n = (UInt16)s.Length;
            var m = (UInt16)t.Length;

            // The matrix is reallocated only when it is smaller than the inputs need, so it never
            // shrinks until Reset.
            if (D == null || (D.GetUpperBound(0) < n || D.GetUpperBound(1) < m))
                D = new UInt16[n + 1, m + 1];

            // An empty string is as far from the other as the other's length.
            if (n == 0) { return m; }
            if (m == 0) { return n; }
            UInt16 cost;
            // The first column and row hold the costs of deleting or inserting every prefix
            // character.
            for (UInt16 i = 0; i <= n; D[i, 0] = i++) ;
            for (UInt16 j = 0; j <= m; D[0, j] = j++) ;

            for (UInt16 i = 1; i <= n; i++)
            {
                for (UInt16 j = 1; j <= m; j++)
                {
                    if (s[i - 1] == t[j - 1])
                        cost = 0;
                    else
                        cost = 1;
                    // Takes the cheapest of deletion, insertion and substitution. For example,
                    // "kitten" and "sitting" give 3.
                    D[i, j] = (UInt16)(Math.Min(Math.Min(D[i - 1, j] + 1, D[i, j - 1] + 1), D[i - 1, j - 1] + cost));
                }
            }
            return D[n, m];
        }
        #endregion
    }

}
