using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using Ilrun;
using System;
using System.Collections.Generic;
namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class DebuggerContextStaticFieldRepository : StaticFieldRepository, System.IDisposable
    {
        private delegate Slot StaticFieldReadHook(VirtualMachine vm, FieldInfo field, HResult hrOriginalReadFailure);
        [System.Diagnostics.DebuggerDisplay(@"\{{DeclaringTypeName}.{FieldName}\}")]
        private class StaticFieldKey : System.IEquatable<StaticFieldKey>
        {
            public readonly string DeclaringTypeName;
            public readonly string FieldName;
            private readonly int m_hashCode;
            public StaticFieldKey(string declaringTypeName, string fieldName)
            {
                DeclaringTypeName = declaringTypeName;
                FieldName = fieldName;
                m_hashCode = declaringTypeName.GetHashCode() ^ fieldName.GetHashCode();
            }
            public bool Equals(StaticFieldKey other)
            {
                return other.FieldName.Equals(FieldName, StringComparison.Ordinal) && other.DeclaringTypeName.Equals(DeclaringTypeName, StringComparison.Ordinal);
            }
            public override bool Equals(object obj)
            {
                var other = obj as StaticFieldKey;
                if(other == null) return false;
                return this.Equals(other);
            }
            public override int GetHashCode()
            {
                return m_hashCode;
            }
        }
        // Certain managed ctors seem to crash mscordbi.dll (Dev11 bug), so we instead execute them on a pseudo-VM (emulation).
        // Moreover, we can't detect when these ctors are already run (no CorFrameFlags for such frame) so we maintain a set of already JITted ctors which we execute only once.
        [System.Diagnostics.DebuggerDisplay(@"\{Emulated: {Emulated}, Cached Exception: {CachedException}\}")]
        private class DebuggerStaticConstructorState
        {
            public readonly bool Emulated;
            public DebuggerStaticConstructorState(bool emulated)
            {
                Emulated = emulated;
            }
            public InterpreterExecutionException CachedException { get; set; }
        }
        private GlobalContext m_context;
        // Do not add any fields with unmanaged resources.
        private Dictionary<Type, DebuggerStaticConstructorState> m_staticCtorState = new Dictionary<Type,DebuggerStaticConstructorState>();
        // The key is the static field or class (for method table slot).
        private Dictionary<FieldInfo, PersistentValue> m_staticValues = new Dictionary<FieldInfo, PersistentValue>();
        /// <summary>
        /// Hooked values by static fields. Key is a string: 'TypeName.StaticFieldName'.
        /// Only used when executing using the pseudo-VM. We display the default value for the field's type.
        /// This may fail if some of the BCL methods dereferences the field.
        /// </summary>
        private static Dictionary<StaticFieldKey, StaticFieldReadHook> s_staticFieldHooks;
        public DebuggerContextStaticFieldRepository(GlobalContext context)
        {
            m_context = context;
        }
        public override Ilrun.CultureCache CultureCache
        {
            get { return m_context.CultureCache; }
        }
        public GlobalContext GlobalContext
        {
            get { return m_context; }
        }
        public static Slot TryHookedStaticFieldRead(VirtualMachine vm, FieldInfo field, HResult hrOriginalReadFailure)
        {
            if (s_staticFieldHooks == null)
            {
                s_staticFieldHooks = new Dictionary<StaticFieldKey, StaticFieldReadHook>();
                s_staticFieldHooks.Add(new StaticFieldKey("System.Collections.Generic.ArraySortHelper`1", "defaultArraySortHelper"), new StaticFieldReadHook(Hook_DefaultValue));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Collections.Generic.Comparer`1", "defaultComparer"), new StaticFieldReadHook(Hook_DefaultValue));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Collections.Generic.EqualityComparer`1", "defaultComparer"), new StaticFieldReadHook(Hook_DefaultValue));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Collections.Immutable.AllocFreeConcurrentStack`1", "stack"), new StaticFieldReadHook(Hook_DefaultValue));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Collections.Immutable.AllocFreeConcurrentStack`1", "t_stack"), new StaticFieldReadHook(Hook_DefaultValue));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Diagnostics.Contracts.__ContractsRuntime", "insideContractEvaluation"), new StaticFieldReadHook(Hook_InsideContractEvaluation));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Globalization.CultureInfo", "s_DefaultThreadCurrentCulture"), new StaticFieldReadHook(Hook_CurrentCulture));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Globalization.CultureInfo", "s_DefaultThreadCurrentUICulture"), new StaticFieldReadHook(Hook_CurrentUICulture));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Globalization.CultureInfo", "s_InvariantCultureInfo"), new StaticFieldReadHook(Hook_InvariantCulture));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Linq.EmptyEnumerable`1", "instance"), new StaticFieldReadHook(Hook_DefaultValue));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Linq.EmptyEnumerable`1", "s_instance"), new StaticFieldReadHook(Hook_DefaultValue));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Linq.EmptyEnumerable`1", "s_enumeratorInstance"), new StaticFieldReadHook(Hook_DefaultValue));
                s_staticFieldHooks.Add(new StaticFieldKey("System.Text.StringBuilderCache", "CachedInstance"), new StaticFieldReadHook(Hook_DefaultValue));
            }
            Type declaringType = field.DeclaringType;
            if(declaringType == null)
                // We don't support hooking generic method static fields for now, so this should be OK.
                return null;
            // When getting the static field for the null slot, no declaringType was generated, so for some types it may be null, that is ok.
            if(declaringType.IsGenericType)
            {
                declaringType = declaringType.GetGenericTypeDefinition();

                if (declaringType.FullName.Equals("System.Linq.IdentityFunction`1", StringComparison.Ordinal))
                {
                    return Hook_DefaultValue(vm, field, hrOriginalReadFailure);
                }
            }
            StaticFieldKey key = new StaticFieldKey(declaringType.FullName, field.Name);
            StaticFieldReadHook hook;
            if(s_staticFieldHooks.TryGetValue(key, out hook))
                return hook(vm, field, hrOriginalReadFailure);
            return null;
        }
        private static Slot Hook_DefaultValue(VirtualMachine vm, FieldInfo field, HResult hrOriginalReadFailure)
        {
            return VirtualMachine.GetDefaultValueForType(field.FieldType, vm.SlotFactory);
        }
        private static Slot Hook_InvariantCulture(VirtualMachine vm, FieldInfo field, HResult hrOriginalReadFailure)
        {
            // NotAvailable is faster to detect...
            if(hrOriginalReadFailure != HResult.E_PROACTIVE_CPU_TIME_LIMIT_EXCEEDED)
                return null;
            return RealObjectSlot.Create(vm.Host, System.Globalization.CultureInfo.InvariantCulture);
        }
        private static Slot Hook_CurrentCulture(VirtualMachine vm, FieldInfo field, HResult hrOriginalReadFailure)
        {
            if(hrOriginalReadFailure != HResult.E_PROACTIVE_CPU_TIME_LIMIT_EXCEEDED)
                return null;
            return RealObjectSlot.Create(vm.Host, System.Globalization.CultureInfo.CurrentCulture);
        }
        private static Slot Hook_CurrentUICulture(VirtualMachine vm, FieldInfo field, HResult hrOriginalReadFailure)
        {
            if(hrOriginalReadFailure != HResult.E_PROACTIVE_CPU_TIME_LIMIT_EXCEEDED)
                return null;
            return RealObjectSlot.Create(vm.Host, System.Globalization.CultureInfo.CurrentUICulture);
        }
        private static Slot Hook_InsideContractEvaluation(VirtualMachine vm, FieldInfo field, HResult hrOriginalReadFailure)
        {
            if(hrOriginalReadFailure != HResult.E_PROACTIVE_CPU_TIME_LIMIT_EXCEEDED)
                return null;
            return Utility.GetSlotForInteger(vm.SlotFactory, 0);
        }

        public void Dispose()
        {
            foreach (PersistentValue value in m_staticValues.Values)
            {
                value.Dispose();
            }
            m_staticValues.Clear();
        }

        public override void EnsureStaticCtorRun(Type type, bool fAccessingStaticField, VirtualMachine vm)
        {
            // Fast path: is there a cctor at all?
            if(fAccessingStaticField == false && (type.Attributes & System.Reflection.TypeAttributes.BeforeFieldInit) != 0)
            {
                return;
            }
            DebuggerStaticConstructorState state;
            m_staticCtorState.TryGetValue(type, out state);
            if(state != null)
            {
                if(state.CachedException != null)
                    throw state.CachedException;
                if (state.Emulated)
                    base.EnsureStaticCtorRun(type, fAccessingStaticField, vm);
            }
            else
            {
                CorType corType = CorDebugUtility.GetCorTypeForTypeX(type);
                // The type is not loaded nor fixed. This means there can not be a running cctor, so skip the check.
                if(corType == null)
                {
                    // No value type will be created, so no bad behavior will occur.
                    EmulateStaticCtor(type, fAccessingStaticField, vm);
                    return;
                }
                if(m_context.CorDebugExtensions.GetStaticConstructorState(corType) == StaticConstructorState.Complete)
                {
                    m_staticCtorState[type] = new DebuggerStaticConstructorState(emulated: false);
                    return;
                }
                // Our profiled data tells us that BCL/vsee ctors should be emulated on the pseudo-VM since they are 1) known to run and 2) suspect for being OOM crashers when executed by the debugger.
                if(ShouldEmulateStaticCtor(type))
                {
                    EmulateStaticCtor(type, fAccessingStaticField, vm);
                    return;
                }
                // Trust mscordbi.dll: run the cctor using func eval.
                ExecuteStaticCtorUsingRealFuncEval(type, vm);
            }
        }
        private bool IsStaticCtorEmulated(Type type)
        {
            if(type == null) return false; // For the NULL 'static' field.
            DebuggerStaticConstructorState state;
            return m_staticCtorState.TryGetValue(type, out state) && state.Emulated;
        }
        private bool ShouldEmulateStaticCtor(Type type)
        {
            if(!m_context.ShouldDoRealFuncEval())
                return true;
            if(type.Assembly.GetName().Name.Contains("Microsoft.VisualStudio.DebuggerVisualizers"))
            {
                return true;
            }
            return false;
        }
        private void EmulateStaticCtor(Type type, bool fAccessingStaticField, VirtualMachine vm)
        {
            if(!m_staticCtorState.ContainsKey(type))
                m_staticCtorState[type] = new DebuggerStaticConstructorState(emulated: true);
            using (new DisableRealFuncEvalHolder())
                base.EnsureStaticCtorRun(type, fAccessingStaticField, vm);
        }
        private void ExecuteStaticCtorUsingRealFuncEval(Type type, VirtualMachine vm)
        {
            var state = new DebuggerStaticConstructorState(emulated: false);
            m_staticCtorState[type] = state;
            // Now, we execute the cctor using mscordbi as primary execution engine. This is especially important for BCL ctors that cracks the CLR using InternalCalls.
            var resolver = m_context.GetLocalContext().Resolver;
            CorModule module = resolver.TryGetCorModule(type.Module);
            if (module == null)
                throw new AssertedInterpreterExecutionException("How did we get here with no CorModule?");
            CorClass cls = module.GetClassFromToken(type.MetadataToken);
            CorType[] instantiation = null;
            if(type.IsGenericType)
            {
                // As an optimization, we don't resolve the type parameters to CorTypes until we need to execute a cctor of a generic type, that is extremely rare.
                var instantiationTypes = type.GetGenericArguments();
                instantiation = new CorType[instantiationTypes.Length];
                int i=0;
                foreach(var typeArg in instantiationTypes)
                {
                    CorType corTypeArg = CorDebugUtility.GetCorTypeForTypeX(typeArg);
                    if (corTypeArg == null)
                        throw new AssertedInterpreterExecutionException("How did we get here with a synthetic type parameter?");
                    instantiation[i++] = corTypeArg;
                }
            }
            try
            {
                RealFuncEval.DoRealNewParameterizedObjectNoConstructor(cls, m_context, instantiation);
            }
            catch(FuncEvalException ex)
            {
                var hr = (HResult) ex.HResult;
                // We can't recover from these exception conditions.
                if(m_context.HasProcessExited || hr == HResult.CORDBG_E_PROCESS_TERMINATED || hr == HResult.CORDBG_E_SESSION_TERMINATED || hr == HResult.CORDBG_E_ABORT_OF_SYNC_FUNC_EVAL)
                {
                    state.CachedException = ex;
                    throw;
                }
                // Do not cache the I/O result if we can recover from it by emulating the ctor.
                m_staticCtorState.Remove(type);
                EmulateStaticCtor(type, fAccessingStaticField: true, vm: vm);
            }
            catch(InterpreterExecutionException ex)
            {
                // Cache other unexpected exceptions to avoid type loading problems in the inferior, no user recovery scenarios appear to exist.
                state.CachedException = ex;
                throw;
            }
        }

        public override Slot ReadStaticField(FieldInfo field, VirtualMachine virtualMachine)
        {
            Slot slot = ReadStaticField_SpecialCaseInternalMscorlibFields(field, virtualMachine.SlotFactory);
            if(slot != null)
                return slot;
            if(IsStaticCtorEmulated(field.DeclaringType))
            {
                PersistentValue value;
                if(m_staticValues.TryGetValue(field, out value))
                    return value.Slot;
                return ReadStaticFieldHelper(field, virtualMachine);
            }
            return MaybeReadRealStaticField(field, virtualMachine);
        }
        public override void WriteStaticField(FieldInfo field, Slot value, VirtualMachine virtualMachine)
        {
            if(IsStaticCtorEmulated(field.DeclaringType) || m_staticValues.ContainsKey(field))
            {
                PersistentValue storage;
                if(m_staticValues.TryGetValue(field, out storage))
                    storage.Dispose();
                m_staticValues[field] = PersistentValue.Create(value);
                return;
            }
            MaybeGetRealStaticFieldAddress(field, virtualMachine).StoreIndirect(value);
        }
        public Slot GetStaticFieldAddress(FieldInfo field, IHost host)
        {
            if(IsStaticCtorEmulated(field.DeclaringType))
            {
                return new DebuggerStaticFieldAddressSlot(this, field, host);
            }
            LocalContext context = m_context.GetLocalContext();
            return MaybeGetRealStaticFieldAddress(field, context.VM);
        }
        private Slot MaybeReadRealStaticField(FieldInfo field, VirtualMachine virtualMachine)
        {
            Slot result;
            TargetAddressSlot fieldAddress;
            HResult hr = TryGetRealStaticFieldAddress(field, out fieldAddress);
            if(hr == HResult.S_OK)
            {
                result = fieldAddress.LoadIndirect();
                // Value types are never read as RefType/"box", so we need to unbox. Sometimes, they are actually read as "box", but CorValue hides this from us...
                if(field.FieldType.IsValueType && result.IsBox)
                {
                    result = result.GetUnboxValue();
                }
                return result;
            }
            result = TryFakeStaticFieldRead(field, virtualMachine, hr);
            if (result == null)
                throw new StaticFieldNotAvailableException(field, hr);
            return result;
        }
        private Slot MaybeGetRealStaticFieldAddress(FieldInfo field, VirtualMachine virtualMachine)
        {
            TargetAddressSlot result;
            HResult hr = TryGetRealStaticFieldAddress(field, out result);
            if(hr == HResult.S_OK)
                return result;
            if (TryFakeStaticFieldRead(field, virtualMachine, hr) == null)
                throw new StaticFieldNotAvailableException(field, hr);
            
            return new DebuggerStaticFieldAddressSlot(this, field, virtualMachine.Host);

        }
        private Slot TryFakeStaticFieldRead(FieldInfo field, VirtualMachine virtualMachine, HResult realReadFailure)
        {
            PersistentValue value;
            if(m_staticValues.TryGetValue(field, out value))
            {
                return value.Slot;
            }
            Slot staticFieldValue;
            if(realReadFailure == HResult.CORDBG_E_CLASS_NOT_LOADED)
            {
                staticFieldValue = ReadStaticFieldHelper(field, virtualMachine);
            }
            else
            {
                staticFieldValue = TryHookedStaticFieldRead(virtualMachine, field, realReadFailure);
            }
            if(staticFieldValue != null)
            {
                m_staticValues[field] = PersistentValue.Create(staticFieldValue);
            }
            return staticFieldValue;
        }
        public override void ResetStaticFields()
        {
            // Dispose current values.
            foreach (PersistentValue value in m_staticValues.Values)
            {
                value.Dispose();
            }
            m_staticValues.Clear();
            // Remove caches.
            var typesToRemove = new List<Microsoft.VisualStudio.Debugger.Metadata.Type>();
            foreach (var item in m_staticCtorState)
            {
                if (item.Value.Emulated || item.Value.CachedException != null)
                    typesToRemove.Add(item.Key);
            }
            foreach (var type in typesToRemove)
            {
                m_staticCtorState.Remove(type);
            }
            base.ResetStaticFields();
        }
        
        private HResult TryGetRealStaticFieldAddress(FieldInfo field, out TargetAddressSlot result)
        {
            result = null;
            if(field.DeclaringType == null)
            {
                // This was the synthetic static field from NewNulllSlot. No real mdTypeDef token means we can't determine the assembly.
                // Return a fail HRESULT to get the NA/fake path.
                return HResult.CORDBG_E_STATIC_VAR_NOT_AVAILABLE;
            }
            CorType corType = CorDebugUtility.GetCorTypeForTypeX(field.DeclaringType);
            if(corType == null)
            {
                throw new AssertedInterpreterExecutionException("How did we get here if the type is not loaded?");
            }
            LocalContext localContext = m_context.GetLocalContext();
            CorFrame frame = localContext.GetActiveFrameNoThrow();
            if(frame != null)
            {
                // We don't support read static fields in another AD than the current frame for now (we know we'll get the wrong value).
                CorAppDomain appDomain = CorDebugUtility.GetCorAppDomainForCorFrame(frame);
                if(appDomain.Id != localContext.Resolver.AppDomain.Id)
                {
                    return HResult.CORDBG_E_STATIC_VAR_NOT_AVAILABLE;
                }
            }
            CorValue fieldValue;
            HResult hr = corType.TryGetStaticFieldValue(field, frame, out fieldValue);
            if(hr == HResult.S_OK)
            {
                fieldValue.AssertNotNeutered();
                result = new TargetAddressSlot(fieldValue);
            }
            return hr;
        }
    }
}
