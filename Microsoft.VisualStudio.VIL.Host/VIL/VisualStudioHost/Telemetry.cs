/*
 * Reports interpreter failures from the expression evaluator as debugger telemetry events built
 * from name/value properties. OnGetInterpreterExecutionErrorMessage collects common properties
 * (managed EE mode, minidump state, exception type, call stack), then adds details chosen by the
 * exception's concrete type, and posts one event tied to the thread's process;
 * OnBreakpointConditionEvaluationVilLimitationError posts a bare event. Long strings pass through
 * SanitizePropertyString, and most method, field and type names are reported only when their
 * assembly's public key token matches one in s_msftPublicKeyTokens. Whether private data may be
 * collected is asked of the first event and cached in a static field for later events. Both entry
 * points swallow every exception, so a telemetry failure never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Telemetry;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.DebuggerHost;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    internal class Telemetry
    {
        /// <summary>
        /// Upper bound on the length of a sanitized property value, truncation indicator included.
        /// </summary>
        private const int MaxPropertyValueLength = 1024;
        /// <summary>
        /// Prefixed to a value cut down by SanitizePropertyString; its 11 characters count against
        /// MaxPropertyValueLength.
        /// </summary>
        private const string PropertyTruncationIndicator = "<TRUNCATED>";

        #region Public API
        /// <summary>
        /// Builds and posts the error event; an hrRealFuncEvalError of zero means no real func-eval
        /// error is reported, and the thread supplies the process the event is attached to.
        /// </summary>
        internal static void OnGetInterpreterExecutionErrorMessage(VSGlobalContext context, LocalContextWrapper lcw, DkmThread thread, int hrRealFuncEvalError, Ilrun.InterpreterExecutionException exception)
        {
            try
            {
                List<DkmNameValuePair> properties = new List<DkmNameValuePair>();
                // Records the legacy flag as the negation of lcw.IsNewManagedEE, so true means the
                // new managed EE is not in use.
                properties.Add(DkmNameValuePair.Create(s_IsLegacyManagedEEProperty, !lcw.IsNewManagedEE));
                properties.Add(DkmNameValuePair.Create(s_IsMiniDumpDebugging, context.IsMinidumpDebugging));
                properties.Add(MakeProperty(s_InterpreterExceptionProperty, exception.GetType().Name));
                
                if (hrRealFuncEvalError != 0)
                {
                    properties.Add(MakeProperty(s_RealFuncEvalErrorProperty, hrRealFuncEvalError.ToString()));
                }
                // The call stack goes through SanitizePropertyString, so at most 1024 characters
                // are sent.
                properties.Add(MakeProperty(s_CallStack, SanitizePropertyString(Telemetry.GetCallStack(exception))));

                // The event is created before the type-specific properties are added because the
                // private-information check below needs the event object.
                DkmTelemetryEvent dkmTelemetryEvent = DkmTelemetryEvent.Create(s_OnGetInterpreterExecutionErrorMessageEvent, new System.Collections.ObjectModel.ReadOnlyCollection<DkmNameValuePair>(properties), thread.Process);

                // In some cases we need to check whether we're allowed to collect PII.
                if (Telemetry.GetCanCollectPrivateInformation(dkmTelemetryEvent))
                {
                    // The virtual call stack is added only when private information may be
                    // collected; that answer is cached after it is first obtained.
                    properties.Add(MakeProperty(s_VirtualCallStack, SanitizePropertyString(Telemetry.GetVirtualCallStack(exception))));
                }

                // The branches are tested in order, so an exception gets at most one type-specific
                // property set; any type not listed falls to the message branch.
                if (exception is TargetReflectionObjectException)
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type type = (exception as TargetReflectionObjectException).Type;
                    // A null Type is reported as the s_UnknownType text rather than reading
                    // FullName.
                    string typeName = type == null ? s_UnknownType : type.FullName;
                    properties.Add(MakeProperty(s_TargetReflectionObjectExceptionTypeName, typeName));
                }
                else if (exception is Ilrun.ReflectionInvokerException)
                {
                    Ilrun.ReflectionInvokerException reflectionInvokerException = exception as Ilrun.ReflectionInvokerException;
                    if (reflectionInvokerException != null)
                    {
                        properties.Add(MakeProperty(s_ReflectionInvokerExceptionName, Telemetry.GetMethodName(reflectionInvokerException.Method)));
                    }
                }
                else if (exception is Ilrun.MethodNotHookedException)
                {
                    Ilrun.MethodNotHookedException methodNotHookedException = exception as Ilrun.MethodNotHookedException;
                    // The method name is reported only when the method's assembly passes
                    // IsMsftAssembly; for other assemblies nothing is added.
                    if (methodNotHookedException != null && Telemetry.IsMsftAssembly(methodNotHookedException.Method.Module.Assembly))
                    {
                        Telemetry.GetMethodName(methodNotHookedException.Method);
                        properties.Add(MakeProperty(s_MethodNotHookedProperty, Telemetry.GetMethodName(methodNotHookedException.Method)));
                    }
                }
                else if (exception is CorDebugFailureException)
                {
                    CorDebugFailureException corDebugFailureException = exception as CorDebugFailureException;
                    if (corDebugFailureException != null)
                    {
                        properties.Add(MakeProperty(s_CorDebugFailureHResultProperty, corDebugFailureException.HResult.ToString()));
                    }
                }
                else if (exception is Ilrun.NativeMethodException)
                {
                    Ilrun.NativeMethodException nativeMethodException = exception as Ilrun.NativeMethodException;
                    // Unlike the not-hooked case, a null Method is checked here before its
                    // assembly is read.
                    if (nativeMethodException != null && nativeMethodException.Method != null && Telemetry.IsMsftAssembly(nativeMethodException.Method.Module.Assembly))
                    {
                        properties.Add(MakeProperty(s_NativeMethodNameProperty, Telemetry.GetMethodName(nativeMethodException.Method)));
                    }
                }
                else if (exception is Ilrun.FieldAccessOfHookedObjectSlotException)
                {
                    Ilrun.FieldAccessOfHookedObjectSlotException fieldAccessOfHookedObjectSlotException = exception as Ilrun.FieldAccessOfHookedObjectSlotException;
                    if (fieldAccessOfHookedObjectSlotException != null && Telemetry.IsMsftAssembly(fieldAccessOfHookedObjectSlotException.Field.Module.Assembly))
                    {
                        // Both the field name and its declaring type's namespace-qualified name
                        // are sent, again only for assemblies passing IsMsftAssembly.
                        properties.Add(MakeProperty(s_FieldAccessOfHookedObjectSlotExceptionFieldName, fieldAccessOfHookedObjectSlotException.Field.Name));
                        properties.Add(MakeProperty(s_FieldAccessOfHookedObjectSlotExceptionTypeName, Telemetry.GetTypeName(fieldAccessOfHookedObjectSlotException.Field.DeclaringType)));
                    }
                }
                else 
                {
                    // Fallback for any other exception type: its Message text is sent.
                    properties.Add(MakeProperty(s_UnknownExceptionMessageString, exception.Message));
                }

                // Posting happens once, after every property is added; an exception anywhere above
                // skips the post and is swallowed below.
                dkmTelemetryEvent.Post();
            }
            catch(Exception)
            {
                // Swallow the failure
            }
        }

        /// <summary>
        /// Posts an event with no properties and no process; failures are swallowed like the other
        /// entry point.
        /// </summary>
        internal static void OnBreakpointConditionEvaluationVilLimitationError()
        {
            try
            {
                DkmTelemetryEvent.Create(s_BreakpointConditionVilLimitationErrorEvent, null, null).Post();
            }
            catch(Exception)
            {
                // Swallow the failure
            }
        }
        #endregion

        #region Event data collection helper methods

        private static  DkmNameValuePair MakeProperty(string propertyName, string propertyValue)
        {
            return DkmNameValuePair.Create(propertyName, propertyValue);
        }

        /// <summary>
        /// Compares the assembly's 8-byte public key token with the ulong values in
        /// s_msftPublicKeyTokens; a token of any other length, such as the empty token of an
        /// unsigned assembly, returns false.
        /// </summary>
        private static  bool IsMsftAssembly(Assembly assembly)
        {
            byte[] publicKeyToken = assembly.GetName().GetPublicKeyToken(); // Remember -- this is always big-endian -- so when comparing, we must count from the back.
            if (publicKeyToken.Length != 8)
                return false;

            // The token bytes are reversed so that BitConverter, reading little-endian, yields a
            // ulong whose hex digits follow token order: bytes 01 02 ... 08 become buffer 08 ...
            // 01 and then 0x0102030405060708, matching how the constants are written.
            byte[] buffer = new byte[publicKeyToken.Length];
            for (int index = 0; index < publicKeyToken.Length; ++index)
            {
                buffer[index] = publicKeyToken[publicKeyToken.Length - 1 - index];
            }
            foreach (ulong msftToken in s_msftPublicKeyTokens)
            {
                if (msftToken == BitConverter.ToUInt64(buffer, 0))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Joins namespace and name with a dot, e.g. "System" and "String" give "System.String"; a
        /// null or empty namespace returns the bare Name.
        /// </summary>
        private static string GetTypeName(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            string str = type.Namespace;

            if (!string.IsNullOrEmpty(str))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(str);
                sb.Append(".");
                sb.Append(type.Name);
                
                return sb.ToString();
            }
            return type.Name;
        }

        /// <summary>
        /// Only MethodInfo values produce a name; anything else, such as a constructor, yields an
        /// empty string.
        /// </summary>
        private static  string GetMethodName(MethodBase method)
        {
            MethodInfo methodInfo = method as MethodInfo;
            string nameSimple = string.Empty;
            if (methodInfo != null)
            {
                if (method.DeclaringType != null)
                {
                    // The declaring type is qualified through GetTypeName, giving
                    // Namespace.Type.Method; a method with no declaring type returns its bare
                    // name.
                    nameSimple = GetTypeName(method.DeclaringType);
                    StringBuilder sb = new StringBuilder();
                    sb.Append(nameSimple);
                    sb.Append(".");
                    sb.Append(method.Name);

                    return sb.ToString();
                }
                else
                {
                    return method.Name;
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Prefers the exception's OriginalStackTrace and falls back to its own StackTrace when
        /// that is null.
        /// </summary>
        private static string GetCallStack(Ilrun.InterpreterExecutionException ex)
        {
            return ex.OriginalStackTrace ?? ex.StackTrace;
        }

        /// <summary>
        /// Each virtual call stack entry contributes its detail lines joined by "\n", followed by
        /// Environment.NewLine from AppendLine, so every entry ends with a line break.
        /// </summary>
        private static string GetVirtualCallStack(Ilrun.InterpreterExecutionException ex)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ex.VirtualCallStack.Length; i++)
            {
                string[] entryInfo = ex.VirtualCallStack[i].DumpDetailedInformation(true, false, false);
                sb.AppendLine(string.Join("\n", entryInfo));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Make the string safe to send from Telemetry: substring if needed
        /// </summary>
        private static  string SanitizePropertyString(string value)
        {
            // Values up to 1024 characters pass unchanged; a 2000-character value becomes
            // "<TRUNCATED>" plus its first 1013 characters, exactly 1024 in total.
            if (value.Length > MaxPropertyValueLength)
            {
                return PropertyTruncationIndicator + value.Substring(0, MaxPropertyValueLength - PropertyTruncationIndicator.Length);
            }
            return value;
        }

        /// <summary>
        /// The first successful answer decides for all later calls: the event's value is stored in
        /// the static CanCollectPrivateInformation, and NotImplementedException stores false; any
        /// other exception leaves the cache empty, so the next event asks again.
        /// </summary>
        private static  bool GetCanCollectPrivateInformation(DkmTelemetryEvent dkmTelemetryEvent)
        {
            if (!CanCollectPrivateInformation.HasValue)
            {
                try
                {
                    CanCollectPrivateInformation = dkmTelemetryEvent.GetCanCollectPrivateInformation();
                }
                catch (NotImplementedException)
                {
                    // We're conservative, and will assume no PII collection is allowed.
                    CanCollectPrivateInformation = false;
                }
            }
            return CanCollectPrivateInformation.Value;
        }
        #endregion
        #region Private Fields

        // Default VilServices Events
        private static readonly string s_OnGetInterpreterExecutionErrorMessageEvent = "VS/Diagnostics/Debugger/ExpressionEvaluator/GetInterpreterExecutionErrorMessage";
        /// <summary>
        /// Event name posted without properties by
        /// OnBreakpointConditionEvaluationVilLimitationError.
        /// </summary>
        private static readonly string s_BreakpointConditionVilLimitationErrorEvent = "VS/Diagnostics/Debugger/ExpressionEvaluator/BreakpointConditionVilLimitationError";

        // Custom properties for exceptions
        private static readonly string s_InterpreterExceptionProperty = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.InterpreterExceptionTypeName";
        private static readonly string s_CorDebugFailureHResultProperty = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.CorDebugFailureHR";
        private static readonly string s_RealFuncEvalErrorProperty = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.RealFuncEvalHR";
        private static readonly string s_MethodNotHookedProperty = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.MethodNotHookedMethodName";
        private static readonly string s_ReflectionInvokerExceptionName = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.ReflectionInvokerExceptionMethodName";
        private static readonly string s_TargetReflectionObjectExceptionTypeName = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.TargetReflectionObjectExceptionTypeName";
        private static readonly string s_NativeMethodNameProperty = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.NativeMethodExceptionMethodName";
        private static readonly string s_UnknownExceptionMessageString = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.MessageString";
        private static readonly string s_FieldAccessOfHookedObjectSlotExceptionFieldName = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.FieldAccessOfHookedObjectSlotException.FieldName";
        private static readonly string s_FieldAccessOfHookedObjectSlotExceptionTypeName = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.FieldAccessOfHookedObjectSlotException.TypeName";

        // Other custom properties
        private static readonly string s_IsLegacyManagedEEProperty = "VS.Diagnostics.Debugger.ExpressionEvaluator.IsUsingLegacyManagedEE";
        /// <summary>
        /// Property sent only when private information may be collected.
        /// </summary>
        private static readonly string s_VirtualCallStack = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.VirtualCallStack";
        /// <summary>
        /// Property holding the sanitized call stack from GetCallStack.
        /// </summary>
        private static readonly string s_CallStack = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.CallStack2";
        private static readonly string s_IsMiniDumpDebugging = "VS.Diagnostics.Debugger.ExpressionEvaluator.GetInterpreterExecutionErrorMessage.IsMiniDumpDebugging";
        
        // Default value check for TargetReflectionObjectException
        private static readonly string s_UnknownType = "UnknownType";

        // The following public key tokens are for MSFT assemblies to be considered for telemetry
        private static readonly ulong[] s_msftPublicKeyTokens = new ulong[]
        {
            0xb77a5c561934e089,
            0xb03f5f7f11d50a3a
        };

        //Indicates whether the DkmTelemetryEvent.GetCanCollectPrivateInformation function will return true or false
        private static bool? CanCollectPrivateInformation = null;
        #endregion

    }
}
