namespace Db.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Joins the three parts in order; a null part counts as empty.
        /// </summary>
        public static string Concat(string first, string second, string third)
        {
            return string.Concat(first, second, third);
        }
    }
}
