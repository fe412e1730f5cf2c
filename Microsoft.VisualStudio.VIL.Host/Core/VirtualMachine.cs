/*
 * Runs methods for an IL interpreter. A call takes this path: ExecuteMethod makes this VM the
 * thread's current one, sends constructors that must allocate to NewObject, and sends every other
 * call to Call. Call resolves virtual dispatch, then tries, in order, the built-in answers, a
 * hook, the slot of "this", and the host; if none of them runs the method, Interpret builds a
 * BaseFrame, pushes it on the shared call stack and runs a MethodInterpreter over the method's
 * body. CallArgs carries "this" and the arguments through every step, and each frame keeps its
 * variables in a FrameVariableContainer. Each instruction goes through OnInstruction, which
 * enforces MaxInstructionCount by throwing MaxInstructionCountExceededException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using ExceptionHandlingClauseOptions = System.Reflection.ExceptionHandlingClauseOptions;

namespace Ilrun
{
    /// <summary>
    /// The arguments of a call: the "this" object (null for static methods and for constructors
    /// that are to allocate) and the other arguments.
    /// </summary>
    internal class CallArgs
    {
        /// <summary>
        /// An empty call: This stays null and Args is a zero-length array, so Merge returns an
        /// empty array.
        /// </summary>
        public CallArgs()
        {
            Args = new Slot[0];
        }

        /// <summary>
        /// Args is never null after this constructor, because a null params array becomes an empty
        /// one.
        /// </summary>
        public CallArgs(Slot thisSlot, params Slot[] args)
        {
            This = thisSlot;
            Args = args ?? new Slot[0];
        }

        public Slot This { get; set; }

        public Slot[] Args { get; set; }

        /// <summary>
        /// The arguments as the method sees them: "this" first when there is one.
        /// </summary>
        public Slot[] Merge()
        {
            // With no "this", a clone is returned, so the caller can replace entries without
            // changing Args. Array.Clone is shallow, so the Slot objects themselves are shared.
            if (This == null)
            {
                return (Slot[])Args.Clone();
            }
            // Example: This = t and Args = [a, b] give [t, a, b], so argument index 0 is "this"
            // for instance methods.
            var merged = new Slot[Args.Length + 1];
            merged[0] = This;
            Args.CopyTo(merged, 1);
            return merged;
        }
    }

    /// <summary>
    /// A frame of the interpreter's call stack.
    /// </summary>
    internal interface IVirtualStackFrame
    {
        MethodBase Method { get; }

        /// <summary>
        /// The IL offset within Method; BaseFrame.ToString prints it as IL_ followed by four hex
        /// digits.
        /// </summary>
        int IP { get; }

        Type GetLocalType(int idx);

        Slot GetLocalVariable(int idx);

        void SetLocalVariable(int idx, Slot value);

        VirtualAddress GetVAForLocal(int idx);

        /// <summary>
        /// Lines that describe the frame: its method and IL offset, then its arguments and locals if asked.
        /// </summary>
        string[] DumpDetailedInformation(bool fIncludeLocation, bool fIncludeArguments, bool fIncludeLocals);
    }

    /// <summary>
    /// The frame of an interpreted method: its arguments and locals, evaluation stack and IL offset.
    /// </summary>
    internal class BaseFrame : IVirtualStackFrame, IDisposable
    {
        private readonly VirtualMachine m_vm;
        private readonly MethodBase m_method;
        private readonly FrameVariableContainer m_variables;
        /// <summary>
        /// The evaluation stack: Push appends, so the last element is the top.
        /// </summary>
        internal readonly List<Slot> Stack = new List<Slot>();

        /// <summary>
        /// Chains to the two-argument constructor first, so m_variables exists before
        /// InitForInterpretation fills it from args.
        /// </summary>
        internal BaseFrame(VirtualMachine vm, MethodBase method, CallArgs args)
            : this(vm, method)
        {
            InitForInterpretation(args);
        }

        /// <summary>
        /// A frame whose variables are set by InitForInterpretation (hosts' frames may keep their own).
        /// </summary>
        protected internal BaseFrame(VirtualMachine vm, MethodBase method)
        {
            m_vm = vm;
            m_method = method;
            // Every frame gets its own container, sized by the method's signature, so frames never
            // share arguments or locals.
            m_variables = new FrameVariableContainer(vm, method);
        }

        public VirtualMachine VM
        {
            get { return m_vm; }
        }

        public MethodBase Method
        {
            get { return m_method; }
        }

        /// <summary>
        /// Only code in this assembly can move the offset; readers through IVirtualStackFrame only
        /// see it.
        /// </summary>
        public int IP { get; internal set; }

        internal FrameVariableContainer Variables
        {
            get { return m_variables; }
        }

        /// <summary>
        /// Interpret calls this on every frame it creates, and it does so before copying any locals
        /// from another frame, so the copied locals overwrite the fresh values.
        /// </summary>
        public virtual void InitForInterpretation(CallArgs args)
        {
            m_variables.Initialize(args);
        }

        /// <summary>
        /// Returns the same slot it pushed, so a caller can push and keep using the value in one
        /// expression.
        /// </summary>
        public virtual Slot Push(Slot slot)
        {
            Stack.Add(slot);
            return slot;
        }

        public virtual Type GetLocalType(int idx)
        {
            return m_variables.GetLocalType(idx);
        }

        public virtual Slot GetLocalVariable(int idx)
        {
            return m_variables.GetLocal(idx);
        }

        public virtual void SetLocalVariable(int idx, Slot value)
        {
            m_variables.SetLocal(idx, value);
        }

        public virtual VirtualAddress GetVAForLocal(int idx)
        {
            return m_variables.GetVAForLocal(idx);
        }

        public virtual Type GetArgType(int idx)
        {
            return m_variables.GetArgType(idx);
        }

        public virtual Slot GetArgument(int idx)
        {
            return m_variables.GetArg(idx);
        }

        public virtual void SetArgument(int idx, Slot value)
        {
            m_variables.SetArg(idx, value);
        }

        public virtual VirtualAddress GetVAForArg(int idx)
        {
            return m_variables.GetVAForArg(idx);
        }

        /// <summary>
        /// The address slot is built from this frame and the index, not from the local's current
        /// value.
        /// </summary>
        public virtual Slot GetLocalVariableAddress(int idx)
        {
            return new LocalAddressSlot(this, idx, m_vm.Host);
        }

        public virtual Slot GetArgumentAddress(int idx)
        {
            return new ArgumentAddressSlot(this, idx, m_vm.Host);
        }

        /// <summary>
        /// Virtual, so a derived frame that keeps its own variables reports its own count in
        /// DumpDetailedInformation.
        /// </summary>
        protected virtual int GetLocalCount()
        {
            return m_variables.GetLocalCount();
        }

        protected virtual string FormatLocal(int index)
        {
            return m_variables.FormatLocal(index);
        }

        protected virtual string FormatArg(int index)
        {
            return m_variables.FormatArg(index);
        }

        /// <summary>
        /// Example: a method with two parameters and one local, with all three flags true, gives
        /// four lines: the ToString location, "  arg 0: …", "  arg 1: …" and "  local 0: …". The
        /// argument count comes from Utility.ParameterCount(Method).
        /// </summary>
        public string[] DumpDetailedInformation(bool fIncludeLocation, bool fIncludeArguments, bool fIncludeLocals)
        {
            var lines = new List<string>();
            if (fIncludeLocation)
            {
                lines.Add(ToString());
            }
            if (fIncludeArguments)
            {
                for (int i = 0; i < Utility.ParameterCount(Method); i++)
                {
                    lines.Add("  arg " + i + ": " + FormatArg(i));
                }
            }
            if (fIncludeLocals)
            {
                for (int i = 0; i < GetLocalCount(); i++)
                {
                    lines.Add("  local " + i + ": " + FormatLocal(i));
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Runs Dispose(true); Interpret calls it after popping the frame off the call stack.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Holds nothing to release here; derived frames override it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString()
        {
            return FormatStackFrame(Method, IP, false);
        }

        /// <summary>
        /// Example: method Baz of type N.Foo at offset 26 gives "N.Foo.Baz IL_001A". The foreign
        /// flag adds a "[foreign] " prefix. With no declaring type the result starts with the dot:
        /// ".Baz IL_001A".
        /// </summary>
        internal static string FormatStackFrame(MethodBase method, int ilOffset, bool fLastFrameFromForeignException)
        {
            if (method == null)
            {
                return "<unknown>";
            }
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}.{2} IL_{3:X4}",
                fLastFrameFromForeignException ? "[foreign] " : string.Empty,
                method.DeclaringType == null ? string.Empty : method.DeclaringType.FullName, method.Name, ilOffset);
        }
    }

    /// <summary>
    /// The instruction budget of the evaluation ran out.
    /// </summary>
    internal class MaxInstructionCountExceededException : VilTimeoutException
    {
    }

    /// <summary>
    /// The IL interpreter. ExecuteMethod runs a method: a slot or the host may run it itself
    /// (hooks, direct execution of the framework), else its IL is interpreted here.
    /// </summary>
    internal partial class VirtualMachine : IDisposable
    {
        /// <summary>
        /// One value per thread: the VM running on the calling thread. ExecuteMethod and
        /// ExecuteMethodNoHooks save and restore it, so a nested run by another VM hands control
        /// back to the outer one.
        /// </summary>
        [ThreadStatic]
        private static VirtualMachine t_current;

        private readonly IHost m_host;
        private readonly Stack<IVirtualStackFrame> m_callStack = new Stack<IVirtualStackFrame>();
        /// <summary>
        /// Grows by one per OnInstruction. It is compared to MaxInstructionCount both by
        /// CountInstruction and by IsCurrentEvaluationTimedOut.
        /// </summary>
        private long m_instructionCount;

        public VirtualMachine(IHost host)
        {
            m_host = host;
            // With long.MaxValue the counter cannot pass the limit in practice, so there is no
            // budget until a caller sets one.
            MaxInstructionCount = long.MaxValue;
        }

        public IHost Host
        {
            get { return m_host; }
        }

        public ISlotFactory SlotFactory
        {
            get { return m_host.SlotFactory; }
        }

        public ITypeUniverse TypeUniverse
        {
            get { return m_host.TypeUniverse; }
        }

        /// <summary>
        /// The frames being interpreted, innermost on top.
        /// </summary>
        public Stack<IVirtualStackFrame> CallStack
        {
            get { return m_callStack; }
        }

        public IVirtualStackFrame CurrentFrame
        {
            // Null while no frame is pushed. Interpret hands this value to
            // CreateStackFrameForMethodCall as the caller of the new frame, before pushing that
            // frame.
            get { return m_callStack.Count == 0 ? null : m_callStack.Peek(); }
        }

        /// <summary>
        /// How many IL instructions the evaluation may execute before it is stopped.
        /// </summary>
        public long MaxInstructionCount { get; set; }

        /// <summary>
        /// The writer that receives the interpreted program's console output (null: the real console).
        /// </summary>
        internal System.IO.TextWriter ConsoleOutput { get; set; }

        internal Slot CurrentAppDomain { get; set; }

        /// <summary>
        /// Checks only the VM running on the calling thread, and returns false when none is. It
        /// uses "greater than" because CountInstruction throws only once the count passes the
        /// limit, and the count stays there afterwards.
        /// </summary>
        public static bool IsCurrentEvaluationTimedOut()
        {
            VirtualMachine vm = t_current;
            return vm != null && vm.m_instructionCount > vm.MaxInstructionCount;
        }

        /// <summary>
        /// Only empties the call stack; the host and the instruction count are left as they are.
        /// </summary>
        public void Dispose()
        {
            m_callStack.Clear();
        }

        /// <summary>
        /// A non-virtual call that goes through the hooks.
        /// </summary>
        public Slot ExecuteMethod(MethodBase method, CallArgs args)
        {
            return ExecuteMethod(method, args, false);
        }

        /// <summary>
        /// Runs a method; with fVirtual the override for the runtime type of "this" runs.
        /// Returns null for a method without return value.
        /// </summary>
        public Slot ExecuteMethod(MethodBase method, CallArgs args, bool fVirtual)
        {
            // The previous VM is restored in finally, so it comes back even when the call throws.
            VirtualMachine previous = t_current;
            t_current = this;
            try
            {
                // Only an instance constructor with no "this" allocates, as newobj does. Static
                // constructors, and constructor calls that pass "this" (such as a constructor
                // calling its base), run as ordinary calls.
                if (method.IsConstructor && !method.IsStatic && args.This == null)
                {
                    return NewObject(method, args.Args);
                }
                // fHooks is true, so built-ins, hooks, the "this" slot and the host all get a
                // chance before interpretation.
                return Call(method, args, fVirtual, true);
            }
            finally
            {
                t_current = previous;
            }
        }

        /// <summary>
        /// Interprets the method itself: no slot, hook or host gets to run it.
        /// </summary>
        public Slot ExecuteMethodNoHooks(MethodBase method, CallArgs args, BaseFrame localsFrom = null)
        {
            // Same save and restore of t_current as ExecuteMethod, but the call goes straight to
            // Interpret, skipping the built-ins, hooks, the slot and the host.
            VirtualMachine previous = t_current;
            t_current = this;
            try
            {
                return Interpret(method, args, localsFrom);
            }
            finally
            {
                t_current = previous;
            }
        }

        /// <summary>
        /// This overload takes explicit arguments and is an ordinary hooked, non-virtual
        /// ExecuteMethod.
        /// </summary>
        public Slot ExecuteInspectionQuery(MethodBase method, CallArgs args)
        {
            return ExecuteMethod(method, args);
        }

        /// <summary>
        /// Notes where the exception left the interpreted code (the innermost frame sees it first);
        /// never catches it.
        /// </summary>
        private bool RecordVirtualCallStack(InterpreterExecutionException e)
        {
            // Used as an exception filter. Filters run before any finally pops a frame, so the
            // first Interpret to see the exception, the innermost one, snapshots the full stack;
            // Stack.ToArray lists the top first. Outer Interpret calls find the array filled and
            // leave it. Returning false lets the exception pass on unchanged.
            if (e.VirtualCallStack.Length == 0)
            {
                e.VirtualCallStack = m_callStack.ToArray();
                e.OriginalStackTrace = e.StackTrace;
            }
            return false;
        }

        /// <summary>
        /// Runs a query compiled for a stopped frame (with the frame method's locals signature): its
        /// arguments and locals are the frame's, and the frame stands as its caller while it runs. The
        /// query itself is interpreted (no hook refuses it); the calls it makes go through the hooks.
        /// </summary>
        public Slot ExecuteInspectionQuery(MethodBase method, IVirtualStackFrame frame)
        {
            // The frame must be a BaseFrame; any other IVirtualStackFrame fails this cast.
            var baseFrame = (BaseFrame)frame;
            // For an instance query the frame's argument 0 is "this", so the query's parameters
            // map to the frame's arguments from 1. Example: frame arguments (this, x, y) and a
            // query with two parameters give This = this and Args = [x, y].
            int first = method.IsStatic ? 0 : 1;
            Slot thisSlot = method.IsStatic ? null : baseFrame.GetArgument(0);
            var args = new Slot[method.GetParameters().Length];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = baseFrame.GetArgument(first + i);
            }
            // Pushed so that it is CurrentFrame while the query runs, which makes it the caller
            // Interpret gives to the host's frame factory. The finally pops it even if the query
            // throws.
            m_callStack.Push(frame);
            try
            {
                // Passing the frame as localsFrom gives the query's frame the stopped frame's
                // current locals.
                return ExecuteMethodNoHooks(method, new CallArgs(thisSlot, args), baseFrame);
            }
            finally
            {
                m_callStack.Pop();
            }
        }

        /// <summary>
        /// Allocates an object of the type without running a constructor.
        /// </summary>
        public Slot DirectAllocateObject(Type type)
        {
            // No constructor and no static constructor runs here; NewObject runs the static
            // constructor itself before calling this.
            return SlotFactory.CreateObject(type);
        }

        /// <summary>
        /// Runs a constructor as newobj does: the object it builds (or the host builds) is the result.
        /// </summary>
        internal Slot NewObject(MethodBase constructor, Slot[] args)
        {
            Type type = constructor.DeclaringType;
            // NewObject requires a DefaultHost; any other IHost fails this cast.
            var host = (DefaultHost)m_host;

            // The host builds objects of its own types through their public constructors; objects of other
            // types, those a non-public constructor builds and those of private nested types (iterators, closures:
            // the code that makes them fills their fields) are the interpreter's.
            if (Utility.IsDelegateType(type)
                || (host.IsHostExecuted(type) && !type.IsArray && constructor.IsPublic && !Utility.IsNullableType(type) && DefaultHost.CanPassToHost(constructor, new CallArgs(null, args))
                    && (type.Attributes & System.Reflection.TypeAttributes.VisibilityMask) != System.Reflection.TypeAttributes.NestedPrivate))
            {
                // This "this" is null, so Call treats the constructor as allocating and returns
                // its result even though the constructor returns void; a null result therefore
                // means nothing was built.
                Slot created = CallFromInterpreter(constructor, new CallArgs(null, args), false);
                if (created == null)
                {
                    throw new InterpreterExecutionException("Constructor of " + type + " created no object");
                }
                return created;
            }

            if (type.IsArray)
            {
                // Each argument of an array constructor is one dimension's length. Example: new
                // int[2,3] passes 2 and 3, so lengths = [2, 3]. The null means no lower bounds are
                // given.
                var lengths = new int[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    lengths[i] = SlotDecoder.GetAsInt32(args[i]);
                }
                return SlotFactory.CreateArray(type.GetElementType(), lengths, null);
            }

            // The type's static constructor runs before the instance exists, as newobj requires.
            host.StaticFields.EnsureStaticCtorRun(type, false, this);
            Slot obj = DirectAllocateObject(type);
            if (type.IsValueType)
            {
                // A value type's constructor needs an address as "this": the placeholder wraps the
                // new value, and LoadIndirect reads back what the constructor wrote. A reference
                // type's constructor gets the object itself, and that object is the result.
                var address = new PlaceholderSlot(obj.GetTypeX(), obj, false);
                CallFromInterpreter(constructor, new CallArgs(address, args), false);
                return address.LoadIndirect();
            }
            else
            {
                CallFromInterpreter(constructor, new CallArgs(obj, args), false);
                return obj;
            }
        }

        /// <summary>
        /// A null value or a null expected type returns the value unchanged.
        /// </summary>
        public Slot TryAutoMarshal(Slot value, Type expected)
        {
            if (value == null || expected == null)
            {
                return value;
            }
            // An enum passed where a primitive is expected: its underlying value is converted
            // unchecked. Example: an enum value of 3 with Int64 expected gives an Int64 3. Every
            // other case is left to the slot's own TryAutoMarshal.
            if (expected.IsPrimitive && !value.IsNull() && value.GetTypeX().IsEnum)
            {
                PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(expected);
                return Utility.GetSlotForObject(SlotFactory, PrimitiveImpl.ConvertUnchecked(SlotDecoder.GetAsPrimitive(value).BoxedValue, primitiveType));
            }
            return value.TryAutoMarshal(expected);
        }

        public Slot GetDefaultValueForType2(Type type)
        {
            return GetDefaultValueForType(type, SlotFactory);
        }

        /// <summary>
        /// The value of a fresh local, field or array element of the type.
        /// </summary>
        public static Slot GetDefaultValueForType(Type type, ISlotFactory factory)
        {
            // By-ref and pointer types default to the native int zero of the ELEMENT_TYPE_I
            // built-in type, which then takes the primitive path below.
            if (type.IsByRef || type.IsPointer)
            {
                type = LmrPlumbing.GetTypeUniverseForType(type).GetBuiltInType(CorElementType.ELEMENT_TYPE_I);
            }
            // Reference types and generic parameters get a typed null, including a parameter that
            // a value type will fill at run time.
            if (!type.IsValueType || type.IsGenericParameter)
            {
                return factory.CreateNullReference(type);
            }
            if (type.IsEnum)
            {
                // An enum defaults to the default of its underlying type, wrapped as a slot of the
                // enum type.
                return factory.GetSlotForEnum(type, GetDefaultValueForType(Utility.GetUnderlyingEnumType(type), factory));
            }
            PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(type);
            if (primitiveType != PrimitiveKind.Null)
            {
                return Utility.GetSlotForObject(factory, PrimitiveImpl.ConvertUnchecked(0, primitiveType));
            }
            // Value types the host executes, except Nullable, become a host instance from
            // Activator.CreateInstance, which is the type's default value. Other structs,
            // including Nullable and the interpreter's own, come from CreateObject.
            var defaultFactory = factory as DefaultSlotFactory;
            if (defaultFactory != null && defaultFactory.Host.IsHostExecuted(type) && !Utility.IsNullableType(type))
            {
                System.Type hostType = HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(type);
                if (hostType != null)
                {
                    return factory.GetSlotForHostObject(Activator.CreateInstance(hostType));
                }
            }
            return factory.CreateObject(type);
        }

        /// <summary>
        /// An exception of a built-in system type, ready to be thrown into the interpreted program.
        /// </summary>
        public InterpreterException GetBuiltInSystemException(KnownType knownType, string message, Slot innerException)
        {
            // KnownType.Null, or a type not found, gives a plain System.Exception. A null message
            // selects the parameterless constructor; any other message selects the one-string
            // constructor. The exception is only wrapped here, not thrown.
            Type type = knownType == KnownType.Null ? null : TypeUniverse.GetKnownTypeNoThrow(knownType);
            System.Type hostType = type == null ? typeof(Exception) : HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(type);
            Exception e = message == null
                ? (Exception)Activator.CreateInstance(hostType)
                : (Exception)Activator.CreateInstance(hostType, message);
            return new InterpreterException(Utility.GetSlotForObject(this, e));
        }

        /// <summary>
        /// If the inner slot does not decode to a host Exception, the as-cast leaves the new
        /// exception without an inner exception.
        /// </summary>
        internal Slot CreateTypeInitializationException(Type type, Slot inner)
        {
            object innerObject;
            SlotDecoder.TryGetAsHostObject(inner, out innerObject);
            var e = new TypeInitializationException(type.FullName, innerObject as Exception);
            return Utility.GetSlotForObject(this, e);
        }

        /// <summary>
        /// Value-type results pass through MakeValueTypeCopy, as get_Item and CopyElements do.
        /// Reference slots are returned as the host gave them.
        /// </summary>
        internal Slot ReadStaticField(FieldInfo field)
        {
            Slot value = m_host.ReadStaticField(field, this);
            return value.IsValueType ? value.MakeValueTypeCopy() : value;
        }

        internal void WriteStaticField(FieldInfo field, Slot value)
        {
            m_host.WriteStaticField(field, value, this);
        }

        /// <summary>
        /// Pre-increment counts the first instruction as 1. Example: with MaxInstructionCount =
        /// 100, the 101st instruction throws, and every instruction after it throws again.
        /// </summary>
        private void CountInstruction()
        {
            if (++m_instructionCount > MaxInstructionCount)
            {
                throw new MaxInstructionCountExceededException();
            }
        }

        /// <summary>
        /// One call: virtual dispatch, then the built-in methods, the hooks, the slot of "this" and the host, else
        /// the interpreter.
        /// </summary>
        private Slot Call(MethodBase method, CallArgs args, bool fVirtual, bool fHooks)
        {
            // Dispatch needs all three conditions. A null "this" throws NullReferenceException
            // even when the method is not virtual.
            if (fVirtual && args.This != null && !method.IsStatic)
            {
                if (args.This.IsNull())
                {
                    throw new NullReferenceException();
                }
                if (method.IsVirtual)
                {
                    // A by-ref "this", the address of a value, is resolved against the value's
                    // type rather than the reference type.
                    Type thisType = args.This.GetTypeX();
                    if (thisType.IsByRef)
                    {
                        thisType = thisType.GetElementType();
                    }
                    method = ((DefaultHost)m_host).VirtualDispatchResolver.ResolveVirtualMethod(thisType, method);
                    // This replaces This in the caller's CallArgs object, so the caller sees the
                    // placeholder after the call.
                    if (args.This.IsBox && method.DeclaringType.IsValueType)
                    {
                        // A value type's method gets the address of the boxed value as "this".
                        args.This = new PlaceholderSlot(thisType, args.This.GetUnboxValue(), false);
                    }
                }
            }

            // A constructor called without "this" allocates: its new object is the result.
            bool fAllocating = method.IsConstructor && args.This == null;
            // fAllocating is computed after dispatch, from the method that will actually run.
            Slot result;
            // Built-ins come first and are tried even when fHooks is false.
            if (TryExecuteBuiltIn(method, args, out result))
            {
                return result;
            }

            if (fHooks)
            {
                MethodHookDelegate hook = HookManager.TryGetHook(this, method, args);
                if (hook != null)
                {
                    // For a void method the hook's result is dropped, unless the constructor
                    // allocates, in which case the result is the new object.
                    result = hook(this, method, args);
                    return Utility.HasReturnValue(method) || fAllocating ? result : null;
                }

                // Here "this" is set, so the call is never allocating. The slot sets
                // useInterpreter to true when it declines the method.
                var thisSlot = args.This as DefaultSlot;
                if (thisSlot != null)
                {
                    bool useInterpreter;
                    result = thisSlot.TryExecute(this, method, args, out useInterpreter);
                    if (!useInterpreter)
                    {
                        return Utility.HasReturnValue(method) ? result : null;
                    }
                }

                var host = m_host as DefaultHost;
                if (host != null)
                {
                    // A null from the host means it did not run the method, so a host that runs a
                    // void method must still return a non-null slot to stop interpretation.
                    result = host.TryExecuteMethod(this, method, args);
                    if (result != null)
                    {
                        return Utility.HasReturnValue(method) || fAllocating ? result : null;
                    }
                }
            }

            // Reached when fHooks is false or when nothing before it ran the method.
            return Interpret(method, args);
        }

        /// <summary>
        /// Interprets the method in a new frame; its locals start with those localsFrom has (null: none).
        /// </summary>
        private Slot Interpret(MethodBase method, CallArgs args, BaseFrame localsFrom = null)
        {
            // A method with no body to interpret ends the evaluation with an
            // InterpreterExecutionException.
            MethodBody body = DefaultHostUtility.GetMethodBodyNoThrow(method);
            if (body == null)
            {
                throw new InterpreterExecutionException("No IL to interpret for " + method.DeclaringType + "." + method.Name);
            }
            // Static methods and all constructors trigger the declaring type's static constructor,
            // except the static constructor itself, which must not trigger itself.
            if (method.IsStatic || method.IsConstructor)
            {
                var host = m_host as DefaultHost;
                if (host != null && !(method.IsConstructor && method.IsStatic))
                {
                    host.StaticFields.EnsureStaticCtorRun(method.DeclaringType, false, this);
                }
            }

            var defaultHost = m_host as DefaultHost;
            // The host's factory gets CurrentFrame, taken before this frame is pushed, as the
            // caller. Whatever it returns must be a BaseFrame.
            var frame = (BaseFrame)(defaultHost == null
                ? new BaseFrame(this, method)
                : defaultHost.CreateStackFrameForMethodCall(this, method, CurrentFrame));
            frame.InitForInterpretation(args);
            // The loop runs to this method's local count, so localsFrom needs at least that many
            // locals. Null locals are skipped and keep their fresh values.
            for (int i = 0; localsFrom != null && i < body.LocalVariables.Count; i++)
            {
                Slot local = localsFrom.GetLocalVariable(i);
                if (local != null)
                {
                    frame.SetLocalVariable(i, local);
                }
            }
            // Pushed just before the try, so the finally's Pop always removes this frame.
            m_callStack.Push(frame);
            try
            {
                var interpreter = new MethodInterpreter(this, frame, body);
                Slot result = interpreter.Run();
                // For a void method the result is null, whatever Run returned.
                return Utility.HasReturnValue(method) ? result : null;
            }
            catch (InterpreterExecutionException e) when (RecordVirtualCallStack(e))
            {
                throw;
            }
            finally
            {
                // The frame is popped before it is disposed, so the stack never holds a disposed
                // frame.
                m_callStack.Pop();
                frame.Dispose();
            }
        }

        /// <summary>
        /// The methods the interpreter answers itself: System.Object's methods on the objects it
        /// built and on enum values (ValueType.Equals and GetHashCode on its values, Type comparisons of its types, an
        /// array's generic interfaces, Array.Reverse of its arrays), the console when its output is redirected, and array initialization.
        /// </summary>
        private bool TryExecuteBuiltIn(MethodBase method, CallArgs args, out Slot result)
        {
            // Every false return leaves result null, and so do the built-ins that return nothing.
            result = null;
            Type declaringType = method.DeclaringType;
            if (declaringType == null)
            {
                return false;
            }
            string typeName = declaringType.FullName;
            // Only instance methods on System.Object, and only after virtual dispatch has chosen
            // Object's own method.
            if (typeName == "System.Object" && args.This != null && !method.IsConstructor)
            {
                Slot thisSlot = args.This;
                // A by-ref "this" is loaded, so the checks below see the value rather than its
                // address.
                if (thisSlot.GetTypeX().IsByRef)
                {
                    thisSlot = thisSlot.LoadIndirect();
                }
                // An enum's value reaches the host only as a proxy: its type is the interpreter's to answer.
                if (!Utility.IsInterpretedObject(thisSlot) && !thisSlot.GetTypeX().IsEnum)
                {
                    return false;
                }
                switch (method.Name)
                {
                    // Gives the type's full name, as Object.ToString does.
                    case "ToString":
                        result = Utility.GetSlotForString(SlotFactory, thisSlot.GetTypeX().FullName);
                        return true;
                    case "GetHashCode":
                        // Requires a DefaultSlot; the hash comes from the slot itself, not from
                        // the fields.
                        result = Utility.GetSlotForInteger(SlotFactory, ((DefaultSlot)thisSlot).GetDefaultHashCode());
                        return true;
                    case "Equals":
                        result = Utility.GetSlotForBool(SlotFactory, Slot.IsEqual(thisSlot, args.Args[0]));
                        return true;
                    case "GetType":
                        result = Utility.GetSlotForType(SlotFactory, thisSlot.GetTypeX());
                        return true;
                }
                // Any other Object method, such as MemberwiseClone, falls through to the remaining
                // steps of Call.
                return false;
            }
            // Shape and element access (System.Array or an array type's own methods) for both
            // interpreted and host arrays.
            if ((args.This is ArraySlot || args.This is HostObjectSlot.HostObjectSlot) && (declaringType.IsArray || typeName == "System.Array"))
            {
                return TryExecuteArrayMethod(method, args, out result);
            }
            if ((args.This is ArraySlot || (args.This is HostObjectSlot.HostObjectSlot && args.This.GetTypeX().IsArray)) && declaringType.IsInterface && declaringType.IsGenericType)
            {
                // An array's IEnumerable<T>, ICollection<T>, IList<T> and read-only kin (a live array's too): answered from its length and elements.
                return TryExecuteArrayInterfaceMethod(method, args, out result);
            }
            // Only values the interpreter built; host values fall through to the host.
            if (typeName == "System.ValueType" && (method.Name == "Equals" || method.Name == "GetHashCode") && args.This != null)
            {
                Slot thisSlot = args.This.GetTypeX().IsByRef ? args.This.LoadIndirect() : args.This;
                if (Utility.IsInterpretedObject(thisSlot))
                {
                    result = method.Name == "Equals"
                        ? Utility.GetSlotForBool(SlotFactory, AreFieldsEqual(thisSlot, args.Args[0]))
                        : Utility.GetSlotForInteger(SlotFactory, GetFieldsHashCode(thisSlot));
                    return true;
                }
            }
            // Both sides must be type slots or null. Both null means equal, one null means
            // unequal. Example: op_Inequality on typeof(A) and typeof(A) gives fEqual = true and a
            // result of false.
            if ((typeName == "System.Type" || typeName == "System.RuntimeType") && (method.Name == "op_Equality" || method.Name == "op_Inequality")
                && (args.Args[0] is TypeSlot || args.Args[0].IsNull()) && (args.Args[1] is TypeSlot || args.Args[1].IsNull()))
            {
                // Types of the program's assemblies are compared here: the host can't load them.
                bool fEqual = args.Args[0].IsNull() || args.Args[1].IsNull()
                    ? args.Args[0].IsNull() && args.Args[1].IsNull()
                    : ((TypeSlot)args.Args[0]).TypeX.Equals(((TypeSlot)args.Args[1]).TypeX);
                result = Utility.GetSlotForBool(SlotFactory, fEqual == (method.Name == "op_Equality"));
                return true;
            }
            // ReferenceEquals uses the same Slot.IsEqual as the Object.Equals built-in above.
            if (typeName == "System.Object" && method.IsStatic && method.Name == "ReferenceEquals")
            {
                result = Utility.GetSlotForBool(SlotFactory, Slot.IsEqual(args.Args[0], args.Args[1]));
                return true;
            }
            // Only the parameterless Enum.ToString, and only for enum types the host does not
            // execute.
            if (typeName == "System.Enum" && method.Name == "ToString" && method.GetParameters().Length == 0 && args.This != null)
            {
                Slot thisSlot = args.This.GetTypeX().IsByRef ? args.This.LoadIndirect() : args.This;
                Type enumType = thisSlot.GetTypeX();
                if (!((DefaultHost)m_host).IsHostExecuted(enumType))
                {
                    result = Utility.GetSlotForString(SlotFactory, GetEnumName(enumType, SlotDecoder.GetAsPrimitive(thisSlot).BoxedValue));
                    return true;
                }
            }
            if (typeName == "System.Array" && method.Name == "Reverse" && args.Args[0] is ArraySlot)
            {
                // The elements trade places (the runtime's generic Reverse reaches them through raw references).
                Slot array = args.Args[0];
                // One argument reverses the whole array; three arguments give a start index and a
                // count. Example: index 2 and count 4 give first = 2 and last = 5, swapping 2 with
                // 5 and then 3 with 4. A length of 5 with no range swaps 0 with 4 and 1 with 3,
                // and index 2 stays.
                int first = args.Args.Length > 1 ? SlotDecoder.GetAsInt32(args.Args[1]) : 0;
                int last = (args.Args.Length > 1 ? first + SlotDecoder.GetAsInt32(args.Args[2]) : array.GetArrayLength()) - 1;
                for (int i = first, j = last; i < j; i++, j--)
                {
                    Slot element = array.GetElement(i);
                    array.StoreElement(i, array.GetElement(j));
                    array.StoreElement(j, element);
                }
                return true;
            }
            // Without a redirected writer, console calls go on to the hooks and the host.
            if (typeName == "System.Console" && ConsoleOutput != null)
            {
                return TryExecuteConsoleMethod(method, args, out result);
            }
            if (typeName == "System.Runtime.CompilerServices.RuntimeHelpers" && method.Name == "InitializeArray")
            {
                // The second argument must be a DefaultSlot that holds the field handle.
                InitializeArray(args.Args[0], ((DefaultSlot)args.Args[1]).GetFieldWorker());
                return true;
            }
            if (typeName == "System.Type" && method.Name == "GetTypeFromHandle")
            {
                // The handle argument must be a DefaultSlot; the type it holds becomes a type
                // slot.
                result = Utility.GetSlotForType(SlotFactory, ((DefaultSlot)args.Args[0]).GetTypeWorker());
                return true;
            }
            return false;
        }

        /// <summary>
        /// The members of an interpreted array's generic interfaces: its length, its elements, an enumerator over
        /// them; those that would change its size throw NotSupportedException, as the runtime's do.
        /// </summary>
        private bool TryExecuteArrayInterfaceMethod(MethodBase method, CallArgs args, out Slot result)
        {
            result = null;
            Slot array = args.This;
            // Methods are picked by name only, so any generic interface member with one of these
            // names is answered here.
            switch (method.Name)
            {
                case "GetEnumerator":
                    result = new ArrayEnumeratorSlot(array, ((MethodInfo)method).ReturnType);
                    return true;
                case "get_Count":
                    result = Utility.GetSlotForInteger(SlotFactory, array.GetArrayLength());
                    return true;
                case "get_IsReadOnly":
                    result = Utility.GetSlotForBool(SlotFactory, true);
                    return true;
                case "get_Item":
                    // Value-type elements come back as copies, so changing the result does not
                    // change the array. set_Item stores the argument without TryAutoMarshal.
                    result = array.GetElement(SlotDecoder.GetAsInt32(args.Args[0]));
                    result = result.IsValueType ? result.MakeValueTypeCopy() : result;
                    return true;
                case "set_Item":
                    array.StoreElement(SlotDecoder.GetAsInt32(args.Args[0]), args.Args[1]);
                    return true;
                case "CopyTo":
                    CopyElements(array, args.Args[0], SlotDecoder.GetAsInt32(args.Args[1]));
                    return true;
                case "IndexOf":
                case "Contains":
                    Type objectType = TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_OBJECT);
                    MethodBase equals = objectType.GetMethod("Equals", new[] { objectType });
                    // A linear search that stops at the first match. A null argument matches the
                    // first null element; otherwise the boxed argument's virtual Equals is called
                    // with each boxed element. Example: [5, 7, 5] searched for 5 gives index 0, so
                    // IndexOf returns 0 and Contains returns true; no match gives -1 and false.
                    int index = -1;
                    for (int i = 0; i < array.GetArrayLength() && index < 0; i++)
                    {
                        Slot element = array.GetElement(i);
                        if (args.Args[0].IsNull() ? element.IsNull() : SlotDecoder.GetAsBoolean(ExecuteMethod(equals, new CallArgs(Utility.Box(this, args.Args[0]), new[] { Utility.Box(this, element) }), true)))
                        {
                            index = i;
                        }
                    }
                    result = method.Name == "IndexOf" ? Utility.GetSlotForInteger(SlotFactory, index) : Utility.GetSlotForBool(SlotFactory, index >= 0);
                    return true;
                case "Add":
                case "Clear":
                case "Insert":
                case "Remove":
                case "RemoveAt":
                    // Thrown as an InterpreterException, so the interpreted program's own catch
                    // blocks can handle it.
                    throw new InterpreterException(Utility.GetSlotForObject(this, new NotSupportedException("Collection was of a fixed size.")));
            }
            return false;
        }

        /// <summary>
        /// Stores copies of an array's values (flat order) into another from an index on.
        /// </summary>
        private static void CopyElements(Slot source, Slot target, int start)
        {
            // Example: a source of length 3 with start 2 writes target elements 2, 3 and 4. The
            // target must have room; nothing here checks it.
            for (int i = 0; i < source.GetArrayLength(); i++)
            {
                Slot element = source.GetElement(i);
                target.StoreElement(start + i, element.IsValueType ? element.MakeValueTypeCopy() : element);
            }
        }

        /// <summary>
        /// The methods the runtime provides on the arrays the interpreter built and on live host arrays (Get, Set,
        /// Address of multi-dimensional arrays) and their shape (Length, Rank, GetLength...).
        /// </summary>
        private bool TryExecuteArrayMethod(MethodBase method, CallArgs args, out Slot result)
        {
            result = null;
            Slot array = args.This;
            int[] dimensions = array.GetDimensions();
            int rank = dimensions.Length;
            // At most rank indices are read from the leading arguments, and reading stops at the
            // first argument that is not primitive, leaving the remaining indices at 0. Example:
            // Set(i, j, v) on a 2-D array gives indices [i, j], and the value is Args[2], i.e.
            // Args[rank].
            var indices = new int[Math.Min(rank, args.Args.Length)];
            for (int i = 0; i < indices.Length && SlotDecoder.TryGetAsPrimitive(args.Args[i]) != null; i++)
            {
                indices[i] = SlotDecoder.GetAsInt32(args.Args[i]);
            }
            switch (method.Name)
            {
                case "Get":
                    result = array.GetElement(indices);
                    return true;
                case "Set":
                    array.StoreElement(indices, TryAutoMarshal(args.Args[rank], array.GetTypeX().GetElementType()));
                    return true;
                case "Address":
                    result = array.GetElementAddress(indices);
                    return true;
                case "GetGenericValueImpl":
                    // The element is written through the by-ref second argument; the first
                    // argument gave the index.
                    args.Args[1].StoreIndirect(array.GetElement(indices));
                    return true;
                // Only arrays the interpreter built are cloned here; a host array falls through to
                // the host's own Clone.
                case "Clone" when array is ArraySlot:
                    // A new array of the same shape, holding copies of the values.
                    result = SlotFactory.CreateArray(array.GetTypeX().GetElementType(), dimensions, array.GetLowerBounds());
                    CopyElements(array, result, 0);
                    return true;
                case "get_Length":
                    result = Utility.GetSlotForInteger(SlotFactory, array.GetArrayLength());
                    return true;
                case "get_Rank":
                    result = Utility.GetSlotForInteger(SlotFactory, rank);
                    return true;
                case "GetLength":
                    // The dimension number arrives as indices[0]. Example: GetLength(1) on a 2×3
                    // array gives dimensions[1] = 3.
                    result = Utility.GetSlotForInteger(SlotFactory, dimensions[indices[0]]);
                    return true;
                case "GetLowerBound":
                    result = Utility.GetSlotForInteger(SlotFactory, array.GetLowerBounds()[indices[0]]);
                    return true;
                case "GetUpperBound":
                    // Lower bound plus length minus one. Example: lower bound 1 and length 3 give
                    // 3.
                    result = Utility.GetSlotForInteger(SlotFactory, array.GetLowerBounds()[indices[0]] + dimensions[indices[0]] - 1);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// ValueType.Equals on a value the interpreter built: the same type, and each field's
        /// Equals true (both null for references).
        /// </summary>
        private bool AreFieldsEqual(Slot value, Slot other)
        {
            // A null other, or a different runtime type, is unequal before any field is compared.
            if (other.IsNull() || !value.GetTypeX().Equals(other.GetTypeX()))
            {
                return false;
            }
            Type objectType = TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_OBJECT);
            MethodBase equals = objectType.GetMethod("Equals", new[] { objectType });
            // All instance fields, public and non-public, are compared in the order GetFields
            // returns them.
            foreach (FieldInfo field in value.GetTypeX().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Slot a = value.GetField(field);
                Slot b = other.GetField(field);
                if (a.IsNull() || b.IsNull())
                {
                    if (!a.IsNull() || !b.IsNull())
                    {
                        return false;
                    }
                    continue;
                }
                // The virtual Object.Equals runs on a's boxed value, so a's type override decides
                // the result.
                if (!SlotDecoder.GetAsBoolean(ExecuteMethod(equals, new CallArgs(Utility.Box(this, a), new[] { Utility.Box(this, b) }), true)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ValueType.GetHashCode on a value the interpreter built: its fields' GetHashCode combined
        /// (0 for a null reference), so equal values (AreFieldsEqual) hash alike.
        /// </summary>
        private int GetFieldsHashCode(Slot value)
        {
            Type objectType = TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_OBJECT);
            MethodBase getHashCode = objectType.GetMethod("GetHashCode");
            int hash = 0;
            foreach (FieldInfo field in value.GetTypeX().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Slot a = value.GetField(field);
                // Example: two fields whose hashes are 2 and 5 give (0·31 + 2)·31 + 5 = 67. A
                // struct with no fields hashes to 0, and null fields count as 0.
                hash = hash * 31 + (a.IsNull() ? 0 : SlotDecoder.GetAsInt32(ExecuteMethod(getHashCode, new CallArgs(Utility.Box(this, a)), true)));
            }
            return hash;
        }

        /// <summary>
        /// The name of an enum value of an interpreted enum type (its number when no constant has the value).
        /// </summary>
        private static string GetEnumName(Type enumType, object value)
        {
            // Values are compared as raw bits, so a constant and a value of the same width and
            // bits match. The first literal in GetFields order wins when several share a value. No
            // flag combination is built: with constants 1 and 2 only, the value 3 gives "3".
            ulong bits = PrimitiveImpl.GetRawBits(value);
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (field.IsLiteral && PrimitiveImpl.GetRawBits(field.GetRawConstantValue()) == bits)
                {
                    return field.Name;
                }
            }
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Console.Out and the Console.Write/WriteLine overloads go to the redirected writer; Console.SetOut replaces it.
        /// </summary>
        private bool TryExecuteConsoleMethod(MethodBase method, CallArgs args, out Slot result)
        {
            result = null;
            // A new slot over the writer current at the time of the call.
            var writerSlot = new TextWriterSlot(m_host, ConsoleOutput);
            if (method.Name == "get_Out")
            {
                result = writerSlot;
                return true;
            }
            object writer;
            // A SetOut argument that does not decode to a host TextWriter falls through; the name
            // check below then returns false and the call goes on to the host.
            if (method.Name == "SetOut" && SlotDecoder.TryGetAsHostObject(args.Args[0], out writer) && writer is System.IO.TextWriter)
            {
                // The program's console is its own: the real one (the runner's) stays as it is.
                ConsoleOutput = (System.IO.TextWriter)writer;
                return true;
            }
            if (method.Name != "Write" && method.Name != "WriteLine")
            {
                return false;
            }
            ParameterInfo[] parameters = method.GetParameters();
            var parameterTypes = new Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameterTypes[i] = parameters[i].ParameterType;
            }
            // The overload is chosen by the exact parameter types of the Console method. When the
            // writer has no such method, false sends the call on.
            MethodBase writerMethod = writerSlot.GetTypeX().GetMethod(method.Name, parameterTypes);
            if (writerMethod == null)
            {
                return false;
            }
            // The arguments are passed unchanged; Write and WriteLine return void, so result stays
            // null.
            ProxyMarshaller.Execute(this, writerMethod, new CallArgs(writerSlot, args.Args));
            return true;
        }

        /// <summary>
        /// RuntimeHelpers.InitializeArray: the elements come from the field's RVA data.
        /// </summary>
        private void InitializeArray(Slot array, FieldInfo field)
        {
            Type elementType = array.GetTypeX().GetElementType();
            if (elementType.IsEnum)
            {
                // Enum elements are read as their underlying type and converted back by
                // TryAutoMarshal below.
                elementType = Utility.GetUnderlyingEnumType(elementType);
            }
            PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(elementType);
            int size = PrimitiveImpl.GetSize(primitiveType);
            int length = array.GetArrayLength();
            // Reads size × length bytes. Example: an int[3] gives size 4 and 12 bytes, with
            // element i at offset 4i. BitConverter reads them in the machine's byte order.
            byte[] data = field.GetRvaData(size * length);
            for (int i = 0; i < length; i++)
            {
                object value;
                int offset = i * size;
                switch (primitiveType)
                {
                    case PrimitiveType.Bool: value = data[offset] != 0; break;
                    case PrimitiveType.Char: value = BitConverter.ToChar(data, offset); break;
                    case PrimitiveType.I1: value = unchecked((sbyte)data[offset]); break;
                    case PrimitiveType.U1: value = data[offset]; break;
                    case PrimitiveType.I2: value = BitConverter.ToInt16(data, offset); break;
                    case PrimitiveType.U2: value = BitConverter.ToUInt16(data, offset); break;
                    case PrimitiveType.I4: value = BitConverter.ToInt32(data, offset); break;
                    case PrimitiveType.U4: value = BitConverter.ToUInt32(data, offset); break;
                    case PrimitiveType.I8: value = BitConverter.ToInt64(data, offset); break;
                    case PrimitiveType.U8: value = BitConverter.ToUInt64(data, offset); break;
                    case PrimitiveType.R4: value = BitConverter.ToSingle(data, offset); break;
                    case PrimitiveType.R8: value = BitConverter.ToDouble(data, offset); break;
                    // Element types outside these primitives, such as structs or native ints,
                    // cannot be filled from the field's data.
                    default: throw new InterpreterExecutionException("Cannot initialize array of " + elementType);
                }
                Slot element = Utility.GetSlotForObject(SlotFactory, value);
                array.StoreElement(i, TryAutoMarshal(element, array.GetTypeX().GetElementType()));
            }
        }

        /// <summary>
        /// Unlike ExecuteMethod, this sets no t_current and never sends a constructor to NewObject;
        /// NewObject relies on that when it calls a host constructor with a null "this".
        /// </summary>
        internal Slot CallFromInterpreter(MethodBase method, CallArgs args, bool fVirtual)
        {
            return Call(method, args, fVirtual, true);
        }

        /// <summary>
        /// Each call counts one instruction and throws MaxInstructionCountExceededException once
        /// the count passes the budget.
        /// </summary>
        internal void OnInstruction()
        {
            CountInstruction();
        }
    }
}
