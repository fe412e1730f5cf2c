/*
 * Runs one method's IL by walking its bytes with a program counter. Values, arithmetic, calls and
 * the object model are handed to the virtual machine and helper classes, and the operand stack
 * lives in the frame. Run starts RunBlock over the whole body, and RunBlock loops over
 * RunInstructions. When an interpreter exception or one of five wrapped CLR exceptions escapes,
 * RunBlock searches the clauses whose try region covers the faulting instruction, evaluates
 * filters and runs finally and fault blocks, then resumes at the chosen handler or rethrows.
 * Finally and filter blocks run as nested RunBlock calls over their own ranges and return through
 * endfinally or endfilter. m_constrained carries a constrained. prefix to the next instruction,
 * and m_activeCatches lets rethrow find the exception being handled.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using OpCode = System.Reflection.Emit.OpCode;
using OperandType = System.Reflection.Emit.OperandType;
using ExceptionHandlingClauseOptions = System.Reflection.ExceptionHandlingClauseOptions;

namespace Ilrun
{
    /// <summary>
    /// Interprets the IL of one method in its frame: the evaluation stack, branches, calls,
    /// and the exception handling clauses (catch, filter, finally, fault).
    /// </summary>
    internal class MethodInterpreter
    {
        private readonly VirtualMachine m_vm;
        /// <summary>
        /// Holds the stack, locals, arguments and IP. Nested RunBlock calls for filters and
        /// finallies share it, which is why those paths clear, save or restore the stack.
        /// </summary>
        private readonly BaseFrame m_frame;
        private readonly MethodBase m_method;
        /// <summary>
        /// Raw IL of the body. pc is an index into this array, and every opcode case must consume
        /// exactly its own operand bytes so that pc lands on the next instruction.
        /// </summary>
        private readonly byte[] m_il;
        /// <summary>
        /// Scanned in list order by RunBlock and Leave. In RunBlock the first matching catch or
        /// filter ends the scan, so only finally or fault clauses listed before it are run.
        /// </summary>
        private readonly IList<ExceptionHandlingClause> m_clauses;
        private readonly Module m_module;
        /// <summary>
        /// Generic arguments of the declaring type and of the method; null when not generic. They
        /// are passed to every token resolution so that generic tokens resolve in this method's
        /// context.
        /// </summary>
        private readonly Type[] m_typeArgs;
        private readonly Type[] m_methodArgs;
        /// <summary>
        /// Pairs of a catch or filter clause and the exception it is handling. RunBlock keeps at
        /// most one entry per clause, rethrow searches from the newest entry, and Leave drops
        /// entries whose handler region is exited.
        /// </summary>
        private readonly List<KeyValuePair<ExceptionHandlingClause, InterpreterException>> m_activeCatches = new List<KeyValuePair<ExceptionHandlingClause, InterpreterException>>();

        /// <summary>
        /// Type from a constrained. prefix. It is cleared after every instruction except
        /// constrained. itself, and ExecuteCall clears it when it consumes it, so it affects only
        /// the next instruction.
        /// </summary>
        private Type m_constrained;

        /// <summary>
        /// Why a RunBlock or RunInstructions call returned: ret, endfinally or endfilter. Other
        /// exits happen by exception.
        /// </summary>
        private enum ExitKind
        {
            Return,
            EndFinally,
            EndFilter,
        }

        internal MethodInterpreter(VirtualMachine vm, BaseFrame frame, MethodBody body)
        {
            m_vm = vm;
            m_frame = frame;
            m_method = frame.Method;
            m_il = body.GetILAsByteArray();
            m_clauses = body.ExceptionHandlingClauses;
            m_module = m_method.Module;
            // Computed once here so that ResolveType, ResolveMethod and ResolveField do not
            // recompute them on every token.
            m_typeArgs = m_method.DeclaringType != null && m_method.DeclaringType.IsGenericType ? m_method.DeclaringType.GetGenericArguments() : null;
            m_methodArgs = m_method.IsGenericMethod ? m_method.GetGenericArguments() : null;
        }

        private List<Slot> Stack
        {
            get { return m_frame.Stack; }
        }

        private ISlotFactory Factory
        {
            get { return m_vm.SlotFactory; }
        }

        /// <summary>
        /// result stays null for a void method, because RunInstructions sets it only on a ret that
        /// has a return value. The exit kind is not needed here.
        /// </summary>
        internal Slot Run()
        {
            Slot result;
            RunBlock(0, 0, m_il.Length, out result);
            return result;
        }

        #region stack

        private void Push(Slot slot)
        {
            m_frame.Push(slot);
        }

        private Slot Pop()
        {
            // On an empty stack last is -1, and the method reports underflow instead of indexing
            // the list.
            int last = Stack.Count - 1;
            if (last < 0)
            {
                throw new InterpreterExecutionException("Evaluation stack underflow");
            }
            Slot slot = Stack[last];
            Stack.RemoveAt(last);
            return slot;
        }

        private Slot Peek()
        {
            return Stack[Stack.Count - 1];
        }

        /// <summary>
        /// Value types are copied so that a later store to the source (a local, field or element)
        /// does not change the pushed value. Reference values are pushed as the same slot.
        /// </summary>
        private static Slot Copy(Slot slot)
        {
            return slot.IsValueType ? slot.MakeValueTypeCopy() : slot;
        }

        #endregion

        #region operands

        private int ReadInt32(ref int pc)
        {
            // Reads the four bytes at pc, then advances pc past them so it points at the next
            // operand or instruction.
            int value = BitConverter.ToInt32(m_il, pc);
            pc += 4;
            return value;
        }

        private Type ResolveType(int token)
        {
            return m_module.ResolveType(token, m_typeArgs, m_methodArgs);
        }

        private MethodBase ResolveMethod(int token)
        {
            return m_module.ResolveMethod(token, m_typeArgs, m_methodArgs);
        }

        private FieldInfo ResolveField(int token)
        {
            return m_module.ResolveField(token, m_typeArgs, m_methodArgs);
        }

        #endregion

        /// <summary>
        /// Runs the instructions from pc on, inside the block [blockStart, blockEnd) (the method
        /// body, or a finally or filter block), handling the exceptions its own clauses catch.
        /// </summary>
        private ExitKind RunBlock(int pc, int blockStart, int blockEnd, out Slot result)
        {
            // Each pass runs until the block exits normally. When a handler is found, pc is set to
            // it and the loop resumes from there.
            while (true)
            {
                // RunInstructions updates this by ref to the start of each instruction. After an
                // exception it holds the faulting instruction's offset, and RunFinally or Leave
                // may move it into a finally block that threw.
                int instructionStart = pc;
                InterpreterException exception;
                try
                {
                    return RunInstructions(ref pc, ref instructionStart, blockStart, blockEnd, out result);
                }
                catch (InterpreterException ie)
                {
                    exception = ie;
                }
                catch (ArithmeticException e)
                {
                    exception = new InterpreterException(Utility.GetSlotForObject(m_vm, e));
                }
                catch (IndexOutOfRangeException e)
                {
                    exception = new InterpreterException(Utility.GetSlotForObject(m_vm, e));
                }
                catch (NullReferenceException e)
                {
                    exception = new InterpreterException(Utility.GetSlotForObject(m_vm, e));
                }
                catch (InvalidCastException e)
                {
                    exception = new InterpreterException(Utility.GetSlotForObject(m_vm, e));
                }
                catch (ArrayTypeMismatchException e)
                {
                    exception = new InterpreterException(Utility.GetSlotForObject(m_vm, e));
                }

            // Re-entered when a finally throws, so the replacement exception is matched against
            // clauses from the finally's position.
            findHandler:
                var pendingFinallies = new List<ExceptionHandlingClause>();
                ExceptionHandlingClause handler = null;
                foreach (ExceptionHandlingClause clause in m_clauses)
                {
                    // Ignores clauses whose try region does not cover the faulting instruction or
                    // that lie outside this block. A nested RunBlock for a finally or filter
                    // handles only clauses inside that block and leaves the rest to the outer
                    // RunBlock after the exception propagates.
                    if (!TryContains(clause, instructionStart) || clause.TryOffset < blockStart || clause.TryOffset + clause.TryLength > blockEnd)
                    {
                        continue;
                    }
                    if (clause.Flags == ExceptionHandlingClauseOptions.Clause)
                    {
                        // Typed catch: the first clause whose catch type matches the exception
                        // object wins.
                        if (Stuff.IsInst(exception.ExceptionSlot, clause.CatchType, false))
                        {
                            handler = clause;
                            break;
                        }
                    }
                    else if (clause.Flags == ExceptionHandlingClauseOptions.Filter)
                    {
                        // The filter starts with only the exception on the stack. It runs from
                        // FilterOffset up to HandlerOffset because the filter code sits just
                        // before its handler, and its endfilter value chooses the handler when
                        // true.
                        Stack.Clear();
                        Push(exception.ExceptionSlot);
                        Slot filterResult;
                        RunBlock(clause.FilterOffset, clause.FilterOffset, clause.HandlerOffset, out filterResult);
                        if (IsTrue(filterResult))
                        {
                            handler = clause;
                            break;
                        }
                    }
                    else
                    {
                        pendingFinallies.Add(clause);
                    }
                }

                // Runs the collected finally and fault blocks in list order, after filters have
                // run but before control moves to the handler.
                foreach (ExceptionHandlingClause clause in pendingFinallies)
                {
                    try
                    {
                        RunFinally(clause, ref instructionStart);
                    }
                    catch (InterpreterException ie)
                    {
                        // an exception thrown in the finally replaces this one
                        exception = ie;
                        goto findHandler;
                    }
                }
                // No clause in this block handles it, so it propagates to the enclosing RunBlock
                // call or out of Run.
                if (handler == null)
                {
                    throw exception;
                }

                // Replaces any earlier entry for the same clause so a handler re-entered by a new
                // exception does not leave a stale entry for rethrow.
                m_activeCatches.RemoveAll(p => p.Key == handler);
                m_activeCatches.Add(new KeyValuePair<ExceptionHandlingClause, InterpreterException>(handler, exception));
                // A handler starts with an evaluation stack holding only the exception object.
                Stack.Clear();
                Push(exception.ExceptionSlot);
                pc = handler.HandlerOffset;
            }
        }

        private static bool TryContains(ExceptionHandlingClause clause, int pc)
        {
            // Half-open range. With TryOffset 10 and TryLength 5, offsets 10 to 14 are inside and
            // 15 is not.
            return pc >= clause.TryOffset && pc < clause.TryOffset + clause.TryLength;
        }

        private static bool HandlerContains(ExceptionHandlingClause clause, int pc)
        {
            return pc >= clause.HandlerOffset && pc < clause.HandlerOffset + clause.HandlerLength;
        }

        /// <summary>
        /// Runs a finally block; an exception thrown in it leaves with at inside the finally, so the clauses around it handle it.
        /// </summary>
        private void RunFinally(ExceptionHandlingClause clause, ref int at)
        {
            // The finally runs on an empty stack. The caller's stack is restored only after a
            // normal exit; on an exception it is left cleared, since handlers clear it anyway.
            List<Slot> saved = new List<Slot>(Stack);
            Stack.Clear();
            Slot ignored;
            try
            {
                RunBlock(clause.HandlerOffset, clause.HandlerOffset, clause.HandlerOffset + clause.HandlerLength, out ignored);
            }
            catch (InterpreterException)
            {
                // Moves the fault position to the finally's start. The handler search then
                // considers clauses enclosing the finally block instead of those that enclosed the
                // original instruction.
                at = clause.HandlerOffset;
                throw;
            }
            Stack.Clear();
            Stack.AddRange(saved);
        }

        /// <summary>
        /// leave: the finally blocks of the try regions left run, innermost first (one that throws sets at inside it).
        /// </summary>
        private void Leave(int from, int target, int blockStart, int blockEnd, ref int at)
        {
            // The evaluation stack is emptied when leaving a region, before any finally runs.
            Stack.Clear();
            foreach (ExceptionHandlingClause clause in m_clauses)
            {
                // Runs finally clauses (not fault clauses) whose try region holds the leave but
                // not its target, and only those nested in the current block. Clauses are visited
                // in list order.
                if (clause.Flags == ExceptionHandlingClauseOptions.Finally
                    && TryContains(clause, from) && !TryContains(clause, target)
                    && clause.TryOffset >= blockStart && clause.TryOffset + clause.TryLength <= blockEnd)
                {
                    RunFinally(clause, ref at);
                }
            }
            // Catch handlers being exited are forgotten so rethrow no longer finds them. A leave
            // whose target stays inside the handler keeps its entry.
            m_activeCatches.RemoveAll(p => HandlerContains(p.Key, from) && !HandlerContains(p.Key, target));
        }

        /// <summary>
        /// Decodes and executes one instruction per pass. It returns only on ret, endfinally or
        /// endfilter; every other exit is an exception that RunBlock handles.
        /// </summary>
        private ExitKind RunInstructions(ref int pc, ref int instructionStart, int blockStart, int blockEnd, out Slot result)
        {
            result = null;
            while (true)
            {
                instructionStart = pc;
                // The frame's IP and the machine's per-instruction callback see the offset before
                // the opcode is decoded.
                m_frame.IP = pc;
                m_vm.OnInstruction();
                if (pc >= m_il.Length)
                {
                    throw new InterpreterExecutionException("Execution ran past the end of the method body");
                }

                // Advances pc past the opcode bytes only. The matching case below reads the
                // operand.
                OpCode op = Stuff.DecodeOpCode(m_il, ref pc);
                int token;
                switch (op.OperandType)
                {
                    case OperandType.InlineNone:
                        break;
                }

                // Dispatch is by opcode name, so the short and long forms of an instruction can
                // share one case.
                switch (op.Name)
                {
                    case "nop":
                    case "break":
                    case "volatile.":
                    case "readonly.":
                    case "tail.":
                        break;
                    case "unaligned.":
                        // The one-byte alignment operand is skipped.
                        pc++;
                        break;
                    case "constrained.":
                        // Stored for the next instruction. The cleanup at the end of the loop
                        // skips this opcode so the value survives one step.
                        m_constrained = ResolveType(ReadInt32(ref pc));
                        break;

                    // arguments and locals
                    case "ldarg.0": LoadArg(0); break;
                    case "ldarg.1": LoadArg(1); break;
                    case "ldarg.2": LoadArg(2); break;
                    case "ldarg.3": LoadArg(3); break;
                    // Short forms read an unsigned one-byte index; the long forms below read a
                    // two-byte index and advance pc by 2.
                    case "ldarg.s": LoadArg(m_il[pc++]); break;
                    case "ldarg": LoadArg(BitConverter.ToUInt16(m_il, pc)); pc += 2; break;
                    case "ldarga.s": Push(m_frame.GetArgumentAddress(m_il[pc++])); break;
                    case "ldarga": Push(m_frame.GetArgumentAddress(BitConverter.ToUInt16(m_il, pc))); pc += 2; break;
                    case "starg.s": StoreArg(m_il[pc++]); break;
                    case "starg": StoreArg(BitConverter.ToUInt16(m_il, pc)); pc += 2; break;
                    case "ldloc.0": Push(Copy(m_frame.GetLocalVariable(0))); break;
                    case "ldloc.1": Push(Copy(m_frame.GetLocalVariable(1))); break;
                    case "ldloc.2": Push(Copy(m_frame.GetLocalVariable(2))); break;
                    case "ldloc.3": Push(Copy(m_frame.GetLocalVariable(3))); break;
                    case "ldloc.s": Push(Copy(m_frame.GetLocalVariable(m_il[pc++]))); break;
                    case "ldloc": Push(Copy(m_frame.GetLocalVariable(BitConverter.ToUInt16(m_il, pc)))); pc += 2; break;
                    case "stloc.0": m_frame.SetLocalVariable(0, Pop()); break;
                    case "stloc.1": m_frame.SetLocalVariable(1, Pop()); break;
                    case "stloc.2": m_frame.SetLocalVariable(2, Pop()); break;
                    case "stloc.3": m_frame.SetLocalVariable(3, Pop()); break;
                    case "stloc.s": m_frame.SetLocalVariable(m_il[pc++], Pop()); break;
                    case "stloc": m_frame.SetLocalVariable(BitConverter.ToUInt16(m_il, pc), Pop()); pc += 2; break;
                    case "ldloca.s": Push(m_frame.GetLocalVariableAddress(m_il[pc++])); break;
                    case "ldloca": Push(m_frame.GetLocalVariableAddress(BitConverter.ToUInt16(m_il, pc))); pc += 2; break;

                    // constants
                    case "ldnull": Push(Utility.GetSlotForNull(Factory)); break;
                    case "ldc.i4.m1": Push(Utility.GetSlotForInteger(Factory, -1)); break;
                    case "ldc.i4.0": Push(Utility.GetSlotForInteger(Factory, 0)); break;
                    case "ldc.i4.1": Push(Utility.GetSlotForInteger(Factory, 1)); break;
                    case "ldc.i4.2": Push(Utility.GetSlotForInteger(Factory, 2)); break;
                    case "ldc.i4.3": Push(Utility.GetSlotForInteger(Factory, 3)); break;
                    case "ldc.i4.4": Push(Utility.GetSlotForInteger(Factory, 4)); break;
                    case "ldc.i4.5": Push(Utility.GetSlotForInteger(Factory, 5)); break;
                    case "ldc.i4.6": Push(Utility.GetSlotForInteger(Factory, 6)); break;
                    case "ldc.i4.7": Push(Utility.GetSlotForInteger(Factory, 7)); break;
                    case "ldc.i4.8": Push(Utility.GetSlotForInteger(Factory, 8)); break;
                    // The operand byte is sign-extended, so 0xFF pushes -1 and 0x7F pushes 127.
                    case "ldc.i4.s": Push(Utility.GetSlotForInteger(Factory, unchecked((sbyte)m_il[pc++]))); break;
                    case "ldc.i4": Push(Utility.GetSlotForInteger(Factory, ReadInt32(ref pc))); break;
                    case "ldc.i8": Push(Utility.GetSlotForObject(Factory, BitConverter.ToInt64(m_il, pc))); pc += 8; break;
                    // A four-byte float is widened to double before it is pushed.
                    case "ldc.r4": Push(Utility.GetSlotForObject(Factory, (double)BitConverter.ToSingle(m_il, pc))); pc += 4; break;
                    case "ldc.r8": Push(Utility.GetSlotForObject(Factory, BitConverter.ToDouble(m_il, pc))); pc += 8; break;
                    case "ldstr": Push(Utility.GetSlotForString(Factory, m_module.ResolveString(ReadInt32(ref pc)))); break;

                    // stack
                    case "dup": Push(Copy(Peek())); break;
                    case "pop": Pop(); break;

                    // branches
                    case "br.s": pc = pc + 1 + unchecked((sbyte)m_il[pc]); break;
                    case "br": { int offset = ReadInt32(ref pc); pc += offset; } break;
                    case "brtrue.s": case "brfalse.s":
                    case "brtrue": case "brfalse":
                        {
                            int target = BranchTarget(op, ref pc);
                            bool fTrue = IsTrue(Pop());
                            // Branches when the value's truth matches the opcode kind: brtrue
                            // jumps on true and brfalse on false.
                            if (fTrue == op.Name.StartsWith("brtrue", StringComparison.Ordinal))
                            {
                                pc = target;
                            }
                        }
                        break;
                    case "beq.s": case "beq": case "bne.un.s": case "bne.un":
                    case "bge.s": case "bge": case "bge.un.s": case "bge.un":
                    case "bgt.s": case "bgt": case "bgt.un.s": case "bgt.un":
                    case "ble.s": case "ble": case "ble.un.s": case "ble.un":
                    case "blt.s": case "blt": case "blt.un.s": case "blt.un":
                        {
                            int target = BranchTarget(op, ref pc);
                            // The right operand is on top, so b is popped first.
                            Slot b = Pop();
                            Slot a = Pop();
                            // Drops the short-form suffix so both forms share a comparison name;
                            // for example "blt.un.s" becomes "blt.un".
                            string name = op.Name.EndsWith(".s", StringComparison.Ordinal) ? op.Name.Substring(0, op.Name.Length - 2) : op.Name;
                            if (Arithmetic.Compare(name, a, b))
                            {
                                pc = target;
                            }
                        }
                        break;
                    case "switch":
                        {
                            int count = ReadInt32(ref pc);
                            // The table holds count four-byte offsets, each relative to the end of
                            // the table. With count 3 and pc 100 before the count, ReadInt32
                            // leaves pc at 104, baseOffset is 104 + 12 = 116, and value 1 jumps to
                            // 116 plus the offset stored at 108.
                            int baseOffset = pc + count * 4;
                            uint value = unchecked((uint)SlotDecoder.GetAsInt32(Pop()));
                            // The cast to uint makes negative values large, so they fall through
                            // to baseOffset just like values of count or more.
                            if (value < (uint)count)
                            {
                                pc = baseOffset + BitConverter.ToInt32(m_il, pc + (int)value * 4);
                            }
                            else
                            {
                                pc = baseOffset;
                            }
                        }
                        break;

                    // comparisons
                    case "ceq": case "cgt": case "cgt.un": case "clt": case "clt.un":
                        {
                            Slot b = Pop();
                            Slot a = Pop();
                            // Maps each compare to a branch name so Compare is shared: ceq becomes
                            // beq, cgt.un becomes bgt.un, clt becomes blt. The bool result is
                            // pushed as 1 or 0.
                            string name = op.Name == "ceq" ? "beq" : "b" + op.Name.Substring(1);
                            Push(Utility.GetSlotForInteger(Factory, Arithmetic.Compare(name, a, b) ? 1 : 0));
                        }
                        break;

                    // arithmetic
                    case "add": case "sub": case "mul": case "div": case "rem":
                    case "div.un": case "rem.un": case "and": case "or": case "xor":
                    case "shl": case "shr": case "shr.un":
                    case "add.ovf": case "add.ovf.un": case "sub.ovf": case "sub.ovf.un":
                    case "mul.ovf": case "mul.ovf.un":
                        {
                            Slot b = Pop();
                            Slot a = Pop();
                            Push(Arithmetic.Binary(m_vm, op.Name, a, b));
                        }
                        break;
                    case "neg": case "not":
                        Push(Arithmetic.Unary(m_vm, op.Name, Pop()));
                        break;
                    case "ckfinite":
                        {
                            // The value is only peeked and stays on the stack. A NaN or infinity
                            // throws an ArithmeticException, which RunBlock turns into a catchable
                            // exception.
                            double d = Convert.ToDouble(SlotDecoder.GetAsPrimitive(Peek()).BoxedValue, System.Globalization.CultureInfo.InvariantCulture);
                            if (double.IsNaN(d) || double.IsInfinity(d))
                            {
                                throw new ArithmeticException();
                            }
                        }
                        break;

                    // conversions
                    case "conv.i1": case "conv.i2": case "conv.i4": case "conv.i8":
                    case "conv.u1": case "conv.u2": case "conv.u4": case "conv.u8":
                    case "conv.r4": case "conv.r8": case "conv.r.un": case "conv.i": case "conv.u":
                    case "conv.ovf.i1": case "conv.ovf.i2": case "conv.ovf.i4": case "conv.ovf.i8":
                    case "conv.ovf.u1": case "conv.ovf.u2": case "conv.ovf.u4": case "conv.ovf.u8":
                    case "conv.ovf.i": case "conv.ovf.u":
                    case "conv.ovf.i1.un": case "conv.ovf.i2.un": case "conv.ovf.i4.un": case "conv.ovf.i8.un":
                    case "conv.ovf.u1.un": case "conv.ovf.u2.un": case "conv.ovf.u4.un": case "conv.ovf.u8.un":
                    case "conv.ovf.i.un": case "conv.ovf.u.un":
                        Push(Arithmetic.Convert(m_vm, op.Name, Pop()));
                        break;

                    // calls
                    case "call":
                    case "callvirt":
                        ExecuteCall(ResolveMethod(ReadInt32(ref pc)), op.Name == "callvirt");
                        break;
                    case "newobj":
                        ExecuteNewObj(ResolveMethod(ReadInt32(ref pc)));
                        break;
                    case "ret":
                        // The popped value is marshaled to the declared return type. A void method
                        // leaves result null.
                        if (Utility.HasReturnValue(m_method))
                        {
                            Type returnType = ((MethodInfo)m_method).ReturnType;
                            result = Marshal(Pop(), returnType);
                        }
                        return ExitKind.Return;
                    case "ldftn":
                        // The handle is typed as a native int, the way a function pointer sits on
                        // the stack.
                        Push(new RuntimeHandleSlot(m_vm.Host, ResolveMethod(ReadInt32(ref pc)), m_vm.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_I)));
                        break;
                    case "ldvirtftn":
                        {
                            MethodBase method = ResolveMethod(ReadInt32(ref pc));
                            Slot obj = Pop();
                            if (obj.IsNull())
                            {
                                throw new NullReferenceException();
                            }
                            // Resolves the override for the object's runtime type, using the
                            // resolver of the host cast to DefaultHost.
                            method = ((DefaultHost)m_vm.Host).VirtualDispatchResolver.ResolveVirtualMethod(obj.GetTypeX(), method);
                            Push(new RuntimeHandleSlot(m_vm.Host, method, m_vm.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_I)));
                        }
                        break;

                    // objects and fields
                    case "ldfld":
                        {
                            FieldInfo field = ResolveField(ReadInt32(ref pc));
                            Slot obj = Pop();
                            // For a static field the popped object is ignored.
                            if (field.IsStatic)
                            {
                                Push(m_vm.ReadStaticField(field));
                                break;
                            }
                            CheckNotNull(obj);
                            Push(Copy(obj.GetField(field)));
                        }
                        break;
                    case "ldflda":
                        {
                            FieldInfo field = ResolveField(ReadInt32(ref pc));
                            Slot obj = Pop();
                            CheckNotNull(obj);
                            Push(obj.GetFieldAddress(field));
                        }
                        break;
                    case "stfld":
                        {
                            FieldInfo field = ResolveField(ReadInt32(ref pc));
                            // The value is on top of the stack and the target object is beneath
                            // it.
                            Slot value = Pop();
                            Slot obj = Pop();
                            if (field.IsStatic)
                            {
                                m_vm.WriteStaticField(field, value);
                                break;
                            }
                            CheckNotNull(obj);
                            obj.SetField(Marshal(value, field.FieldType), field);
                        }
                        break;
                    case "ldsfld":
                        Push(m_vm.ReadStaticField(ResolveField(ReadInt32(ref pc))));
                        break;
                    case "ldsflda":
                        {
                            FieldInfo field = ResolveField(ReadInt32(ref pc));
                            var defaultHost = m_vm.Host as DefaultHost;
                            // A DefaultHost supplies the address itself; any other host gets a
                            // StaticFieldAddressSlot.
                            Push(defaultHost == null ? new StaticFieldAddressSlot(m_vm, field) : defaultHost.GetStaticFieldAddress(field, m_vm));
                        }
                        break;
                    case "stsfld":
                        {
                            FieldInfo field = ResolveField(ReadInt32(ref pc));
                            m_vm.WriteStaticField(field, Marshal(Pop(), field.FieldType));
                        }
                        break;
                    case "castclass":
                    case "isinst":
                        {
                            Type type = ResolveType(ReadInt32(ref pc));
                            Slot obj = Pop();
                            // A null reference passes both castclass and isinst unchanged.
                            if (obj.IsNull() || Stuff.IsInst(obj, type, true))
                            {
                                Push(obj);
                            }
                            else if (op.Name == "isinst")
                            {
                                Push(Utility.GetSlotForNull(Factory));
                            }
                            else
                            {
                                throw new InvalidCastException();
                            }
                        }
                        break;
                    case "box":
                        {
                            Type type = ResolveType(ReadInt32(ref pc));
                            // The value is copied so the box does not alias its source. For a
                            // Nullable type, a false HasValue boxes as a null reference; otherwise
                            // the inner value is boxed under its own type, so an int? holding 5
                            // boxes as an int.
                            Slot value = Copy(Pop());
                            if (Utility.IsNullableType(type))
                            {
                                FieldInfo hasValueField, valueField;
                                Utility.GetNullableFields(type, out hasValueField, out valueField);
                                value = SlotDecoder.GetAsBoolean(value.GetField(hasValueField)) ? value.GetField(valueField) : Utility.GetSlotForNull(Factory);
                                type = valueField.FieldType;
                            }
                            Push(Utility.Box(m_vm, Marshal(value, type)));
                        }
                        break;
                    case "unbox":
                        {
                            // The type token is read only to advance pc. The pushed placeholder
                            // wraps the unboxed value under that value's own type.
                            ResolveType(ReadInt32(ref pc));
                            Slot obj = Pop();
                            CheckNotNull(obj);
                            Slot value = obj.IsBox ? obj.GetUnboxValue() : obj;
                            Push(new PlaceholderSlot(value.GetTypeX(), value, false));
                        }
                        break;
                    case "unbox.any":
                        {
                            Type type = ResolveType(ReadInt32(ref pc));
                            Slot obj = Pop();
                            // For a reference type, unbox.any acts as castclass: null passes
                            // through, and a mismatch throws.
                            if (!type.IsValueType)
                            {
                                if (!obj.IsNull() && !Stuff.IsInst(obj, type, true))
                                {
                                    throw new InvalidCastException();
                                }
                                Push(obj);
                                break;
                            }
                            if (Utility.IsNullableType(type))
                            {
                                FieldInfo hasValueField, valueField;
                                Utility.GetNullableFields(type, out hasValueField, out valueField);
                                // Builds a new Nullable instance. A null source gives HasValue
                                // false and the default inner value; otherwise it gives HasValue
                                // true and a copy of the unboxed value.
                                Slot nullable = m_vm.DirectAllocateObject(type);
                                nullable.SetField(Utility.GetSlotForBool(Factory, !obj.IsNull()), hasValueField);
                                nullable.SetField(obj.IsNull() ? m_vm.GetDefaultValueForType2(valueField.FieldType) : Marshal(Copy(obj.IsBox ? obj.GetUnboxValue() : obj), valueField.FieldType), valueField);
                                Push(nullable);
                                break;
                            }
                            // A plain value type cannot come from null, and the object must match
                            // the type exactly.
                            CheckNotNull(obj);
                            if (!Stuff.IsInst(obj, type, false))
                            {
                                throw new InvalidCastException();
                            }
                            Slot value = obj.IsBox ? obj.GetUnboxValue() : obj;
                            Push(Marshal(Copy(value), type));
                        }
                        break;
                    case "ldobj":
                        {
                            Type type = ResolveType(ReadInt32(ref pc));
                            // Loads through the address, copies the value type and marshals it to
                            // the token's type.
                            Push(Marshal(Copy(Pop().LoadIndirect()), type));
                        }
                        break;
                    case "stobj":
                        {
                            Type type = ResolveType(ReadInt32(ref pc));
                            Slot value = Pop();
                            // The value is on top and the destination address is beneath it.
                            Pop().StoreIndirect(Marshal(value, type));
                        }
                        break;
                    case "cpobj":
                        {
                            ResolveType(ReadInt32(ref pc));
                            Slot src = Pop();
                            // The token is read only to advance pc. A copy of the value at the
                            // source address is stored through the destination address.
                            Pop().StoreIndirect(Copy(src.LoadIndirect()));
                        }
                        break;
                    case "initobj":
                        {
                            Type type = ResolveType(ReadInt32(ref pc));
                            Pop().StoreIndirect(m_vm.GetDefaultValueForType2(type));
                        }
                        break;
                    case "sizeof":
                        {
                            Type type = ResolveType(ReadInt32(ref pc));
                            PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(type);
                            // Primitive types take their size from the primitive table and
                            // reference types take the pointer size. Other value types take their
                            // size from DefaultHost when present, or else from a
                            // DefaultObjectLayout of the type.
                            int size = primitiveType != PrimitiveKind.Null ? PrimitiveImpl.GetSize(primitiveType)
                                : !type.IsValueType ? IntPtr.Size
                                : m_vm.Host is DefaultHost ? ((DefaultHost)m_vm.Host).GetSizeOfComplexType(type) : new DefaultObjectLayout(type).ObjectSize;
                            Push(Utility.GetSlotForInteger(Factory, size));
                        }
                        break;
                    case "ldtoken":
                        Push(LoadToken(ReadInt32(ref pc)));
                        break;
                    case "ldind.i1": case "ldind.u1": case "ldind.i2": case "ldind.u2": case "ldind.i4": case "ldind.u4":
                    case "ldind.i8": case "ldind.i": case "ldind.r4": case "ldind.r8": case "ldind.ref":
                        {
                            // Every ldind variant shares this path, so the loaded value's own type
                            // decides the result, not the opcode suffix.
                            Slot address = Pop();
                            CheckNotNull(address);
                            Push(Copy(address.LoadIndirect()));
                        }
                        break;
                    case "stind.i1": case "stind.i2": case "stind.i4": case "stind.i8": case "stind.i":
                    case "stind.r4": case "stind.r8": case "stind.ref":
                        {
                            Slot value = Pop();
                            Slot address = Pop();
                            CheckNotNull(address);
                            Type addressType = address.GetTypeX();
                            // When the address is a byref or pointer, the value is marshaled to
                            // its element type; otherwise it is stored unchanged.
                            if (addressType.IsByRef || addressType.IsPointer)
                            {
                                value = Marshal(value, addressType.GetElementType());
                            }
                            address.StoreIndirect(value);
                        }
                        break;

                    // arrays
                    case "newarr":
                        {
                            Type elementType = ResolveType(ReadInt32(ref pc));
                            int length = SlotDecoder.GetAsInt32(Pop());
                            // A negative length throws OverflowException instead of creating an
                            // array.
                            if (length < 0)
                            {
                                throw new OverflowException();
                            }
                            Push(Factory.CreateArray(elementType, new[] { length }, null));
                        }
                        break;
                    case "ldlen":
                        {
                            Slot array = Pop();
                            CheckNotNull(array);
                            // The length is pushed as a native int.
                            Push(Utility.GetSlotForObject(Factory, new IntPtr(array.GetArrayLength())));
                        }
                        break;
                    case "ldelema":
                        {
                            // The element type token is read only to advance pc.
                            ResolveType(ReadInt32(ref pc));
                            int index = SlotDecoder.GetAsInt32(Pop());
                            Slot array = Pop();
                            CheckNotNull(array);
                            Push(array.GetElementAddress(index));
                        }
                        break;
                    case "ldelem":
                    case "ldelem.i1": case "ldelem.u1": case "ldelem.i2": case "ldelem.u2": case "ldelem.i4": case "ldelem.u4":
                    case "ldelem.i8": case "ldelem.i": case "ldelem.r4": case "ldelem.r8": case "ldelem.ref":
                        {
                            // Only the general ldelem form carries a type token; it is read just
                            // to advance pc.
                            if (op.Name == "ldelem")
                            {
                                ResolveType(ReadInt32(ref pc));
                            }
                            int index = SlotDecoder.GetAsInt32(Pop());
                            Slot array = Pop();
                            CheckNotNull(array);
                            Push(Copy(array.GetElement(index)));
                        }
                        break;
                    case "stelem":
                    case "stelem.i1": case "stelem.i2": case "stelem.i4": case "stelem.i8": case "stelem.i":
                    case "stelem.r4": case "stelem.r8": case "stelem.ref":
                        {
                            if (op.Name == "stelem")
                            {
                                ResolveType(ReadInt32(ref pc));
                            }
                            Slot value = Pop();
                            int index = SlotDecoder.GetAsInt32(Pop());
                            Slot array = Pop();
                            CheckNotNull(array);
                            Type elementType = array.GetTypeX().GetElementType();
                            value = Marshal(value, elementType);
                            // For reference element types the value must fit the array's actual
                            // element type, so storing a plain object into a string[] throws
                            // ArrayTypeMismatchException.
                            if (!elementType.IsValueType && !value.IsNull() && !Stuff.IsInst(value, elementType, true))
                            {
                                throw new ArrayTypeMismatchException();
                            }
                            array.StoreElement(index, value);
                        }
                        break;

                    // exceptions
                    case "throw":
                        {
                            Slot exception = Pop();
                            CheckNotNull(exception);
                            var exceptionObject = exception as DefaultSlot;
                            // The stack trace is captured only the first time an object is thrown,
                            // so throwing the same object again keeps its first trace.
                            if (exceptionObject != null && exceptionObject.CapturedStackTrace == null)
                            {
                                exceptionObject.CapturedStackTrace = new ExceptionStackTrace(m_vm);
                            }
                            throw new InterpreterException(exception);
                        }
                    case "rethrow":
                        {
                            // Searches from the newest entry for a catch whose handler region
                            // holds this instruction, and rethrows the same InterpreterException
                            // instance it recorded.
                            for (int i = m_activeCatches.Count - 1; i >= 0; i--)
                            {
                                if (HandlerContains(m_activeCatches[i].Key, instructionStart))
                                {
                                    throw m_activeCatches[i].Value;
                                }
                            }
                            throw new InterpreterExecutionException("rethrow outside of a catch handler");
                        }
                    case "leave":
                    case "leave.s":
                        {
                            // The target is computed first, which advances pc. Leave runs the
                            // finallies; if one throws, instructionStart is moved into that
                            // finally so the handler search starts from there.
                            int target = BranchTarget(op, ref pc);
                            Leave(instructionStart, target, blockStart, blockEnd, ref instructionStart);
                            pc = target;
                        }
                        break;
                    case "endfinally":
                        // Clears the finally's stack and returns to RunFinally, which restores the
                        // saved stack.
                        Stack.Clear();
                        return ExitKind.EndFinally;
                    case "endfilter":
                        // The filter's verdict is taken from the top of the stack and checked by
                        // IsTrue in RunBlock.
                        result = Pop();
                        return ExitKind.EndFilter;

                    default:
                        throw new UnsupportedInterpreterOperationException("Unsupported IL instruction " + op.Name);
                }

                // A prefix applies to exactly one following instruction.
                if (op.Name != "constrained.")
                {
                    m_constrained = null;
                }
            }
        }

        private int BranchTarget(OpCode op, ref int pc)
        {
            // Offsets count from the end of the instruction. For leave.s at offset 40 with operand
            // byte 0xF6 (-10): pc is 41, it advances to 42, and the target is 32.
            if (op.OperandType == OperandType.ShortInlineBrTarget)
            {
                int offset = unchecked((sbyte)m_il[pc]);
                pc += 1;
                return pc + offset;
            }
            int longOffset = ReadInt32(ref pc);
            return pc + longOffset;
        }

        private static void CheckNotNull(Slot slot)
        {
            if (slot.IsNull())
            {
                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// Null and null references are false. Non-primitive or boxed values are true.
        /// Floating-point values are compared as double, so -0.0 is false and NaN is true, and
        /// integers are tested by their raw bits.
        /// </summary>
        internal static bool IsTrue(Slot slot)
        {
            if (slot == null || slot.IsNull())
            {
                return false;
            }
            PrimitiveValue value = SlotDecoder.TryGetAsPrimitive(slot);
            if (value == null || slot.IsBox)
            {
                return true;
            }
            if (value.PrimType == PrimitiveType.R4 || value.PrimType == PrimitiveType.R8)
            {
                return System.Convert.ToDouble(value.BoxedValue, System.Globalization.CultureInfo.InvariantCulture) != 0;
            }
            return PrimitiveImpl.GetRawBits(value.BoxedValue) != 0;
        }

        private Slot Marshal(Slot value, Type expected)
        {
            // Values for types that are still generic or open are passed through unchanged; every
            // other value goes through the machine's auto-marshaling.
            if (expected == null || expected.IsGenericParameter || expected.ContainsGenericParameters)
            {
                return value;
            }
            return m_vm.TryAutoMarshal(value, expected);
        }

        private void LoadArg(int index)
        {
            Push(Copy(m_frame.GetArgument(index)));
        }

        private void StoreArg(int index)
        {
            // The popped value is marshaled to the argument's declared type before it is stored.
            m_frame.SetArgument(index, Marshal(Pop(), m_frame.GetArgType(index)));
        }

        private Slot LoadToken(int token)
        {
            // The top byte of the token picks the resolver. 0x04 resolves a field, 0x06 and 0x2B a
            // method, and 0x0A a member that may be a field or a method; anything else resolves as
            // a type. For example, 0x04000012 masks to 0x04000000 and gives a field handle.
            switch (token & unchecked((int)0xFF000000))
            {
                case 0x04000000:
                    FieldInfo field = ResolveField(token);
                    return new RuntimeHandleSlot(m_vm.Host, field, m_vm.TypeUniverse.GetKnownType(KnownType.System_RuntimeFieldHandle));
                case 0x06000000:
                case 0x2B000000:
                    return Factory.GetSlotForRuntimeMethodHandle(ResolveMethod(token));
                case 0x0A000000:
                    MemberInfo member = m_module.ResolveMember(token, m_typeArgs, m_methodArgs);
                    FieldInfo memberField = member as FieldInfo;
                    if (memberField != null)
                    {
                        return new RuntimeHandleSlot(m_vm.Host, memberField, m_vm.TypeUniverse.GetKnownType(KnownType.System_RuntimeFieldHandle));
                    }
                    return Factory.GetSlotForRuntimeMethodHandle((MethodBase)member);
                default:
                    return Factory.GetSlotForRuntimeTypeHandle(ResolveType(token), null);
            }
        }

        private Slot[] PopArguments(MethodBase method)
        {
            ParameterInfo[] parameters = method.GetParameters();
            var args = new Slot[parameters.Length];
            // Arguments are popped last-first because the last argument is on top. Each is
            // marshaled to its parameter type, and the this value is left on the stack.
            for (int i = parameters.Length - 1; i >= 0; i--)
            {
                args[i] = Marshal(Pop(), parameters[i].ParameterType);
            }
            return args;
        }

        private void ExecuteCall(MethodBase method, bool fVirtual)
        {
            // The arguments are popped before this, since this was pushed first.
            Slot[] args = PopArguments(method);
            Slot thisSlot = null;
            if (!method.IsStatic)
            {
                thisSlot = Pop();
                if (m_constrained != null)
                {
                    // The prefix is consumed here so it cannot leak into a later call.
                    Type constrained = m_constrained;
                    m_constrained = null;
                    if (!constrained.IsValueType)
                    {
                        // For a reference type, this is a managed pointer to the reference, so it
                        // is loaded through.
                        thisSlot = thisSlot.LoadIndirect();
                    }
                    else
                    {
                        // For a value type that itself declares the resolved method, the method is
                        // called directly and non-virtually with the address as this. Otherwise a
                        // boxed copy of the value becomes this.
                        MethodBase target = ((DefaultHost)m_vm.Host).VirtualDispatchResolver.ResolveVirtualMethod(constrained, method);
                        if (target.DeclaringType.Equals(constrained))
                        {
                            method = target;
                            fVirtual = false;
                        }
                        else
                        {
                            thisSlot = Utility.Box(m_vm, Copy(thisSlot.LoadIndirect()));
                        }
                    }
                }
                else if (fVirtual)
                {
                    // Only callvirt checks for a null receiver here; a plain call passes it on.
                    CheckNotNull(thisSlot);
                }
            }

            Slot result = m_vm.CallFromInterpreter(method, new CallArgs(thisSlot, args), fVirtual);
            if (Utility.HasReturnValue(method))
            {
                // A method declared to return a value must produce one, and it is pushed for the
                // caller's next instruction.
                if (result == null)
                {
                    throw new InterpreterExecutionException("No return value from " + method.Name);
                }
                Push(result);
            }
        }

        private void ExecuteNewObj(MethodBase constructor)
        {
            // The constructor's arguments are popped and marshaled like a call's, with no this
            // value. The virtual machine creates the object, and the result is pushed.
            Push(m_vm.NewObject(constructor, PopArguments(constructor)));
        }
    }
}
