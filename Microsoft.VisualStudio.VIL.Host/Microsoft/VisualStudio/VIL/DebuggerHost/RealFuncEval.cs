/*
 * A real function evaluation: the method runs in the debuggee, on the active thread of the current
 * local context, instead of under the interpreter. The interpreter's buffered side effects are
 * flushed first, so the debuggee sees them. What the method returns comes back held by a strong
 * handle (the caller disposes it); an exception it throws comes back as RealFuncEvalException; an
 * evaluation that could not run or complete fails with FuncEvalException and its HRESULT.
 */
using System.Collections.Generic;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal static class RealFuncEval
    {
        /// <summary>
        /// Calls the method (or, for a constructor, makes the object) in the debuggee; null when
        /// it returns nothing.
        /// </summary>
        internal static CorValue DoRealFuncEval(MethodBase method, CallArgs args)
        {
            GlobalContext context = Plumbing.GetGlobalContext(method);
            LocalContext localContext = context.GetLocalContext();
            CorEval eval = localContext.ActiveThread.CreateEval();

            List<CorValue> arguments = new List<CorValue>();
            if (args.This != null && !method.IsConstructor)
            {
                arguments.Add((CorValue)CorDebugUtility.GetCorValueForSlot(eval, args.This));
            }
            foreach (Slot arg in args.Args ?? new Slot[0])
            {
                arguments.Add((CorValue)CorDebugUtility.GetCorValueForSlot(eval, arg));
            }

            List<CorType> typeArguments = new List<CorType>();
            AddCorTypes(typeArguments, method.DeclaringType.GetGenericArguments());
            if (method.IsGenericMethod)
            {
                AddCorTypes(typeArguments, method.GetGenericArguments());
            }

            CorFunction function = CorDebugUtility.GetCorFunctionForMethodX(method);
            try
            {
                if (method.IsConstructor)
                {
                    eval.NewParameterizedObject(function, typeArguments.ToArray(), arguments.ToArray());
                }
                else
                {
                    eval.CallParameterizedFunction(function, typeArguments.ToArray(), arguments.ToArray());
                }
            }
            catch (CorDebugFailureException e)
            {
                throw new FuncEvalException((int)e.HResult);
            }
            return Complete(context, localContext, eval);
        }

        /// <summary>
        /// Makes an uninitialized object of the class in the debuggee (which runs its class
        /// constructor, if it has not run yet).
        /// </summary>
        internal static CorValue DoRealNewParameterizedObjectNoConstructor(CorClass cls, GlobalContext context, CorType[] typeArguments)
        {
            LocalContext localContext = context.GetLocalContext();
            CorEval eval = localContext.ActiveThread.CreateEval();
            try
            {
                eval.NewParameterizedObjectNoConstructor(cls, typeArguments);
            }
            catch (CorDebugFailureException e)
            {
                throw new FuncEvalException((int)e.HResult);
            }
            return Complete(context, localContext, eval);
        }

        private static void AddCorTypes(List<CorType> corTypes, Type[] types)
        {
            foreach (Type type in types)
            {
                CorType corType = CorDebugUtility.GetCorTypeForTypeX(type);
                if (corType == null)
                {
                    throw new InterpreterExecutionException("The type " + type + " is not loaded in the debuggee");
                }
                corTypes.Add(corType);
            }
        }

        private static CorValue Complete(GlobalContext context, LocalContext localContext, CorEval eval)
        {
            context.FlushSideEffects();
            bool fCompleted = context.WaitForFuncEvalComplete(eval, localContext.EvalFlags);
            CorValue result = eval.Result;
            CorValue held = Hold(result);
            if (!fCompleted)
            {
                throw new RealFuncEvalException(held);
            }
            return held;
        }

        /// <summary>
        /// A strong handle on what the evaluation returned, so it outlives the debuggee running.
        /// </summary>
        private static CorValue Hold(CorValue result)
        {
            if (result == null || result.Type == System.Reflection.Adds.CorElementType.VOID)
            {
                return null;
            }
            ICorValue value = result;
            ICorReferenceValue reference = result.CastToReferenceValue();
            if (reference != null)
            {
                if (reference.IsNull)
                {
                    return result;
                }
                value = reference.Dereference();
            }
            ICorHeapValue heapValue = value.CastToHeapValue();
            return heapValue == null ? result : (CorValue)heapValue.CreateHandle(CorDebugHandleType.HANDLE_STRONG);
        }
    }
}
