/*
 * Wraps a Visual Studio debugger property (IDebugProperty3) behind IVsDebugPropertyAbstraction so
 * callers can read its name, type, value and attribute flags, write a new value, manage object IDs
 * and list visualizers. The constructor fetches one DEBUG_PROPERTY_INFO snapshot, and nearly every
 * query answers from that cached struct rather than asking the debugger again. Children come from
 * the nested VsSDKExpressionsCollection, which enumerates the property's members through a COM
 * enumerator and builds one VsSdkDebugProperty per child from the enumerated info. The 2013
 * workaround subclass replaces it when the running Visual Studio major version is 12 or higher.
 * ErrorDebugProperty is returned wherever a child cannot be produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Automation;
using System.Windows.Controls;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Services.DebugVisualizers;
using DebuggerShared.Visualizer.Foresee;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    public class VsSdkDebugProperty : IVsDebugPropertyAbstraction, ISupportsObjectId, ISupportsVisualizers
    {
        /// <summary>
        /// 64-bit mirror of the debugger attribute flags, declared locally so bits such as
        /// DBG_ATTRIB_VALUE_ERROR_THREAD_SLIP_REQUIRED can be tested and printed by name; dwAttrib
        /// is cast to it wherever those flags are needed.
        /// </summary>
        [Flags]
        public enum enum_DBG_ATTRIB_FLAGS_100 : ulong
        {
            DBG_ATTRIB_NONE = 0x0,
            DBG_ATTRIB_ALL = 0xffffffffffffffff,
            DBG_ATTRIB_OBJ_IS_EXPANDABLE = 0x1,
            DBG_ATTRIB_OBJ_HAS_ID = 0x2,
            DBG_ATTRIB_OBJ_CAN_HAVE_ID = 0x4,
            DBG_ATTRIB_VALUE_READONLY = 0x10,
            DBG_ATTRIB_VALUE_ERROR = 0x20,
            DBG_ATTRIB_VALUE_SIDE_EFFECT = 0x40,
            DBG_ATTRIB_OVERLOADED_CONTAINER = 0x80,
            DBG_ATTRIB_VALUE_BOOLEAN = 0x100,
            DBG_ATTRIB_VALUE_BOOLEAN_TRUE = 0x200,
            DBG_ATTRIB_VALUE_INVALID = 0x400,
            DBG_ATTRIB_VALUE_NAT = 0x800,
            DBG_ATTRIB_VALUE_AUTOEXPANDED = 0x1000,
            DBG_ATTRIB_VALUE_TIMEOUT = 0x2000,
            DBG_ATTRIB_VALUE_RAW_STRING = 0x4000,
            DBG_ATTRIB_VALUE_CUSTOM_VIEWER = 0x8000,
            DBG_ATTRIB_ACCESS_NONE = 0x00010000,
            DBG_ATTRIB_ACCESS_PUBLIC = 0x00020000,
            DBG_ATTRIB_ACCESS_PRIVATE = 0x00040000,
            DBG_ATTRIB_ACCESS_PROTECTED = 0x00080000,
            DBG_ATTRIB_ACCESS_FINAL = 0x00100000,
            /// <summary>
            /// Combines the five access bits into 0x001F0000.
            /// </summary>
            DBG_ATTRIB_ACCESS_ALL = (DBG_ATTRIB_ACCESS_NONE|DBG_ATTRIB_ACCESS_PUBLIC|DBG_ATTRIB_ACCESS_PRIVATE|DBG_ATTRIB_ACCESS_PROTECTED|DBG_ATTRIB_ACCESS_FINAL),
            DBG_ATTRIB_STORAGE_NONE = 0x01000000,
            DBG_ATTRIB_STORAGE_GLOBAL = 0x02000000,
            DBG_ATTRIB_STORAGE_STATIC = 0x04000000,
            DBG_ATTRIB_STORAGE_REGISTER = 0x08000000,
            DBG_ATTRIB_STORAGE_ALL = (DBG_ATTRIB_STORAGE_NONE|DBG_ATTRIB_STORAGE_GLOBAL|DBG_ATTRIB_STORAGE_STATIC|DBG_ATTRIB_STORAGE_REGISTER),
            DBG_ATTRIB_TYPE_NONE = 0x100000000,
            DBG_ATTRIB_TYPE_VIRTUAL = 0x200000000,
            DBG_ATTRIB_TYPE_CONSTANT = 0x400000000,
            DBG_ATTRIB_TYPE_SYNCHRONIZED = 0x800000000,
            DBG_ATTRIB_TYPE_VOLATILE = 0x1000000000,
            DBG_ATTRIB_TYPE_ALL = (DBG_ATTRIB_TYPE_NONE|DBG_ATTRIB_TYPE_VIRTUAL|DBG_ATTRIB_TYPE_CONSTANT|DBG_ATTRIB_TYPE_SYNCHRONIZED|DBG_ATTRIB_TYPE_VOLATILE),
            DBG_ATTRIB_DATA = 0x10000000000,
            DBG_ATTRIB_METHOD = 0x20000000000,
            DBG_ATTRIB_PROPERTY = 0x40000000000,
            DBG_ATTRIB_CLASS = 0x80000000000,
            DBG_ATTRIB_BASECLASS = 0x100000000000,
            DBG_ATTRIB_INTERFACE = 0x200000000000,
            DBG_ATTRIB_INNERCLASS = 0x400000000000,
            DBG_ATTRIB_MOSTDERIVEDCLASS = 0x800000000000,
            DBG_ATTRIB_CHILD_ALL = (DBG_ATTRIB_DATA|DBG_ATTRIB_METHOD|DBG_ATTRIB_PROPERTY|DBG_ATTRIB_CLASS|DBG_ATTRIB_BASECLASS|DBG_ATTRIB_INTERFACE|DBG_ATTRIB_INNERCLASS|DBG_ATTRIB_MOSTDERIVEDCLASS),
            DBG_ATTRIB_MULTI_CUSTOM_VIEWERS = 0x1000000000000,
            DBG_ATTRIB_EVENT = 0x2000000000000,
            DBG_ATTRIB_VALUE_ERROR_THREAD_SLIP_REQUIRED = 0x4000000000000,
            DBG_ATTRIB_VALUE_ILINTERPRETER = 0x8000000000000
        }
        /// <summary>
        /// Local copy of the property-info request flags, including bits such as NOFUNCEVAL; values
        /// are cast to the SDK's enum_DEBUGPROP_INFO_FLAGS when passed to the debugger.
        /// </summary>
        [Flags]
        public enum enum_DEBUGPROP_INFO_FLAGS110 : int
        {
            DEBUGPROP110_INFO_ALL = -1,
            DEBUGPROP110_INFO_NONE = 0x0,
            DEBUGPROP110_INFO_FULLNAME = 0x1,
            DEBUGPROP110_INFO_NAME = 0x2,
            DEBUGPROP110_INFO_TYPE = 0x4,
            DEBUGPROP110_INFO_VALUE = 0x8,
            DEBUGPROP110_INFO_ATTRIB = 0x10,
            /// <summary>
            /// Equals NAME|TYPE|VALUE|ATTRIB, since 0x2+0x4+0x8+0x10 = 0x1E.
            /// </summary>
            DEBUGPROP110_INFO_STANDARD = 0x1E,
            DEBUGPROP110_INFO_PROP = 0x20,
            DEBUGPROP110_INFO_VALUE_AUTOEXPAND = 0x10000,
            DEBUGPROP110_INFO_NOFUNCEVAL = 0x20000,
            DEBUGPROP110_INFO_VALUE_RAW = 0x40000,
            DEBUGPROP110_INFO_VALUE_NO_TOSTRING = 0x80000,
            DEBUGPROP110_INFO_NO_NONPUBLIC_MEMBERS = 0x00100000,
            DEBUGPROP110_INFO_NOSIDEEFFECTS = 0x00200000,
            DEBUGPROP110_INFO_NO_IL_INTERPRETER = 0x00400000,
            DEBUGPROP110_INFO_ALLOW_FUNC_EVALS_EVEN_IF_NO_SIDE_EFFECTS = 0x00800000,
            DEBUGPROP110_INFO_ALLOW_THREADSLIPPING = 0x01000000,
            DEBUGPROP110_INFO_FORCE_REAL_FUNCEVAL = 0x02000000,
            DEBUGPROP110_INFO_ILINTERPRETER_BEING_USED = 0x04000000
        }


        /// <summary>
        /// Timeout passed to GetPropertyInfo; only the public constructor sets it, so properties
        /// built by the private constructor from enumerated child info keep zero.
        /// </summary>
        private readonly uint _timeoutMillisec;
        private readonly IDebugProperty3 _property;
        /// <summary>
        /// Cached snapshot of the property; not a readonly field, because the Value setter changes
        /// it in place after a write.
        /// </summary>
        private DEBUG_PROPERTY_INFO _propertyInfo;
        private string _memoryAddress;
        private readonly Guid _filterGuid = Guid.Empty;
        /// <summary>
        /// Fields requested for every top-level snapshot: 0x1E|0x20|0x10000 = 0x1003E. FULLNAME is
        /// left out and fetched on its own by InternalName.
        /// </summary>
        private const enum_DEBUGPROP_INFO_FLAGS110 _enumDebugPropInfoFlags = enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_NAME | enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_TYPE | enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_VALUE | enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_ATTRIB | enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_PROP| enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_VALUE_AUTOEXPAND;

        /// <summary>
        /// Any name that begins with "base {" collapses to "base", e.g. "base {Foo}" becomes
        /// "base"; all other names pass through unchanged.
        /// </summary>
        public static string ShortenIfBaseNode(string memberName)
        {
            return memberName.StartsWith("base {") ? "base" : memberName;
        }

        public bool HasLazyLoadMembers
        {
            get { return false; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Runs the chained constructor first, with info fetched using the standard flag set, and
        /// only then records the timeout.
        /// </summary>
        public VsSdkDebugProperty(IDebugProperty3 property, uint timeoutMillisec) : this(property, GetPropertyInfo(property, _enumDebugPropInfoFlags, timeoutMillisec))
        {
            _timeoutMillisec = timeoutMillisec;
        }

        /// <summary>
        /// Also used for children, whose info already comes from the enumerator, so no second
        /// GetPropertyInfo round trip is made. The memory address is resolved once here and cached.
        /// </summary>
        private VsSdkDebugProperty(IDebugProperty3 pProperty, DEBUG_PROPERTY_INFO propertyInfo)
        {
            _property = pProperty;
            _propertyInfo = propertyInfo;
            _memoryAddress = DetermineMemoryAddress();
        }

        /// <summary>
        /// Reads the full string buffer, not the possibly shortened display value. Only valid when
        /// the cached attributes carry DBG_ATTRIB_VALUE_RAW_STRING.
        /// </summary>
        public string GetRawString()
        {
            if(!_propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_VALUE_RAW_STRING))
                throw new InvalidOperationException("Attempting to retrieve the raw string of a value that does not support it.");
            uint charCount;
            _property.GetStringCharLength(out charCount);
            var ushorts = new ushort[charCount];
            uint fetchedCount;
            _property.GetStringChars(charCount, ushorts, out fetchedCount);

            // Each UTF-16 code unit becomes two bytes, e.g. 3 chars give 6 bytes, which
            // Encoding.Unicode (little-endian UTF-16) decodes back into a string.
            var asbytes = new byte[ushorts.Length*2];
            Buffer.BlockCopy(ushorts,0,asbytes,0,asbytes.Length);
            return Encoding.Unicode.GetString(asbytes);
        }

        /// <summary>
        /// Fills a one-element array through the COM call and returns its only entry; the HRESULT
        /// is not checked, so on failure the returned entry may have dwFields of zero, which
        /// HasError treats as an error.
        /// </summary>
        private static DEBUG_PROPERTY_INFO GetPropertyInfo(IDebugProperty3 debugProperty3, enum_DEBUGPROP_INFO_FLAGS110 flags, uint timeoutMillisec)
        {
            DEBUG_PROPERTY_INFO[] propertyInfo = new DEBUG_PROPERTY_INFO[1];
            debugProperty3.GetPropertyInfo((enum_DEBUGPROP_INFO_FLAGS)flags, GetDisplayRadix(), timeoutMillisec, null, 0, propertyInfo);
            return propertyInfo.First();
        }

        /// <summary>
        /// Follows the IDE's hex display setting, so values and child enumerations format numbers
        /// as the user currently sees them.
        /// </summary>
        public static uint GetDisplayRadix()
        {
            return VisualStudioServices.DteDebugger.HexDisplayMode ? Radix.Hex : Radix.Decimal;
        }

        /// <summary>
        /// Follows the IDE's hex input setting, so text assigned through Value is parsed in the
        /// radix the user types in.
        /// </summary>
        private static uint GetInputRadix()
        {
            return VisualStudioServices.DteDebugger.HexInputMode ? Radix.Hex : Radix.Decimal;
        }

        public string Value
        {
            get { return _propertyInfo.bstrValue; }
            // Writes through the debugger with a fixed timeout; the cached snapshot still holds
            // the value read before the write, so it is updated through IndicateEvalRequired.
            set
            {
                _property.SetValueAsString(value, GetInputRadix(), Consts.DEBUGGER_TIMEOUT_MILISEC);
                _propertyInfo.IndicateEvalRequired();
            }
        }

        public string Type
        {
            get { return _propertyInfo.bstrType; }
        }

        public string DisplayName
        {
            get
            {
                var name = _propertyInfo.bstrName;
                // Blank or whitespace names come back as null rather than empty.
                return !string.IsNullOrWhiteSpace(name) ? ShortenIfBaseNode(name) : null;
            }
        }

        public IDebugProperty3 GetPropertyObject()
        {
            return _property;
        }

        public string MakeObjectId()
        {
            // Creation goes through ObjectIDManufacturer; deletion below calls the debugger
            // directly and throws for a failing HRESULT.
            return ObjectIDManufacturer.MakeObjectID(_property);
        }

        public void DeleteObjectId()
        {
            Marshal.ThrowExceptionForHR(_property.DestroyObjectID());
        }

        public bool HasObjectId()
        {
            // Reflects the attributes at snapshot time, so an ID made or destroyed afterwards is
            // not seen here until a new instance is built.
            return _propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_OBJ_HAS_ID);
        }

        public bool CanHaveObjectId()
        {
            return _propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_OBJ_CAN_HAVE_ID);
        }

        /// <summary>
        /// Takes the text after the last opening brace and strips the braces, e.g. a value of "abc
        /// {42}" gives "42".
        /// </summary>
        public string GetObjectIdAsText()
        {
            var val = _propertyInfo.bstrValue;
            if (val == string.Empty)
                return string.Empty;

            return val.Substring(val.LastIndexOf("{", StringComparison.InvariantCulture)).TrimStart('{').TrimEnd('}');
        }

        public bool HasError
        {
            // dwFields of zero means the debugger filled in none of the requested fields, which
            // counts as an error even without the error flag.
            get { return _propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_VALUE_ERROR) || _propertyInfo.dwFields == 0; }
        }

        public bool HasThrownException
        {
            get
            {
                // Only error values are tested, by matching the value text against the localized
                // "threw an exception of type" format.
                return HasError && _propertyInfo.bstrValue.MatchesFormat(VisualStudioLocalizedStrings.ThrewAnExceptionOfType);
            }
        }

        public bool HasTimedOut
        {
            // True for the timeout flag or for any of three localized timeout messages in the
            // value text, covering debuggers that report a timeout only as text.
            get { return _propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_VALUE_TIMEOUT) || _propertyInfo.bstrValue == VisualStudioLocalizedStrings.FunctionEvaluationTimedOut || _propertyInfo.bstrValue == VisualStudioLocalizedStrings.PreviousFunctionEvaluationTimedOut|| _propertyInfo.bstrValue == VisualStudioLocalizedStrings.EvaluationTimedOutVS2015AndUp; }
        }

        public bool RequiresAllThreadsToRun
        {
            // Read through the local 64-bit enum, which declares the thread-slip flag by name.
            get { return ((enum_DBG_ATTRIB_FLAGS_100)_propertyInfo.dwAttrib).HasFlag(enum_DBG_ATTRIB_FLAGS_100.DBG_ATTRIB_VALUE_ERROR_THREAD_SLIP_REQUIRED); }
        }

        public bool HasDataMembers
        {
            get { return _propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_OBJ_IS_EXPANDABLE); }
        }

        public bool RepresentsStaticType
        {
            get { return _propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_CLASS); }
        }

        public bool RepresentsThrowingException
        {
            get { return HasThrownException; }
        }

        /// <summary>
        /// Not cached: each read makes a new GetPropertyInfo call asking only for FULLNAME, using
        /// the stored timeout.
        /// </summary>
        public string InternalName
        {
            get
            {
                var fullNamePropertyInfo = GetPropertyInfo(_property,
                    enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_FULLNAME, _timeoutMillisec);
                return fullNamePropertyInfo.bstrFullName;
            }
        }

        /// <summary>
        /// Diagnostic text; casting to the local flag enums lets ToString print the set bits by
        /// name.
        /// </summary>
        public string PrintFlags()
        {
            var flags = (enum_DBG_ATTRIB_FLAGS_100)_propertyInfo.dwAttrib;
            var fields = (enum_DEBUGPROP_INFO_FLAGS110)_propertyInfo.dwFields;
            return $"_propertyInfo.dwAttrib: {flags}, _propertyInfo.dwFields: {fields}";
        }

        /// <summary>
        /// Gives an empty collection when the value is not expandable (unless the caller forces it)
        /// or when evaluation needs thread slipping. Otherwise the enumerating collection is
        /// wrapped in FaultTolerantExpressionsCollection, using pProperty from the snapshot, and
        /// the 2013 workaround is chosen for major version 12 and up.
        /// </summary>
        public IExpressionsCollection GetDataMembersCollection(bool getEvenIfNotExpandable = false)
        {
            var flags = (enum_DBG_ATTRIB_FLAGS_100)_propertyInfo.dwAttrib;
            if (!getEvenIfNotExpandable && !flags.HasFlag(enum_DBG_ATTRIB_FLAGS_100.DBG_ATTRIB_OBJ_IS_EXPANDABLE))
                return EmptyExpressionsCollection.Instance;
            if (flags.HasFlag(enum_DBG_ATTRIB_FLAGS_100.DBG_ATTRIB_VALUE_ERROR_THREAD_SLIP_REQUIRED))
                return EmptyExpressionsCollection.Instance;
            return new FaultTolerantExpressionsCollection(
                VisualStudioServices.GetVisualStudioVersion().Major >= 12 ? new VsSDKExpressionsCollection2013Workaround((IDebugProperty3)_propertyInfo.pProperty, _propertyInfo, _filterGuid) : new VsSDKExpressionsCollection((IDebugProperty3)_propertyInfo.pProperty, _propertyInfo));
        }

        public Image GetGlyph()
        {
            // Resolves the glyph provider from the component model on each call and maps the
            // cached attribute flags to an image.
            return VisualStudioServices.ComponentModel.GetService<Glyph.IGlyphProvider>().GetGlyph(_propertyInfo.dwAttrib);
        }

        public string GetMemoryAddress()
        {
            return _memoryAddress;
        }

        /// <summary>
        /// Called once from the constructor; any exception, or a property without a memory context,
        /// yields null so construction does not fail on it.
        /// </summary>
        private string DetermineMemoryAddress()
        {
            try
            {
                IDebugMemoryContext2 memoryContext;
                _property.GetMemoryContext(out memoryContext);
                if (memoryContext == null)
                    return null;
                CONTEXT_INFO[] contextInfo=new CONTEXT_INFO[1];
                // Asks only for the address field, so bstrAddress is the only CONTEXT_INFO member
                // read.
                memoryContext.GetInfo(enum_CONTEXT_INFO_FIELDS.CIF_ADDRESS, contextInfo);
                return contextInfo[0].bstrAddress;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Error values offer no visualizers; otherwise custom viewers come first, then the text
        /// visualizers.
        /// </summary>
        public IEnumerable<DebuggerVisualization> GetVisualizerInfos()
        {
            if (_propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_VALUE_ERROR))
                return Enumerable.Empty<DebuggerVisualization>();

            return GetCustomVisualizers().Concat(GetTextVisualizers());
        }

        /// <summary>
        /// Iterator: only raw-string values produce entries, one per hardcoded text visualizer,
        /// created when the sequence is enumerated.
        /// </summary>
        private IEnumerable<DebuggerVisualization> GetTextVisualizers()
        {
            if (_propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_VALUE_RAW_STRING))
            {
                foreach (var info in TextVisualizers.GetTextVisualizersHardcodedData())
                {
                    yield return new VSDebugVisualizer(info.ID, info.Name, _propertyInfo);
                }
            }
        }

        private IEnumerable<DebuggerVisualization> GetCustomVisualizers()
        {
            // Either the multi-viewer or the single custom-viewer flag is enough to query the
            // viewer list.
            if (!_propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_MULTI_CUSTOM_VIEWERS) && 
                !_propertyInfo.dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_VALUE_CUSTOM_VIEWER))
            {
                return Enumerable.Empty<DebuggerVisualization>();
            }

            uint visualizerCount;
            // A failing count or list call yields no visualizers instead of throwing.
            if (HResult.Failed(_property.GetCustomViewerCount(out visualizerCount)))
                return Enumerable.Empty<DebuggerVisualization>();

            var customViewers = new DEBUG_CUSTOM_VIEWER[visualizerCount];

            uint fetched;
            if (HResult.Failed(_property.GetCustomViewerList(0, visualizerCount, customViewers, out fetched)))
                return Enumerable.Empty<DebuggerVisualization>();

            // Each viewer's ID and menu name become a VSDebugVisualizer tied to this property's
            // snapshot.
            return customViewers.Select(viewer => new VSDebugVisualizer(viewer.dwID, viewer.bstrMenuName, _propertyInfo));
        }


        /// <summary>
        /// Collection used for Visual Studio major version 12 and up. It asks for names without
        /// function evaluation, and on the first item fetch may first fetch item 0 when the
        /// requested item is last or is followed by a special member.
        /// </summary>
        class VsSDKExpressionsCollection2013Workaround : VsSDKExpressionsCollection
        {
            /// <summary>
            /// Set after the first fetch, so the extra fetch of item 0 happens at most once per
            /// collection.
            /// </summary>
            private bool _nonLastItemFetched;

            public VsSDKExpressionsCollection2013Workaround(IDebugProperty3 property, DEBUG_PROPERTY_INFO parent) : base(property, parent)
            {
            }

            /// <summary>
            /// The guid constructor chains to the base constructor without the guid, so the base
            /// class keeps Guid.Empty as its filter.
            /// </summary>
            private Guid _filterGuid = Guid.Empty;
            public VsSDKExpressionsCollection2013Workaround(IDebugProperty3 property, DEBUG_PROPERTY_INFO parent, Guid filterGuid) : this(property, parent)
            {
                _filterGuid = filterGuid;
            }

            protected override enum_DEBUGPROP_INFO_FLAGS GetNamesOnlyFlags()
            {
                // NAME|NOFUNCEVAL = 0x20002, so listing member names does not run function
                // evaluations.
                return (enum_DEBUGPROP_INFO_FLAGS)(enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_NAME | enum_DEBUGPROP_INFO_FLAGS110.DEBUGPROP110_INFO_NOFUNCEVAL);
            }

            public override IVsDebugPropertyAbstraction GetExpressionByIndex(int index)
            {
                // The extra fetch needs names already loaded, a first fetch, and an index that is
                // last or followed by a special member. Example: with Count 4 and names loaded, a
                // first request for index 3 fetches index 0 and then index 3.
                if (_memberNames.IsValueCreated &&
                    (index == Count - 1 ||
                     GetMemberNames().Length > index + 1 && DebugNodeClassifier.GetSpecialMemberType(GetMemberNames()[index + 1])!=SpecialNodeType.NotSpecial) &&
                    !_nonLastItemFetched)
                {
                    base.GetExpressionByIndex(0);
                }
                _nonLastItemFetched = true;
                return base.GetExpressionByIndex(index);
            }

            public override string[] GetMemberNames()
            {
                // A single child is named from its fetched property; GetExpressionByIndex(0) does
                // not call back into GetMemberNames here, because index 0 equals Count - 1 and
                // short-circuits the check. The name can be null when the child's name is blank.
                if (Count == 1)
                    return new[] {GetExpressionByIndex(0).DisplayName};
                return base.GetMemberNames();
            }
        }

        /// <summary>
        /// Lists a property's children. One shared enumerator, requesting full info, serves Count
        /// and the fetch methods. Each name lookup opens a fresh enumerator that asks for names
        /// only.
        /// </summary>
        class VsSDKExpressionsCollection : IExpressionsCollection, IFetchExpressionsCollectionRange
        {
            private readonly IDebugProperty3 _property;
            private readonly DEBUG_PROPERTY_INFO _parent;
            /// <summary>
            /// Created on first use; it is a positioned cursor, so each user resets it before
            /// skipping and reading.
            /// </summary>
            private readonly Lazy<IEnumDebugPropertyInfo2Wrapper> _childEnumerator;
            /// <summary>
            /// Protected so the workaround subclass can check whether names were already loaded
            /// without loading them.
            /// </summary>
            protected readonly Lazy<string[]> _memberNames;
            private int? _count;
            private readonly Guid _filterGuid = Guid.Empty;

            public VsSDKExpressionsCollection(IDebugProperty3 property, DEBUG_PROPERTY_INFO parent)
            {
                _property = property;
                _parent = parent;
                _childEnumerator =
                    new Lazy<IEnumDebugPropertyInfo2Wrapper>(
                        () => GetChildEnumerator(enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_TYPE | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_VALUE | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_NAME | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_ATTRIB | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_PROP | enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_VALUE_AUTOEXPAND, _filterGuid));
                _memberNames = new Lazy<string[]>(GetMemberNamesInternal);
            }

            public VsSDKExpressionsCollection(IDebugProperty3 property, DEBUG_PROPERTY_INFO parent, Guid filterGuid) : this(property, parent)
            {
                _filterGuid = filterGuid;
            }

            public virtual string[] GetMemberNames()
            {
                return _memberNames.Value;
            }

            /// <summary>
            /// True when the localized "Raw View" name is among the last five members.
            /// </summary>
            public bool IsGeneratedViaTypeProxy()
            {
                return GetSpecialMembersAtTheEnd().Contains(VisualStudioLocalizedStrings.RawView);
            }

            private string[] GetSpecialMembersAtTheEnd()
            {
                // Opens its own enumerator on every call, so the shared cursor is not moved.
                var childEnumerator = GetChildEnumerator(GetNamesOnlyFlags(), _filterGuid);
                uint celt;
                childEnumerator.GetCount(out celt);
                if (celt == 0)
                    return new string[0];
                //Skip most of the elements since we really only need to look at the last 5 elements in order 
                //to find out if this instance has the stamp of an <ExpandType>Synthetic</ExpandType> processed instance.
                if (celt > 5)
                    childEnumerator.Skip(celt - 5);
                // At most five names are read; e.g. with 12 children, 7 are skipped and names 8
                // through 12 are returned.
                return GetMemberNamesFromEnumerator(Math.Min(5, celt), childEnumerator);
            }

            /// <summary>
            /// Loaded once through _memberNames; an empty child list gives an empty array without
            /// calling Next.
            /// </summary>
            private string[] GetMemberNamesInternal()
            {
                var flags = GetNamesOnlyFlags();
                var childEnumerator = GetChildEnumerator(flags, _filterGuid);
                uint count;
                childEnumerator.GetCount(out count);
                if (count == 0)
                    return new string[0];
                return GetMemberNamesFromEnumerator(count, childEnumerator);
            }

            protected virtual enum_DEBUGPROP_INFO_FLAGS GetNamesOnlyFlags()
            {
                return enum_DEBUGPROP_INFO_FLAGS.DEBUGPROP_INFO_NAME;
            }

            /// <summary>
            /// The result array has membersToFetch entries in enumerator order, each passed through
            /// ShortenIfBaseNode.
            /// </summary>
            private static string[] GetMemberNamesFromEnumerator(uint membersToFetch, IEnumDebugPropertyInfo2Wrapper childEnumerator)
            {
                var propertyInfos = new DEBUG_PROPERTY_INFO[membersToFetch];
                uint fetchedCount;
                childEnumerator.Next(membersToFetch, propertyInfos, out fetchedCount);

                var memberNames = new string[propertyInfos.Length];
                for (int j = 0; j < propertyInfos.Length; j++)
                {
                    memberNames[j] = ShortenIfBaseNode(propertyInfos[j].bstrName);
                }
                return memberNames;
            }

            /// <summary>
            /// Resets the shared cursor, skips to start and reads length items. Example: with 10
            /// children, start 8 and length 3 gives 11 &gt; 10 and throws.
            /// </summary>
            public IVsDebugPropertyAbstraction[] GetExpressionsRange(int start, uint length)
            {
                try
                {
                    var childEnumerator = _childEnumerator.Value;
                    var propertyInfos = new DEBUG_PROPERTY_INFO[length];
                    if (childEnumerator != null)
                    {
                        childEnumerator.Reset();
                        uint count;
                        childEnumerator.GetCount(out count);
                        if (start + length > count)
                            throw new ArgumentOutOfRangeException("start");
                        childEnumerator.Skip((uint) start);
                        uint fetched;
                        childEnumerator.Next(length, propertyInfos, out fetched);
                        // The wrapper throws only for failing HRESULTs, so a short read that
                        // returns a success code is caught by comparing the fetched count.
                        if (fetched != length)
                            throw new InvalidOperationException();
                    }
                    // If the enumerator is null, every entry stays default with no pProperty and
                    // becomes the shared error instance.
                    return propertyInfos.Select(CreateDebugProperty).ToArray();
                }
                catch (COMException e)
                {
                    Logger.SolvaVex.Warn("Failed to obtain a value from debug property", e);
                    return new[]{new ErrorDebugProperty(VisualStudioLocalizedStrings.PreviousFunctionEvaluationTimedOut)};
                }
            }

            /// <summary>
            /// Same reset, skip and read steps as the range fetch, for a single item; COM failures
            /// give an error property carrying the timeout text.
            /// </summary>
            public virtual IVsDebugPropertyAbstraction GetExpressionByIndex(int index)
            {
                try
                {
                    var childEnumerator = _childEnumerator.Value;
                    var propertyInfos = new DEBUG_PROPERTY_INFO[1];
                    if (childEnumerator != null)
                    {
                        childEnumerator.Reset();
                        uint count;
                        childEnumerator.GetCount(out count);
                        if (index > count)
                            throw new ArgumentOutOfRangeException("index");
                        childEnumerator.Skip((uint) index);
                        uint fetched;
                        childEnumerator.Next(1, propertyInfos, out fetched);
                    }
                    return CreateDebugProperty(propertyInfos[0]);
                }
                catch (COMException e)
                {
                    Logger.SolvaVex.Warn("Failed to obtain a value from debug property", e);
                    return new ErrorDebugProperty(VisualStudioLocalizedStrings.PreviousFunctionEvaluationTimedOut);
                }
            }

            /// <summary>
            /// An entry without pProperty maps to the shared error instance; otherwise the
            /// enumerated info becomes the child's cached snapshot.
            /// </summary>
            private static IVsDebugPropertyAbstraction CreateDebugProperty(
                DEBUG_PROPERTY_INFO debugPropertyInfo)
            {
                if (debugPropertyInfo.pProperty != null)
                    return new VsSdkDebugProperty((IDebugProperty3)debugPropertyInfo.pProperty, debugPropertyInfo);
                return ErrorDebugProperty.Instance;
            }

            private IEnumDebugPropertyInfo2Wrapper GetChildEnumerator(enum_DEBUGPROP_INFO_FLAGS requestedProperties, Guid guid)
            {
                IEnumDebugPropertyInfo2 pEnum;
                // Enumerates all child kinds with the current display radix and a fixed timeout; a
                // failing HRESULT is thrown as an exception.
                Marshal.ThrowExceptionForHR(_property.EnumChildren(requestedProperties, GetDisplayRadix(), ref guid, enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_CHILD_ALL, null, Consts.DEBUGGER_TIMEOUT_MILISEC, out pEnum));
                // ReSharper disable once SuspiciousTypeConversion.Global
                return new IEnumDebugPropertyInfo2Wrapper(pEnum);
            }

            /// <summary>
            /// Computed on first read and then cached, including a zero produced by a failure.
            /// </summary>
            public int Count
            {
                get
                {
                    if (!_count.HasValue)
                        _count = GetCount();
                    return _count.Value;
                }
            }

            /// <summary>
            /// Any exception while counting is logged with the parent's name, value and flags, and
            /// reported as zero children.
            /// </summary>
            private int GetCount()
            {
                try
                {
                    // ReSharper disable once PossibleNullReferenceException
                    _childEnumerator.Value.Reset();
                    uint count;
                    _childEnumerator.Value.GetCount(out count);
                    return (int) count;
                }
                catch (Exception e)
                {
                    Logger.SolvaVex.InfoFormat(
                        "Exception occurred while retrieving DataMembers count in member.Name: '{0}'\nValue: '{1}'\nAttrib: '{2}'\nFields: '{3}'\nException was: {4}.",
                        _parent.bstrFullName, _parent.bstrValue, _parent.dwAttrib, _parent.dwFields, e);
                    return 0;
                }
            }

            /// <summary>
            /// Turns each failing HRESULT from the COM enumerator into an exception, so callers
            /// need no HRESULT checks; success codes, including short reads, pass through.
            /// </summary>
            private class IEnumDebugPropertyInfo2Wrapper
            {
                private IEnumDebugPropertyInfo2 _inner;

                public IEnumDebugPropertyInfo2Wrapper(IEnumDebugPropertyInfo2 inner)
                {
                    _inner = inner;
                }

                public void Next(uint celt, DEBUG_PROPERTY_INFO[] rgelt, out uint pceltFetched)
                {
                    Marshal.ThrowExceptionForHR(_inner.Next(celt, rgelt, out pceltFetched));
                }

                public void Skip(uint celt)
                {
                    Marshal.ThrowExceptionForHR(_inner.Skip(celt));
                }

                public void Reset()
                {
                    Marshal.ThrowExceptionForHR(_inner.Reset());
                }

                public void Clone(out IEnumDebugPropertyInfo2 ppEnum)
                {
                    Marshal.ThrowExceptionForHR(_inner.Clone(out ppEnum));
                }

                public void GetCount(out uint pcelt)
                {
                    Marshal.ThrowExceptionForHR(_inner.GetCount(out pcelt));
                }
            }
        }

        /// <summary>
        /// Answers every query with an error state and no members, visualizers, glyph or address.
        /// The shared Instance has empty text; other instances carry a message returned as Value.
        /// </summary>
        internal class ErrorDebugProperty : IVsDebugPropertyAbstraction, ISupportsObjectId, ISupportsVisualizers
        {
            public static readonly IVsDebugPropertyAbstraction Instance = new ErrorDebugProperty();

            private readonly string _errorText;

            public ErrorDebugProperty(string errorText = "")
            {
                _errorText = errorText;
            }

            #region Implementation of IVsDebugPropertyAbstraction

            public bool HasLazyLoadMembers
            {
                get { return false; }
                set { throw new NotSupportedException(); }
            }

            /// <summary>
            /// Object IDs cannot be made here; deleting is a no-op and both ID checks report false.
            /// </summary>
            public string MakeObjectId()
            {
                throw new NotSupportedException();
            }

            public void DeleteObjectId()
            {
            }

            public bool HasObjectId()
            {
                return false;
            }

            public bool CanHaveObjectId()
            {
                return false;
            }

            public string GetObjectIdAsText()
            {
                return null;
            }

            public IEnumerable<DebuggerVisualization> GetVisualizerInfos()
            {
                return Enumerable.Empty<DebuggerVisualization>();
            }

            public string DisplayName
            {
                get { return String.Empty; }
            }

            public string Value
            {
                get { return _errorText; }
                // Writes are ignored, so the error text cannot change.
                set { }
            }

            public string Type
            {
                get { return String.Empty; }
            }

            public bool HasError
            {
                get { return true; }
            }

            public bool HasTimedOut
            {
                get { return false; }
            }

            public bool RequiresAllThreadsToRun
            {
                get { return false; }
            }

            public bool HasDataMembers
            {
                get { return false; }
            }

            public bool RepresentsStaticType
            {
                get { return false; }
            }

            public bool RepresentsThrowingException
            {
                get { return false; }
            }

            public string InternalName
            {
                // Equals DisplayName, which is always empty.
                get { return DisplayName; }
            }

            public IExpressionsCollection GetDataMembersCollection(bool getEvenIfNotExpandable = false)
            {
                return EmptyExpressionsCollection.Instance;
            }

            public Image GetGlyph()
            {
                return null;
            }

            public string GetMemoryAddress()
            {
                return null;
            }

            public string GetRawString()
            {
                throw new NotSupportedException();
            }

            #endregion
        }
    }
}
