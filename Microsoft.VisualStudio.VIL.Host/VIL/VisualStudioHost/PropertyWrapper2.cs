using System;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.vil.Common;
using Microsoft.VisualStudio.VIL.DebuggerHost;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    internal class PropertyWrapper2 : ComMarshal, IDebugProperty3, IDebugProperty2, IPropertyProxyProvider, IDebugClrEEComObjectProperty120
    {
        private const int S_OK = 0;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int CantAssignValueHResult = unchecked((int)0x80040221);

        private const uint DefaultFuncEvalTimeout = 10000;
        private const uint ForceRealFuncEvalEvalFlag = 0x100000;

        private const enum_DEBUGPROP_INFO_FLAGS NoSideEffectsPropInfoFlag = (enum_DEBUGPROP_INFO_FLAGS)0x200000;
        private const enum_DEBUGPROP_INFO_FLAGS ForceRealFuncEvalPropInfoFlag = (enum_DEBUGPROP_INFO_FLAGS)0x2000000;
        private const enum_DEBUGPROP_INFO_FLAGS RegisterPropInfoFlag = (enum_DEBUGPROP_INFO_FLAGS)0x4000000;

        private const enum_DBG_ATTRIB_FLAGS ValueIsInterpretedAttrib = (enum_DBG_ATTRIB_FLAGS)0x8000000000000L;
        private const enum_DBG_ATTRIB_FLAGS CustomViewerAttribs = (enum_DBG_ATTRIB_FLAGS)0x1000000008000L;

        private bool m_fFakeExpandable;
        private IDebugProperty2 m_eeProp;
        private IDebugBinderInterpCallback m_binder;
        private IDebugSymbolProviderDirect m_symProv;
        private CorAppDomain m_appDomain;
        private FakeExpressionEvaluator2 m_fakeEE;
        private EvaluationFlags m_origEvalFlags;
        private uint m_origTimeout;

        /// <summary>
        /// Gets the original IDebugProperty.
        /// </summary>
        private IDebugProperty3 EEProp3 { get { return (IDebugProperty3)m_eeProp; } }

        internal PropertyWrapper2(IDebugProperty2 eeProp, IDebugBinderInterpCallback binder, CorAppDomain appDomain, FakeExpressionEvaluator2 fakeEE, IDebugSymbolProviderDirect symProv)
        {
            m_eeProp = eeProp;
            m_binder = binder;
            m_appDomain = appDomain;
            m_fakeEE = fakeEE;
            m_symProv = symProv;

            // Capture the original eval settings so we can restore them later.
            m_origEvalFlags = LocalContext.EvalFlags;

            m_origTimeout = (uint)(((LocalContextWrapper)(object)LocalContext).Timeout > 0 ? ((LocalContextWrapper)(object)LocalContext).Timeout : DefaultFuncEvalTimeout);
        }

        /// <summary>
        /// AppDomain in which the original property was created.
        /// </summary>
        internal CorAppDomain AppDomain { get { return m_appDomain; } }

        /// <summary>
        /// Call into the original property's IDebugBinder implementation
        /// to keep track of objects created as temporaries during evaluation.
        /// </summary>
        internal IDebugBinderInterpCallback Binder { get { return m_binder; } }

        /// <summary>
        /// Gets the current thread local context.
        /// </summary>
        internal LocalContext LocalContext { get { return GlobalContext.GetLocalContext(); } }

        /// <summary>
        /// Gets the FakeExpressionEvaluator instance that was used to
        /// create the original property. Used when evaluating remote child
        /// properties fetched from this property.
        /// </summary>
        internal FakeExpressionEvaluator2 FakeEE { get { return m_fakeEE; } }

        /// <summary>
        /// Whether the value should be considered expandable even if GetChildren fails.
        /// </summary>
        internal bool IsFakeExpandable
        { 
            get { return m_fFakeExpandable; }
            set { m_fFakeExpandable = value; }
        }

        /// <summary>
        /// The process-wide global context.
        /// </summary>
        internal VSGlobalContext GlobalContext { get { return (VSGlobalContext)m_appDomain.Process.GlobalContext; } }

        /// <summary>
        /// The process-wide AssemblyResolver
        /// </summary>
        internal AssemblyResolver Resolver { get { return Plumbing.GetAssemblyResolver(m_appDomain); } }

        /// <summary>
        /// Gets the thread-local interpreter options.
        /// </summary>
        internal InterpreterOptions InterpreterOptions { get { return GlobalContext.InterpreterOptions; } }

        /// <summary>
        /// Symbol provider that was passed in when the property was created.
        /// </summary>
        internal IDebugSymbolProviderDirect SymbolProvider { get { return m_symProv; } }


        private static bool IsNoSideEffects(enum_DEBUGPROP_INFO_FLAGS flags)
        {
            return (flags & NoSideEffectsPropInfoFlag) != 0;
        }

        private static enum_DEBUGPROP_INFO_FLAGS RemoveNoSideEffects(enum_DEBUGPROP_INFO_FLAGS flags)
        {
            return flags & ~NoSideEffectsPropInfoFlag;
        }

        #region IDebugProperty

        public int CreateObjectID()
        {
            using (new LocalContextWrapper(this))
            {
                return EEProp3.CreateObjectID();
            }
        }

        public int DestroyObjectID()
        {
            using (new LocalContextWrapper(this))
            {
                return EEProp3.DestroyObjectID();
            }
        }

        public int EnumChildren(enum_DEBUGPROP_INFO_FLAGS dwFields,
            uint dwRadix,
            ref Guid guidFilter,
            enum_DBG_ATTRIB_FLAGS dwAttribFilter,
            string pszNameFilter,
            uint dwTimeout,
            out IEnumDebugPropertyInfo2 ppEnum)
        {
            IEnumDebugPropertyInfo2 __ppEnum;

            if (m_fFakeExpandable)
            {
                __ppEnum = null;
            }
            else
            {
                using (var lcw = new LocalContextWrapper(this))
                {
                    // If we're using the compiler, intercept any attempts to specify
                    // side-effect free evaluation.  Side-effect-free evaluation requires us to use the
                    // interpreter in certain scenarios.  But since we're going to use func-evals anyway,
                    // rather than having to switch back and forth, we'll just disable
                    // the force-real-func-eval flag.
                    DisableForceRealFuncEvalFlagIfNotSupported(ref dwFields);

                    var evalFlags = LocalContextWrapper.PropInfoToEvalFlags((uint)dwFields);
                    lcw.SetEvalInfo(evalFlags, dwTimeout);

                    // Always set the registers qualifier flag.
                    int evalResult = m_eeProp.EnumChildren(
                        dwFields | RegisterPropInfoFlag,
                        dwRadix, ref guidFilter, dwAttribFilter, pszNameFilter, dwTimeout, out  __ppEnum);

                    GlobalContext.RefTracker.AddObject(__ppEnum);

                    if (evalResult < 0)
                    {
                        ppEnum = null;
                        return evalResult;
                    }
                }
            }

            ppEnum = new PropertyEnumWrapper(__ppEnum, this, dwFields, dwRadix, dwTimeout, false);
            return S_OK;
        }

        /// <summary>
        /// Returns count of the custom visualizers that are registered to the
        /// object. (EE thread, blocking) (M)
        /// </summary>
        public int GetCustomViewerCount(out uint pcelt)
        {
            // Edge case! -- we still need to return S_OK if we don't currently support any custom viewers.
            if ((this.InterpreterOptions & InterpreterOptions.Interpreter_EnableCustomViewers) == 0)
            {
                pcelt = 0;
                return S_OK;
            }

            using (new LocalContextWrapper(this))
            {
                return EEProp3.GetCustomViewerCount(out pcelt);
            }
        }

        /// <summary>
        /// Returns an array of supported custom visualizer ids. (EE thread, blocking)(M)
        /// </summary>
        public int GetCustomViewerList(uint celtSkip,
            uint celtRequested,
            DEBUG_CUSTOM_VIEWER[] rgViewers,
            out uint pceltFetched)
        {
            if ((this.InterpreterOptions & InterpreterOptions.Interpreter_EnableCustomViewers) == 0)
            {
                pceltFetched = 0;
                return E_FAIL;
            }

            using (new LocalContextWrapper(this))
            {
                return EEProp3.GetCustomViewerList(celtSkip, celtRequested, rgViewers, out pceltFetched);
            }
        }

        /// <summary>
        /// Not implemented. It will fail with E_NOTIMPL.
        /// </summary>
        public int GetDerivedMostProperty(out IDebugProperty2 ppDerivedMost)
        {
            ppDerivedMost = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Not implemented. It will fail with E_NOTIMPL.
        /// </summary>
        public int GetExtendedInfo(ref System.Guid guidExtendedInfo, out object pExtendedInfo)
        {
            pExtendedInfo = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Gets the memory bytes of the property, if the property is a memory property. (EE thread, blocking) (M)
        /// </summary>
        /// <param name="ppMemoryBytes">Out parameter that returns the memory bytes.</param>
        public int GetMemoryBytes(out IDebugMemoryBytes2 ppMemoryBytes)
        {
            int result;
            using (new LocalContextWrapper(this))
            {
                result = m_eeProp.GetMemoryBytes(out ppMemoryBytes);
            }
            return result;
        }

        /// <summary>
        /// Gets the memory context of the property. (EE thread, blocking) (M)
        /// </summary>
        /// <param name="ppMemory">Out parameter that returns the memory context.</param>
        public int GetMemoryContext(out IDebugMemoryContext2 ppMemory)
        {
            int result;
            using (new LocalContextWrapper(this))
            {
                result = m_eeProp.GetMemoryContext(out ppMemory);
            }
            return result;
        }

        /// <summary>
        /// Not implemented. It will fail with E_NOTIMPL. (EE thread, blocking) (M)
        /// </summary>
        public int GetParent(out IDebugProperty2 ppParent)
        {
            ppParent = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Gets the information about property. (EE thread, blocking) (M)
        /// </summary>
        public int GetPropertyInfo(enum_DEBUGPROP_INFO_FLAGS dwFields, uint dwRadix,
            uint dwTimeout, IDebugReference2[] rgpArgs, uint dwArgCount,
            DEBUG_PROPERTY_INFO[] pPropertyInfo)
        {
            if (AppDomain.Process.GlobalContext.IsDisposed || AppDomain.Process.GlobalContext.HasProcessExited)
            {
                return E_FAIL;
            }

            using (var lcw = new LocalContextWrapper(this))
            {
                var evalFlags = LocalContextWrapper.PropInfoToEvalFlags((uint)dwFields);
                lcw.SetEvalInfo(evalFlags, dwTimeout);

                // Call the local helper method to do the rest of the work while we're in the scope of the local context
                Ilrun.HResult hr = GetPropertyInfoUsingCurrentLocalContext(dwFields, dwRadix, dwTimeout, pPropertyInfo);
                if (hr != (Ilrun.HResult)S_OK)
                {
                    return (int)hr;
                }
            }

            return S_OK;
        }

        /// <summary>
        /// Not implemented. (EE thread, blocking) (M)
        /// </summary>
        public int GetReference(out IDebugReference2 ppReference)
        {
            ppReference = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Not implemented. (EE thread, blocking) (M)
        /// </summary>
        public int GetSize(out uint pdwSize)
        {
            pdwSize = 0;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Gets the string length.
        /// </summary>
        /// <param name="pLen">The length returned</param>
        public int GetStringCharLength(out uint pLen)
        {
            using (LocalContextWrapper monitor = new LocalContextWrapper(this))
            {
                monitor.SetEvalInfo(m_origEvalFlags, m_origTimeout);
                return EEProp3.GetStringCharLength(out pLen);
            }
        }

        /// <summary>
        /// Gets the string chars.
        /// </summary>
        /// <param name="buflen">Length of the buffer.</param>
        /// <param name="rgString">The buffer to take the string.</param>
        /// <param name="pceltFetched">The size of the string</param>
        public int GetStringChars(uint buflen, ushort[] rgString, out uint pceltFetched)
        {
            using (LocalContextWrapper monitor = new LocalContextWrapper(this))
            {
                monitor.SetEvalInfo(m_origEvalFlags, m_origTimeout);
                return EEProp3.GetStringChars(buflen, rgString, out pceltFetched);
            }
        }

        /// <summary>
        /// Not implemented. (EE thread, blocking) (M)
        /// </summary>
        public int SetValueAsReference(IDebugReference2[] rgpArgs, uint dwArgCount, IDebugReference2 pValue,
            uint dwTimeout)
        {
            return E_NOTIMPL;
        }

        /// <summary>
        /// Sets the value as string.
        /// </summary>
        /// <param name="pszValue">Value to set as.</param>
        /// <param name="dwRadix">The radix to use.</param>
        /// <param name="dwTimeout">The time-out in milliseconds.</param>
        public int SetValueAsString(string pszValue, uint dwRadix, uint dwTimeout)
        {
            using (LocalContextWrapper monitor = new LocalContextWrapper(this))
            {
                monitor.SetEvalInfo(ForceRealFuncEvalEvalFlag, dwTimeout);

                var hr = m_eeProp.SetValueAsString(pszValue, dwRadix, dwTimeout);
                if (hr == S_OK && !GlobalContext.FlushSideEffects())
                    return CantAssignValueHResult;
                return hr;
            }
        }

        /// <summary>
        /// Sets the value as string with the error string if there were errors.
        /// </summary>
        /// <param name="pszValue">Value to set as.</param>
        /// <param name="dwRadix">The radix to use.</param>
        /// <param name="dwTimeout">The time-out in milliseconds.</param>
        /// <param name="errorString"> Returned error string if there were errors.</param>
        public int SetValueAsStringWithError(string pszValue, uint dwRadix, uint dwTimeout, out string errorString)
        {
            using (LocalContextWrapper monitor = new LocalContextWrapper(this))
            {
                monitor.SetEvalInfo(ForceRealFuncEvalEvalFlag, dwTimeout);
                var hr = EEProp3.SetValueAsStringWithError(pszValue, dwRadix, dwTimeout, out errorString);
                if (hr == S_OK && !GlobalContext.FlushSideEffects())
                    return CantAssignValueHResult;
                return hr;
            }
        }

        #endregion

        #region Wrapping/unwrapping helpers

        internal static void AddInterpreterIndicatorToDebugPropertyInfo(ref DEBUG_PROPERTY_INFO info)
        {
            info.dwAttrib |= ValueIsInterpretedAttrib;
        }

        /// <summary>
        /// Clears the force-real-func-eval flag when debugging a minidump or using native CLR compilation.
        /// </summary>
        private void DisableForceRealFuncEvalFlagIfNotSupported(ref enum_DEBUGPROP_INFO_FLAGS dwFields)
        {
            if (Binder != null)
            {
                if (GlobalContext.IsMinidumpDebugging || GlobalContext.IsClrNativeCompilation() )
                {
                    // In these cases we're operating in legacy mode, so never set the ForceRealFuncEval flag.
                    dwFields &= ~ForceRealFuncEvalPropInfoFlag;
                }
            }
        }

        /// <summary>
        /// Called by GetPropertyInfo() after the local context has been setup.  
        /// </summary>
        /// <param name="dwFields">Fields to retrieve for containing property using current local-context</param>
        /// <param name="dwRadix">Radix for all child properties</param>
        /// <param name="dwTimeout">Millisecond timeout </param>
        /// <param name="pPropertyInfo">Out param to set with results</param>
        private Ilrun.HResult GetPropertyInfoUsingCurrentLocalContext(enum_DEBUGPROP_INFO_FLAGS dwFields,
            uint dwRadix, uint dwTimeout, DEBUG_PROPERTY_INFO[] pPropertyInfo)
        {
            // If we're using the compiler, intercept any attempts to specify
            // side-effect free evaluation.  Side-effect-free evaluation requires us to use the
            // interpreter in certain scenarios.  But since we're going to use func-evals anyway,
            // rather than having to switch back and forth, we'll just disable
            // the force-real-func-eval flag.
            DisableForceRealFuncEvalFlagIfNotSupported(ref dwFields);

            Ilrun.HResult hr = (Ilrun.HResult)m_eeProp.GetPropertyInfo(dwFields | RegisterPropInfoFlag,
                dwRadix, dwTimeout, null, 0, pPropertyInfo);

            GlobalContext.RefTracker.AddObject(pPropertyInfo[0].pProperty);

            if (Ilrun.HRUtility.Failed(hr))
            {
                // Be sure to clearout pPropertyInfo to avoid invalid data causing
                // repeated failures, particularly on dump examination.
                pPropertyInfo[0] = new DEBUG_PROPERTY_INFO();
                return hr;
            }
            VSGlobalContext globalContext = (VSGlobalContext)AppDomain.Process.GlobalContext;
            globalContext.DidLastGetPropertyInfoCallHaveFuncEvals = globalContext.GetLocalContext().WasFuncEvalAttempted;
  
            AddInterpreterIndicatorToDebugPropertyInfo(ref pPropertyInfo[0]);

            if ((this.InterpreterOptions & InterpreterOptions.Interpreter_EnableCustomViewers) == 0)
            {
                // Clear-out any custom viewers
                pPropertyInfo[0].dwAttrib &= ~CustomViewerAttribs;
            }

            // We need to wrap the pProperty in the PropertyInfo (not just the property result of evaluating the
            // expression) so that the proxy is injected.  However, we don't really want to re-evaluate the expression,
            // so we stash a reference to "this" in the output argument.
            if (pPropertyInfo[0].pProperty != null)
            {
                pPropertyInfo[0].pProperty = this;
            }

            return (Ilrun.HResult)S_OK;
        }

        #endregion

        #region IPropertyProxyProvider Members

        int IPropertyProxyProvider.GetPropertyProxy(uint dwID, out IPropertyProxyEESide proxy)
        {
            try
            {
                if ((this.InterpreterOptions & InterpreterOptions.Interpreter_EnableCustomViewers) == 0)
                {
                    proxy = null;
                    return E_FAIL;
                }

                return ((IPropertyProxyProvider)m_eeProp).GetPropertyProxy(dwID, out proxy);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region IDebugClrEEComObjectProperty120 Members

        public int GetComInterfacePointers(
            int bIInspectableOnly,
            uint celt,
            out uint pceltFetched,
            ulong[] pInterfacePointers)
        {
            IDebugClrEEComObjectProperty120 comObject = m_eeProp as IDebugClrEEComObjectProperty120;
            if (comObject == null)
            {
                pceltFetched = 0;
                return E_NOTIMPL;
            }

            using (new LocalContextWrapper(this))
            {
                return comObject.GetComInterfacePointers(bIInspectableOnly, celt, out pceltFetched, pInterfacePointers);
            }
        }

        #endregion
    }
}
