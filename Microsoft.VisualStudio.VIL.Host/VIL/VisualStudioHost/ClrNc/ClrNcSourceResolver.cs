/*
 * Maps exception stack frames to source positions in natively compiled CLR code by queuing
 * asynchronous debugger lookups on one work list and running them together. Execute allocates one
 * result slot per frame, asks AsyncFetchSourceLocationForFrame to queue work for each frame, then
 * executes the list. The callbacks write into the shared array at the frame's index. A frame is
 * resolved from its native instruction pointer, turned into an offset inside the containing native
 * module, or, when there is no native pointer, from its IL offset. A lookup that is skipped or
 * fails leaves that frame's entry null.
 */
using System;
using System.Linq;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Clr.NativeCompilation;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Symbols;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc
{
    static class ClrNcSourceResolver
    {
        internal static SourceLocation[] Execute(DkmClrNcRuntimeInstance runtimeInstance, ExceptionStackFrame[] frames)
        {
            // The returned array has exactly one slot per input frame, in input order, whether or
            // not that frame resolves.
            SourceLocation[] sourceLocations = new SourceLocation[frames.Length];

            DkmWorkList workList = DkmWorkList.Create(null);
            try
            {
                for (int i = 0; i < frames.Length; i++)
                {
                    AsyncFetchSourceLocationForFrame(runtimeInstance, workList, frames[i], sourceLocations, i);
                }

                // Runs the queued requests together with the callbacks they chain. The callbacks
                // fill sourceLocations, so the array is filled in only after this returns.
                workList.Execute();
                // Clearing the reference marks success, so the finally block cancels pending work
                // only when queuing or execution threw.
                workList = null;
            }
            finally
            {
                // If an error occurs while processing callback results, we need to make sure to cancel any pending work.
                if (workList != null)
                {
                    workList.Cancel();
                }
            }

            return sourceLocations;
        }

        /// <summary>
        /// Queues the lookups for one frame without waiting for them. Results arrive through
        /// callbacks during workList.Execute and are written to sourceLocations[frameIndex].
        /// </summary>
        static void AsyncFetchSourceLocationForFrame(DkmClrNcRuntimeInstance runtimeInstance, DkmWorkList workList, ExceptionStackFrame frame, SourceLocation[] sourceLocations, int frameIndex)
        {
            var lmi = VSHostUtilities.GetDkmClrModuleInstance(runtimeInstance, frame.Method.Module);
            var mni = (DkmClrNcModuleInstance)lmi;
            // Without a module object no symbol lookup can be made, so the frame stays unresolved.
            if (mni.Module == null)
            {
                return;
            }

            // This block gets called when we have an instruction address for the frame.
            Action<DkmClrNcInstructionAddress> processAddress = instructionAddress =>
            {
                // Get source info
                instructionAddress.GetSymbol().GetSourcePositionCallback(workList, DkmSourcePositionFlags.None, null, asyncResult =>
                    {
                        // Second stage, shared by both paths: a nonzero error code leaves the
                        // entry null; otherwise the document name and the span's start line and
                        // column are stored.
                        if (asyncResult.ErrorCode == 0)
                        {
                            DkmSourcePosition sourcePosition = asyncResult.SourcePosition;
                            sourceLocations[frameIndex] = new SourceLocation(sourcePosition.DocumentName, sourcePosition.TextSpan.StartLine, sourcePosition.TextSpan.StartColumn);
                        }
                    });
            };

            // Get the source line from the IL \ Native IP
            if (frame.NativeIP != 0)
            {
                var containerModuleInstance = mni.ContainerModule;
                // The native IP is absolute and must lie in [BaseAddress, BaseAddress + Size). For
                // example, with base 0x10000000 and size 0x2000, IP 0x10001F00 gives RVA 0x1F00,
                // while 0x10002000 is rejected.
                if (frame.NativeIP < containerModuleInstance.BaseAddress ||
                    frame.NativeIP >= containerModuleInstance.BaseAddress + containerModuleInstance.Size)
                {
                    // No native module containing the instruction
                    return;
                }

                // Because of the range check above, the RVA passed here is below Size.
                containerModuleInstance.CreateInstructionAddressFromRva(workList, (uint)(frame.NativeIP - containerModuleInstance.BaseAddress), asyncResult =>
                {
                    if (asyncResult.ErrorCode == 0)
                    {
                        processAddress(asyncResult.InstructionAddress);
                    }
                });
            }
            else if (frame.ILOffset != -1)
            {
                // IL fallback, used only when no native IP was recorded; -1 marks a missing IL
                // offset. The method id pairs the metadata token with method version 1.
                mni.CreateInstructionAddressesFromILAddress(workList, new DkmClrMethodId(frame.Method.MetadataToken, 1u), (uint)frame.ILOffset, asyncResult =>
                {
                    // Only the first of the returned native addresses is used for the source
                    // lookup.
                    if (asyncResult.ErrorCode == 0 && asyncResult.InstructionAddresses.Length > 0)
                    {
                        processAddress(asyncResult.InstructionAddresses[0]);
                    }
                });
            }
        }
    }
}
