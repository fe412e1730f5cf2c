/*
 * Rewrites a compiled assembly for analysis. Weave reads it without symbols and clears the
 * parameters of method "<>m0" on type "<>x". It then runs ModuleWeaver over the main module, adds
 * one access-check attribute for each assembly reference and writes a new file, which it can
 * verify. The other helpers edit the same "<>x"/"<>m0" pair or clone and flatten module types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using DebuggerShared.Extension_Methods;
using Mono.Cecil;
using Mono.Cecil.Rocks;
using SolvaVex.Infrastructure.Common;
using StaticProxy.Fody;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    class GraphBuilderModuleWeaver
    {
        public string Weave(string assemblyPath, bool skipVerify = true)
        {
            string resultPath = Path.ChangeExtension(assemblyPath, null) + $"_Transformed_{DateTime.Now.ToFileTime()}" + Path.GetExtension(assemblyPath);
            // The resolver gets the input path and the path of the assembly that contains this
            // class.
            SolvaVexAssemblyResolver assemblyResolver = new SolvaVexAssemblyResolver(assemblyPath, new List<string>() { Consts.GetAssemblyPathByType(GetType()) });
            var readerParameters = new ReaderParameters { AssemblyResolver = assemblyResolver, ReadSymbols = false };

            var assemblyDefinition = AssemblyDefinition.ReadAssembly(assemblyPath, readerParameters);
            ModuleWeaver moduleWeaver = new ModuleWeaver();
            moduleWeaver.ModuleDefinition = assemblyDefinition.MainModule;
            moduleWeaver.AssemblyResolver = assemblyResolver;

            // This must run before Execute, so the weaver sees "<>m0" with no parameters; GetType
            // returns null if "<>x" is absent, and First throws if "<>m0" is absent.
            RemoveParametersFromMainMethod(assemblyDefinition.MainModule);

            moduleWeaver.Execute();
            // Running this after Execute means the attributes cover the reference list as it
            // stands after weaving.
            AddIgnoreAccessChecksAttribute(assemblyDefinition);

            var writerParameters = new WriterParameters { WriteSymbols = false };
            assemblyDefinition.Write(resultPath, writerParameters);
            assemblyDefinition.Dispose();
            // Verification is skipped by default.
            if (!skipVerify)
            {
                PEVerifier.PEVerify(resultPath);
            }

            return resultPath;
        }

        /// <summary>
        /// Skips "&lt;Module&gt;" and everything nested in it. It clears the generic parameters of
        /// every other type except "&lt;&gt;x", but still descends into the nested types of
        /// "&lt;&gt;x".
        /// </summary>
        private void RemoveGenericTypeDefinitaionFromNestedTypes(IEnumerable<TypeDefinition> types)
        {
            foreach (TypeDefinition innerType in types)
            {
                if (innerType.Name == "<Module>")
                    continue;

                if (innerType.Name != "<>x")
                {
                    RemoveGenericTypeDefinitaion(innerType);
                }

                RemoveGenericTypeDefinitaionFromNestedTypes(innerType.NestedTypes);
            }
        }

        private void RemoveGenericTypeDefinitaion(TypeDefinition type)
        {
            type.GenericParameters.Clear();
        }

        private void RemoveGenericTypeDefinitaionFromNestedTypes(ModuleDefinition module)
        {
            // CloneTypes flattens the tree into one list: each nested type of "<>x" is added as a
            // top-level type, and a cloned type takes its own nested types along.
            List<TypeDefinition> clonedTypes = new List<TypeDefinition>();
            CloneTypes(module.Types, clonedTypes);
            module.Types.Clear();
            clonedTypes.ForEach(type =>
            {
                // A name such as "Foo_Cloned" becomes "Foo".
                if (type.Name.EndsWith("_Cloned"))
                    type.Name = type.Name.Substring(0, type.Name.Length - "_Cloned".Length);
                // A nested type made top-level is public if it was nested public, and internal otherwise.
                if (type.IsNested)
                    type.Attributes = (type.Attributes & ~TypeAttributes.VisibilityMask) | (type.IsNestedPublic ? TypeAttributes.Public : TypeAttributes.NotPublic);
            });
            clonedTypes.ForEach(type => module.Types.Add(type));
        }

        private static void CloneTypes(IEnumerable<TypeDefinition> types, List<TypeDefinition> clonedTypes)
        {
            foreach (TypeDefinition type in types)
            {
                if (type.Name == "<>x")
                {
                    clonedTypes.Add(type);
                }
                else if (type.Name == "<Module>")
                {
                    clonedTypes.Add(type);
                    continue;
                }
                else
                {
                    clonedTypes.Add(type.CloneType());
                }
                CloneTypes(type.NestedTypes, clonedTypes);
                if (type.Name == "<>x")
                    type.NestedTypes.Clear();
            }
        }

        private void AddGenericTypeParameter(ModuleDefinition mainModule) =>
            mainModule.GetType("<>x").Methods.First(m => m.Name == "<>m0").Parameters.Add(
                new ParameterDefinition(mainModule.Import(typeof(Type[])))
            );

        private void RemoveParametersFromMainMethod(ModuleDefinition mainModule) =>
            mainModule.GetType("<>x").Methods.First(m => m.Name == "<>m0").Parameters.Clear();

        private void RemoveCompilerGeneratedTypeParameterFromMainMethod(ModuleDefinition mainModule)
        {
            var mainMethod = mainModule.GetType("<>x").Methods.First(m => m.Name == "<>m0");
            for (int i = 0; i < mainMethod.Parameters.Count; i++)
            {
                // The index steps back after each removal so the parameter that moves into slot i
                // is still checked; for example, in [a, <b, <c], both <b and <c are removed.
                if (mainMethod.Parameters[i].ParameterType.Name.StartsWith("<"))
                {
                    mainMethod.Parameters.RemoveAt(i--);
                }
            }
        }


        void AddIgnoreAccessChecksAttribute(AssemblyDefinition assembly)
        {
            var constructor = IgnoresAccessChecksToAttributeProvider
                .Add(assembly.MainModule)
                .GetConstructors()
                .First();

            var attributeConstructor = assembly.MainModule.Import(constructor);

            foreach (var reference in assembly.MainModule.AssemblyReferences)
            {
                // For each reference, the attribute takes that reference's simple name as its
                // string argument; for example, two references produce two attributes.
                var attributeInstance = new CustomAttribute(attributeConstructor);
                attributeInstance.ConstructorArguments.Add(
                    new CustomAttributeArgument(
                        assembly.MainModule.TypeSystem.String,
                        reference.Name));
                assembly.CustomAttributes.Add(attributeInstance);
            }
        }

        private static FieldDefinition AddPrivateStaticField(TypeDefinition typeToProxy, TypeReference typeOfField)
        {
            // The field is named after the type; for example, a reference named "Random" produces
            // a private static field "Random".
            FieldDefinition fieldToAdd = new FieldDefinition(typeOfField.Name, FieldAttributes.Private | FieldAttributes.Static, typeOfField);
            typeToProxy.Fields.Add(fieldToAdd);
            return fieldToAdd;
        }
    }
}
