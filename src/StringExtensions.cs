namespace Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The conventional form of a name: lower case, invariant culture ("Staging" -> "staging").
        /// </summary>
        public static string ToConventionalName(this string name) => name.ToLowerInvariant();
    }
}
