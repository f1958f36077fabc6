using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;

namespace Core.Logging.LoggerContext
{
    /// <summary>
    /// Key-value context that follows the current async flow; a flow sees the pairs set before it
    /// started, and its own Set is not seen by its parent.
    /// </summary>
    public static class LoggerLogicalContext
    {
        private static readonly AsyncLocal<ImmutableDictionary<string, object>> Context =
            new AsyncLocal<ImmutableDictionary<string, object>>();

        public static IReadOnlyDictionary<string, object> GetAll() =>
            Context.Value ?? ImmutableDictionary<string, object>.Empty;

        /// <summary>
        /// Adds or replaces a pair; the dictionary is replaced, never changed, so other flows keep theirs.
        /// </summary>
        public static void Set(string key, object value) =>
            Context.Value = (Context.Value ?? ImmutableDictionary<string, object>.Empty).SetItem(key, value);
    }
}
