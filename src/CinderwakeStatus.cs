/*
 * Static list of error message strings, shared across the mod.
 */
using System.Collections.Generic;

namespace Cinderwake
{
    // Collected error messages.
    internal static class CinderwakeStatus
    {
        public static readonly List<string> Errors = new List<string>();
    }
}
