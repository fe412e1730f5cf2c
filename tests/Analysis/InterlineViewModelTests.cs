using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using Tests.Views;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// InterLineAdornmentManager sizes every inter-line box through its view model as an IInterlineViewModel: each
    /// inter-line adornment factory MEF composes (the exported InterlineAnnotationAdornmentFactory classes) must make
    /// one. The view model a factory makes is read from its CreateViewModel's code (the last view model it makes or
    /// gets), through metadata, since making them reaches Visual Studio and their types hold WPF types mono can't load.
    /// </summary>
    public class InterlineViewModelTests
    {
        private static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        private const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        [Fact]
        public void Each_inter_line_factory_makes_an_IInterlineViewModel()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebuggerShared.dll");
            var refDir = XamlViewCheck.ReferenceAssembliesDirectory();
            var paths = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").ToDictionary(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase);
            foreach (var dll in Directory.GetFiles(refDir, "*.dll").Concat(Directory.GetFiles(Path.Combine(refDir, "Facades"), "*.dll")))
                if (!paths.ContainsKey(Path.GetFileNameWithoutExtension(dll))) paths[Path.GetFileNameWithoutExtension(dll)] = dll;

            using (var context = new MetadataLoadContext(new PathAssemblyResolver(paths.Values), "mscorlib"))
            using (var pe = new PEReader(File.OpenRead(path)))
            {
                var assembly = context.LoadFromAssemblyPath(path);
                var types = LoadableTypes(assembly).ToList();
                var factory = assembly.GetType("DebuggerShared.Hud.Implementation.Identifier.InterlineAnnotationAdornmentFactory", true);
                var interline = assembly.GetType("DebuggerShared.Hud.InterLine.IInterlineViewModel", true);
                var code = new Code(pe.GetMetadataReader(), types);

                var made = types.Where(t => !t.IsAbstract && Safe(() => t.IsSubclassOf(factory))
                                            && t.GetCustomAttributesData().Any(a => a.Constructor.DeclaringType.FullName == "System.ComponentModel.Composition.ExportAttribute"))
                    .ToDictionary(t => t.Name, t => code.ViewModelType((MethodInfo)t.GetMethod("CreateViewModel", Declared)));

                Assert.Contains("FluentExpressionPartAdornmentFactory", made.Keys);
                Assert.Empty(made.Where(f => f.Value == null || !interline.IsAssignableFrom(f.Value)).Select(f => f.Key + " makes " + f.Value));
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static bool Safe(Func<bool> test)
        {
            try { return test(); }
            catch (FileNotFoundException) { return false; }
        }

        /// <summary>The assembly's methods by metadata token, and generic methods of its own instantiated with its own types.</summary>
        private class Code
        {
            private readonly MetadataReader _reader;
            private readonly Dictionary<int, Type> _types;
            private readonly Dictionary<int, MethodBase> _methods;

            public Code(MetadataReader reader, List<Type> types)
            {
                _reader = reader;
                _types = types.ToDictionary(t => t.MetadataToken);
                _methods = types.SelectMany(t => t.GetMethods(Declared).Cast<MethodBase>().Concat(t.GetConstructors(Declared))).ToDictionary(m => m.MetadataToken);
            }

            /// <summary>The type of the last value CreateViewModel makes (newobj) or gets from a call that is of its return type.</summary>
            public Type ViewModelType(MethodInfo createViewModel)
            {
                var il = createViewModel.GetMethodBody().GetILAsByteArray();
                Type made = null;
                for (var i = 0; i < il.Length;)
                {
                    var code = OpCodesByValue[il[i] == 0xFE ? unchecked((short)(0xFE00 | il[i + 1])) : il[i]];
                    i += code.Size;
                    if (code.OperandType == OperandType.InlineMethod)
                    {
                        var method = Method(BitConverter.ToInt32(il, i));
                        var type = code == OpCodes.Newobj ? method?.DeclaringType : (method as MethodInfo)?.ReturnType;
                        if (type != null && createViewModel.ReturnType.IsAssignableFrom(type)) made = type;
                    }
                    i += OperandSize(code.OperandType, il, i);
                }
                return made;
            }

            /// <summary>A method of the assembly, or one of its generic methods instantiated with its own types; else null.</summary>
            private MethodBase Method(int token)
            {
                if (_methods.TryGetValue(token, out var method)) return method;
                if ((token >> 24) != 0x2B) return null; // MethodSpec
                var spec = _reader.GetMethodSpecification(MetadataTokens.MethodSpecificationHandle(token & 0xFFFFFF));
                if (!_methods.TryGetValue(MetadataTokens.GetToken(spec.Method), out method)) return null;
                var blob = _reader.GetBlobReader(spec.Signature);
                blob.ReadSignatureHeader();
                var arguments = new Type[blob.ReadCompressedInteger()];
                for (var a = 0; a < arguments.Length; a++)
                    if (blob.ReadSignatureTypeCode() != SignatureTypeCode.TypeHandle || !_types.TryGetValue(MetadataTokens.GetToken(blob.ReadTypeHandle()), out arguments[a]))
                        return null;
                return ((MethodInfo)method).MakeGenericMethod(arguments);
            }
        }

        private static int OperandSize(OperandType operand, byte[] il, int at)
        {
            switch (operand)
            {
                case OperandType.InlineNone: return 0;
                case OperandType.ShortInlineBrTarget:
                case OperandType.ShortInlineI:
                case OperandType.ShortInlineVar: return 1;
                case OperandType.InlineVar: return 2;
                case OperandType.InlineI8:
                case OperandType.InlineR: return 8;
                case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, at);
                default: return 4;
            }
        }
    }
}
