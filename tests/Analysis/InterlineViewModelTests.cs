using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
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
        [Fact]
        public void Each_inter_line_factory_makes_an_IInterlineViewModel()
        {
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(AppDomain.CurrentDomain.BaseDirectory);
            resolver.AddSearchDirectory(XamlViewCheck.ReferenceAssembliesDirectory());
            resolver.AddSearchDirectory(Path.Combine(XamlViewCheck.ReferenceAssembliesDirectory(), "Facades"));
            using (var module = ModuleDefinition.ReadModule(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebuggerShared.dll"), new ReaderParameters { AssemblyResolver = resolver }))
            {
                var made = module.GetTypes()
                    .Where(t => !t.IsAbstract && SelfAndBases(t).Any(b => b.FullName == "DebuggerShared.Hud.Implementation.Identifier.InterlineAnnotationAdornmentFactory")
                                && t.CustomAttributes.Any(a => a.AttributeType.FullName == "System.ComponentModel.Composition.ExportAttribute"))
                    .ToDictionary(t => t.Name, t => ViewModelType(t.Methods.Single(m => m.Name == "CreateViewModel")));

                Assert.Contains("FluentExpressionPartAdornmentFactory", made.Keys);
                Assert.Empty(made.Where(f => f.Value == null || !SelfAndBases(f.Value).Any(t => t.Resolve().Interfaces.Any(i => i.InterfaceType.FullName == "DebuggerShared.Hud.InterLine.IInterlineViewModel")))
                    .Select(f => f.Key + " makes " + f.Value));
            }
        }

        /// <summary>
        /// A tagger provider keys one layer of inter-line boxes per view, and a visualization clears the boxes of its
        /// provider's layer: two inter-line visualizations MEF builds with one provider would clear each other's boxes.
        /// </summary>
        [Fact]
        public void Each_inter_line_visualization_has_a_tagger_provider_of_its_own()
        {
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(AppDomain.CurrentDomain.BaseDirectory);
            resolver.AddSearchDirectory(XamlViewCheck.ReferenceAssembliesDirectory());
            using (var module = ModuleDefinition.ReadModule(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebuggerShared.dll"), new ReaderParameters { AssemblyResolver = resolver }))
            {
                var providers = from t in module.GetTypes()
                                where !t.IsAbstract && SelfAndBases(t).Any(b => b.FullName == "DebuggerShared.Hud.InterLine.InterlineVisualization")
                                from ctor in t.Methods.Where(m => m.IsConstructor && m.CustomAttributes.Any(a => a.AttributeType.Name == "ImportingConstructorAttribute"))
                                from p in ctor.Parameters
                                where SelfAndBases(p.ParameterType).Any(b => b.FullName == "DebuggerShared.Hud.InterLine.InterLineHudTaggerProvider")
                                group t.Name by p.ParameterType.FullName;

                Assert.Contains("DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition.ExceptionPrecorgnitionTaggerProvider", providers.Select(g => g.Key));
                Assert.Empty(providers.Where(g => g.Count() > 1).Select(g => g.Key + " is given to " + string.Join(", ", g)));
            }
        }

        /// <summary>The type of the last value of its return type CreateViewModel makes (newobj) or gets from a call (a generic one's type argument where it returns it).</summary>
        private static TypeReference ViewModelType(MethodDefinition createViewModel)
        {
            TypeReference made = null;
            foreach (var instruction in createViewModel.Body.Instructions)
            {
                if (!(instruction.Operand is MethodReference method)) continue;
                var type = instruction.OpCode == OpCodes.Newobj ? method.DeclaringType
                    : method is GenericInstanceMethod generic && method.ReturnType is GenericParameter parameter && parameter.Type == GenericParameterType.Method
                        ? generic.GenericArguments[parameter.Position] : method.ReturnType;
                if (!(type is GenericParameter) && SelfAndBases(type).Any(t => t.FullName == createViewModel.ReturnType.FullName)) made = type;
            }
            return made;
        }

        private static IEnumerable<TypeReference> SelfAndBases(TypeReference type)
        {
            for (var t = type; t != null; t = t.Resolve()?.BaseType) yield return t;
        }
    }
}
