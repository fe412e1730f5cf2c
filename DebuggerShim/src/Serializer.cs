/*
 * SerializeToJsonFile opens the output file, the cancellation event and a 64 KiB shared
 * "_PropertyTail" map, then walks the graph recursively from WriteValue through WriteCollection or
 * WriteMembers down to TryReadMember. When progress reporting is on, a background thread listens
 * for skip requests. It aborts the walking thread only while _readingProperty is set and the
 * request names _currentProperty, and _skipLock coordinates the two threads. ShouldStop is polled
 * before each item and member, and each level still writes its closing brackets, so the file stays
 * balanced JSON.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Text;
using System.Threading;
using MemoryMessagePipe;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShim.SerializeIntoJson
{
    /// <summary>
    /// Runs in the debuggee (called by SerializeObjectGraphOperation's evaluation): writes an object graph to a
    /// JSON file while the debugger reads it (JsonDebugPropertyConverter). An object is {"$type", "$tostring",
    /// its fields and properties}; a collection is {"$type", "$tostring", "$values": [items]}; an object past the
    /// depth holds "$HasMembers" in place of its members. The property being read goes to the debugger over the
    /// pipe ("OZ_PROP:Type.Member") and into the property tail (read if the debuggee dies), and the debugger may
    /// ask over the skip channel to skip it ("OZ_SKIP:Type.Member").
    /// </summary>
    public class Serializer
    {
        /// <summary>
        /// Returned in place of null when the stopwatch passed _timeout.
        /// </summary>
        private const string TimeoutResult = "OZ_SERIALIZATION_REACHED_TIMEOUT";
        private const string PropertyMessagePrefix = "OZ_PROP:";
        private const string SkipMessagePrefix = "OZ_SKIP:";
        private const string FinishMessage = "OZ_FINISH";
        /// <summary>
        /// Holds a 4-byte length followed by the UTF-8 name, always written from offset 0.
        /// </summary>
        private const long PropertyTailCapacity = 64 * 1024;
        /// <summary>
        /// Without FlattenHierarchy or Static, only instance members are listed; private members
        /// declared on base classes are not returned by reflection.
        /// </summary>
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly JsonOutput _output;
        private readonly int _depth;
        private readonly EventWaitHandle _cancellationSignal;
        private readonly int _timeout;
        private readonly bool _serializeOnlyFieldsAndProps;
        /// <summary>
        /// Starts at construction, so the timeout counts from there.
        /// </summary>
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private readonly MemoryMappedFileMessageSender _propertyNames;
        private readonly object _skipLock = new object();
        /// <summary>
        /// Captured during construction, which runs on the thread that later calls WriteValue, so
        /// the listener aborts the walking thread.
        /// </summary>
        private readonly Thread _serializingThread = Thread.CurrentThread;
        /// <summary>
        /// Cleared under the same lock that the listener holds while it checks and aborts, so an
        /// abort is requested only while this is true.
        /// </summary>
        private volatile bool _readingProperty;
        private readonly BinaryWriter _propertyTail;
        /// <summary>
        /// Holds "DeclaringType.Name"; the listener compares each skip message against
        /// SkipMessagePrefix plus this value.
        /// </summary>
        private volatile string _currentProperty;
        /// <summary>
        /// Once set, each flag stays set; because a successful wait resets the auto-reset signal,
        /// _cancelled is what remembers the cancellation.
        /// </summary>
        private bool _timedOut;
        private bool _cancelled;

        private Serializer(JsonOutput output, int depth, EventWaitHandle cancellationSignal, int timeout, bool serializeOnlyFieldsAndProps,
            MemoryMappedFileMessageSender propertyNames, BinaryWriter propertyTail)
        {
            _output = output;
            _depth = depth;
            _cancellationSignal = cancellationSignal;
            _timeout = timeout;
            _serializeOnlyFieldsAndProps = serializeOnlyFieldsAndProps;
            _propertyNames = propertyNames;
            _propertyTail = propertyTail;
        }

        /// <summary>
        /// Null when the whole graph was written, a string naming the timeout or the cancellation otherwise
        /// (the file is then closed where it stopped).
        /// </summary>
        public static string SerializeToJsonFile(string filePath, object obj, int depth, string cancellationSignalName, string pipeName,
            string skipSignalName, int timeout, bool serializeOnlyFieldsAndProps, bool collectPropertyNamesAndShowProgressBar, bool isForLameIndexing)
        {
            // FileShare.ReadWrite | Delete lets the debugger open the file while it is being
            // written; UTF8Encoding(false) writes no BOM.
            using (var file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            using (var writer = new StreamWriter(file, new UTF8Encoding(false)))
            using (var cancellationSignal = EventWaitHandle.OpenExisting(cancellationSignalName))
            using (var propertyTailFile = MemoryMappedFile.CreateOrOpen(pipeName + "_PropertyTail", PropertyTailCapacity))
            using (var propertyTailView = propertyTailFile.CreateViewStream())
            {
                // When the flag is off, neither channel exists, no listener starts, and properties
                // are read without skip support; the tail is still written.
                var propertyNames = collectPropertyNamesAndShowProgressBar ? new MemoryMappedFileMessageSender(pipeName) : null;
                var skipRequests = collectPropertyNamesAndShowProgressBar ? new MemoryMappedFileMessageReceiver(skipSignalName) : null;
                try
                {
                    var serializer = new Serializer(new JsonOutput(writer), depth, cancellationSignal, timeout, serializeOnlyFieldsAndProps,
                        propertyNames, new BinaryWriter(propertyTailView));
                    if (skipRequests != null)
                    {
                        // A background thread does not keep the process alive; it returns on
                        // FinishMessage or a cancelled receive.
                        new Thread(() => serializer.ListenForSkipRequests(skipRequests)) { IsBackground = true }.Start();
                    }

                    // The root is level 0; each nesting step adds 1 and is compared with _depth.
                    serializer.WriteValue(obj, 0);
                    // Cancellation is checked first, so when both limits were hit the cancellation
                    // name wins.
                    if (serializer._cancelled)
                    {
                        // The debugger's reader waits on the same auto-reset signal.
                        cancellationSignal.Set();
                        return typeof(OperationCanceledException).Name;
                    }
                    return serializer._timedOut ? TimeoutResult : null;
                }
                finally
                {
                    // The sender and the receiver are created together, so one null check covers
                    // both.
                    if (propertyNames != null)
                    {
                        propertyNames.Dispose();
                        skipRequests.Dispose();
                    }
                }
            }
        }

        private void ListenForSkipRequests(MemoryMappedFileMessageReceiver skipRequests)
        {
            try
            {
                while (true)
                {
                    var message = skipRequests.ReceiveMessage(stream => stream.ReadString());
                    if (skipRequests.LastMessageWasCancelled || message == FinishMessage)
                    {
                        return;
                    }
                    lock (_skipLock)
                    {
                        // An exact match only; a skip for another property, or one that arrives
                        // after the read ended, is ignored.
                        if (_readingProperty && message == SkipMessagePrefix + _currentProperty)
                        {
                            // Raises ThreadAbortException on the walking thread, which
                            // TryReadMember catches.
                            _serializingThread.Abort();
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // The serialization ended while this waited.
            }
        }

        private bool ShouldStop()
        {
            // A zero timeout polls the event without blocking.
            if (!_cancelled && _cancellationSignal.WaitOne(0, false))
            {
                _cancelled = true;
            }
            // A timeout of zero or less disables the limit; with 5000, an elapsed time of 5001 ms
            // sets the flag.
            if (!_timedOut && _timeout > 0 && _watch.ElapsedMilliseconds > _timeout)
            {
                _timedOut = true;
            }
            return _cancelled || _timedOut;
        }

        private void WriteValue(object value, int level)
        {
            if (value == null)
            {
                _output.Null();
                return;
            }

            var type = value.GetType();
            // Leaves are written as bare JSON values, not as objects.
            if (IsLeaf(type))
            {
                WriteLeaf(value);
                return;
            }

            _output.StartObject();
            _output.Name("$type");
            _output.String(GetTypeName(type));
            // Strings were already handled as leaves; arrays, lists and dictionaries take this
            // path, so their own fields are never written.
            var collection = value as IEnumerable;
            if (collection != null)
            {
                WriteCollection(collection, level);
            }
            else
            {
                if (!_serializeOnlyFieldsAndProps)
                {
                    _output.Name("$tostring");
                    // Braces wrap the text, so a ToString result of "Order 7" becomes "{Order 7}".
                    _output.String("{" + value + "}");
                }
                // With _depth 2, the root (level 0) and its members (level 1) list their members;
                // objects at level 2 get $HasMembers.
                if (level < _depth)
                {
                    WriteMembers(value, type, level);
                }
                else
                {
                    _output.Name("$HasMembers");
                    _output.Boolean(true);
                }
            }
            _output.EndObject();
        }

        private void WriteCollection(IEnumerable collection, int level)
        {
            // -1 marks an enumerable that is not an ICollection, which gets no $tostring; this
            // line ignores _serializeOnlyFieldsAndProps.
            var count = collection is ICollection ? ((ICollection)collection).Count : -1;
            if (count >= 0)
            {
                _output.Name("$tostring");
                _output.String("Count = " + count);
            }
            // The check uses the collection's own level, so a collection at _depth shows
            // $HasMembers in place of $values.
            if (level >= _depth)
            {
                _output.Name("$HasMembers");
                _output.Boolean(true);
                return;
            }

            _output.Name("$values");
            _output.StartArray();
            foreach (var item in collection)
            {
                // Checked before each item, so stopping keeps the items already written and still
                // closes the array.
                if (ShouldStop())
                {
                    break;
                }
                WriteValue(item, level + 1);
            }
            _output.EndArray();
        }

        private void WriteMembers(object value, Type type, int level)
        {
            foreach (var member in type.GetMembers(InstanceMembers))
            {
                if (ShouldStop())
                {
                    return;
                }

                var field = member as FieldInfo;
                var property = member as PropertyInfo;
                // Since && binds tighter than ||, IsHidden excludes any member. The rest keeps
                // only fields whose names don't start with '<' (as auto-property backing fields
                // do) and readable, non-indexed properties; methods, events and nested types drop
                // out.
                if ((field == null || field.Name.StartsWith("<"))
                    && (property == null || !property.CanRead || property.GetIndexParameters().Length > 0)
                    || IsHidden(member))
                {
                    continue;
                }

                object memberValue;
                // False only after a skip, and then not even the member's name is written.
                if (!TryReadMember(value, field, property, out memberValue))
                {
                    continue;
                }
                _output.Name(member.Name);
                WriteValue(memberValue, level + 1);
            }
        }

        /// <summary>
        /// False when the debugger asked to skip the property while it was being read: the listener aborts the
        /// read on this thread, so a getter that hangs is left and the getters keep running on the evaluating thread.
        /// </summary>
        private bool TryReadMember(object owner, FieldInfo field, PropertyInfo property, out object memberValue)
        {
            if (field != null)
            {
                // A field is read directly, with no tail or message, because reading it runs no
                // getter code.
                memberValue = field.GetValue(owner);
                return true;
            }

            var propertyName = GetTypeName(property.DeclaringType) + "." + property.Name;
            _currentProperty = propertyName;
            // The tail is written before the message and the getter, so it names the last property
            // started even if the getter ends the process.
            WritePropertyTail(propertyName);
            if (_propertyNames == null)
            {
                memberValue = ReadProperty(owner, property);
                return true;
            }

            _propertyNames.SendMessage(stream => stream.WriteString(PropertyMessagePrefix + propertyName));
            try
            {
                _readingProperty = true;
                memberValue = ReadProperty(owner, property);
                lock (_skipLock)
                {
                    _readingProperty = false;
                }
                return true;
            }
            catch (Exception ex) when (ex is ThreadAbortException || ex.InnerException is ThreadAbortException)
            {
                // ResetAbort runs only while the abort is still pending; otherwise the abort would
                // be rethrown at the end of this catch and end the whole walk.
                if ((Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
                {
                    Thread.ResetAbort();
                }
                _readingProperty = false;
                memberValue = null;
                return false;
            }
        }

        private static object ReadProperty(object owner, PropertyInfo property)
        {
            try
            {
                return property.GetValue(owner, null);
            }
            catch (TargetInvocationException ex) when (!(ex.InnerException is ThreadAbortException))
            {
                // A getter that throws yields a string value and the walk continues, for example
                // "'Total' threw an exception of type 'System.InvalidOperationException'".
                return string.Format("'{0}' threw an exception of type '{1}'", property.Name, (ex.InnerException ?? ex).GetType().FullName);
            }
        }

        private void WritePropertyTail(string propertyName)
        {
            var bytes = Encoding.UTF8.GetBytes(propertyName);
            // Each write overwrites from the start. For "A.B" it writes the int 3, then 3 bytes;
            // leftover bytes from a longer earlier name lie beyond the length and are not part of
            // it.
            _propertyTail.Seek(0, SeekOrigin.Begin);
            _propertyTail.Write(bytes.Length);
            _propertyTail.Write(bytes);
            _propertyTail.Flush();
        }

        private static bool IsHidden(MemberInfo member)
        {
            foreach (DebuggerBrowsableAttribute attribute in member.GetCustomAttributes(typeof(DebuggerBrowsableAttribute), true))
            {
                if (attribute.State == DebuggerBrowsableState.Never)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsLeaf(Type type)
        {
            // IsPrimitive covers bool, char, the integer types, IntPtr, UIntPtr, float and double.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                   || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private void WriteLeaf(object value)
        {
            if (value is bool)
            {
                _output.Boolean((bool)value);
            }
            else if (value is string || value is char || value is Enum || value is DateTime || value is DateTimeOffset || value is TimeSpan
                     || value is Guid || value is IntPtr || value is UIntPtr || IsNotFinite(value))
            {
                _output.String(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                // What remains are finite integers, floats, doubles and decimals; "R" round-trips
                // floats and doubles, and the others use their default format.
                _output.Number(((IFormattable)value).ToString(value is float || value is double ? "R" : null, CultureInfo.InvariantCulture));
            }
        }

        private static bool IsNotFinite(object value)
        {
            // Every non-floating value maps to 0, which counts as finite.
            var number = value is float ? (float)value : value is double ? (double)value : 0;
            return double.IsNaN(number) || double.IsInfinity(number);
        }

        /// <summary>
        /// The C# name of a type, as the debugger shows it: "System.Collections.Generic.List&lt;Shop.Order&gt;".
        /// </summary>
        private static string GetTypeName(Type type)
        {
            if (type.IsArray)
            {
                // One comma per extra dimension: int[,] becomes "System.Int32[,]", and int[][]
                // becomes "System.Int32[][]".
                return GetTypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            var name = type.Name;
            // The backtick begins the arity suffix, so "List`1" is cut to "List".
            var tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }
            // A nested type is prefixed by its declaring type's name with "." rather than "+"; a
            // type without a namespace gets no prefix.
            var owner = type.IsNested ? GetTypeName(type.DeclaringType) : type.Namespace;
            if (owner != null)
            {
                name = owner + "." + name;
            }
            if (!type.IsGenericType || tick < 0)
            {
                return name;
            }

            var arguments = type.GetGenericArguments();
            var argumentNames = new string[arguments.Length];
            for (var i = 0; i < arguments.Length; i++)
            {
                // Recursive: Dictionary<string, List<int>> becomes
                // "System.Collections.Generic.Dictionary<System.String,
                // System.Collections.Generic.List<System.Int32>>".
                argumentNames[i] = GetTypeName(arguments[i]);
            }
            return name + "<" + string.Join(", ", argumentNames) + ">";
        }
    }
}
