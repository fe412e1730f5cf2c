/*
 * Acts as a call-stack filter that passes every frame through unchanged and, in UnderSolvaVex
 * mode, records each managed frame's method token, IL offset, module and top-frame flag in a
 * static dictionary keyed by frame base address. Before a frame's entry is written, ValidateFrame
 * checks it against any entry already stored for the same base. GetFrameBetweenAddresses later
 * reads that dictionary, trying exact base and end addresses before scanning for any key in range.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.Infrastructure.Decompilation;

namespace SolvaVex.ConcordComponent
{
    public class StackFramesCollector : IDkmCallStackFilter
    {
        /// <summary>
        /// Static, so it is shared by every instance; a frame at an already-seen base address
        /// replaces the earlier entry.
        /// </summary>
        public static Dictionary<ulong, FrameMethodInfo> FramesInfo = new Dictionary<ulong, FrameMethodInfo>();

        DkmStackWalkFrame[] IDkmCallStackFilter.FilterNextFrame(DkmStackContext stackContext, DkmStackWalkFrame input)
        {
            if (input == null)
            {
                // A null input yields null, so no frames are added.
                return null;
            }
            if (Consts.SolvaVexDebuggerMode == SolvaVexDebuggerMode.UnderSolvaVex)
            {
                // Frames without a CLR instruction address, such as native frames, pass through
                // without being recorded.
                if (input.InstructionAddress is DkmClrInstructionAddress addr)
                {
                    ValidateFrame(input, addr);
                    FramesInfo[input.FrameBase] = new FrameMethodInfo
                    {
                        MethodName = input.Description,
                        Token = addr.MethodId.Token,
                        ILOffset = addr.ILOffset,
                        ModuleName = addr.ModuleInstance.FullName,
                        ModuleMVID = addr.ModuleInstance.Mvid,
                        IsTopFrame = input.Flags.HasFlag(DkmStackWalkFrameFlags.TopFrame)
                    };
                }
            }
            // The input frame is returned as-is in every case, so the filter never hides or
            // replaces frames.
            return new[] { input };
        }

        private static void ValidateFrame(DkmStackWalkFrame input, DkmClrInstructionAddress dkmClrInstructionAddress)
        {
            if (FramesInfo.TryGetValue(input.FrameBase, out FrameMethodInfo frameMethodInfo))
            {
                // A matching base with a different method token or module name counts as
                // inconsistent.
                if (dkmClrInstructionAddress.MethodId.Token != frameMethodInfo.Token ||
                    dkmClrInstructionAddress.ModuleInstance.FullName != frameMethodInfo.ModuleName)
                {
                    Guard.ShouldNotGetHere(new Exception("Same frames, different tokens / modules"));
                }
            }
        }

        public static FrameMethodInfo GetFrameBetweenAddresses(ulong baseAddress, ulong endAddress)
        {
            if (FramesInfo.TryGetValue(baseAddress, out FrameMethodInfo frameMethodInfo))
            {
                return frameMethodInfo;
            }
            if (FramesInfo.TryGetValue(endAddress, out frameMethodInfo))
            {
                return frameMethodInfo;
            }

            // Fallback scan is linear in the dictionary size and returns the first match in
            // enumeration order.
            foreach (KeyValuePair<ulong, FrameMethodInfo> pair in FramesInfo)
            {
                if (pair.Key.IsBetween(endAddress, baseAddress))
                {
                    return pair.Value;
                }
            }

            // Null when neither exact key nor any key in range matches.
            return null;
        }
    }
}
