// Replacement for the maker's helper library (Welvidor, MBase), written from the add-in's calls.
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Welvidor
{
    public static class MBase
    {
        /// <summary>The method that called this one (not MBase.GetCurrentMethod itself).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MethodBase GetCurrentMethod()
        {
            return new StackFrame(1, false).GetMethod();
        }
    }
}
