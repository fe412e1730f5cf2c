/*
 * Reserves a 36-byte sequential layout for reading the native record.
 */
using System.Runtime.InteropServices;

// Stucture that describes information about a multiple inheritance class hierarchy, including
// complete type and inheritience hierarchy information.
[StructLayout( LayoutKind.Sequential, Size = 36 )]
unsafe struct _s__RTTICompleteObjectLocator2
{
    /// <summary>
    /// Only field, at offset zero; the Size attribute pads the rest.
    /// </summary>
    int kx;
}
