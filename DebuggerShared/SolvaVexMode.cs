/*
 * Two modes, Enhanced and Standard; Enhanced is the default value.
 */
using System.Windows.Controls;
using DebuggerShared.Helpers;
using JetBrains.Annotations;

namespace DebuggerShared
{
    public enum SolvaVexMode
    {
        Enhanced,
        Standard
    }
}
