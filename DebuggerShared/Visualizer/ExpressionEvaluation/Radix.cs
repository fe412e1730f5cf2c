namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    /// <summary>
    /// The number bases the debugger's evaluation calls take as radix (hexadecimal or decimal display).
    /// </summary>
    internal static class Radix
    {
        public const uint Decimal = 10;
        public const uint Hex = 16;
    }
}
