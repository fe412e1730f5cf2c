/*
 * Builds a public attribute class named IgnoresAccessChecksToAttribute in
 * System.Runtime.CompilerServices inside the given module, derived from System.Attribute. It gets
 * a string field, a property over that field, and a one-string constructor that stores its
 * argument in the field. It is marked with AttributeUsage with AllowMultiple set to true.
 */
using System;
using System.Collections.Generic;
using DebuggerShared.Extension_Methods;
using Mono.Cecil;
using Mono.Cecil.Cil;
using OpCodes = Mono.Cecil.Cil.OpCodes;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    public static class IgnoresAccessChecksToAttributeProvider
    {
        public static TypeDefinition Add(ModuleDefinition targetModule)
        {
            // The namespace and name are fixed because the runtime finds this attribute by its
            // full name, not by the assembly that defines it.
            var typeDefinition = targetModule.AddType(
                "System.Runtime.CompilerServices",
                "IgnoresAccessChecksToAttribute",
                TypeAttributes.Class | TypeAttributes.Public,
                targetModule.Import(typeof(Attribute))
            );

            // Add string field
            var stringTypeReference = targetModule.TypeSystem.String;
            var fieldDefinition = typeDefinition.AddField(stringTypeReference, "_assemblyName");
            // AssemblyName wraps the same field the constructor writes, so reading it gives back
            // the constructor argument.
            typeDefinition.AddSimpleProperty(stringTypeReference, "AssemblyName", fieldDefinition);

            // Add constructor
            var constructor = typeDefinition.AddConstructor(MethodAttributes.Public | MethodAttributes.RTSpecialName | MethodAttributes.SpecialName,
                targetModule.TypeSystem.Void, stringTypeReference);
            // Constructor body: load this, load the string argument, store it into _assemblyName,
            // then return.
            constructor.Body.Instructions.Add(Instruction.Create(OpCodes.Ldarg_0));
            constructor.Body.Instructions.Add(Instruction.Create(OpCodes.Ldarg_1));
            constructor.Body.Instructions.Add(Instruction.Create(OpCodes.Stfld, fieldDefinition));
            constructor.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));

            // add AttributeUsage attribute
            var attributeTypeDefinition = targetModule.Import(typeof(AttributeUsageAttribute)).Resolve();
            var attributeTargetsTypeReference = targetModule.Import(typeof(AttributeTargets));
            // AllowMultiple is true so one target can carry the attribute several times, once per
            // assembly name.
            var propertiesDictionary = new Dictionary<string, Tuple<TypeReference, object>>()
            {
                {
                    "AllowMultiple", Tuple.Create(targetModule.TypeSystem.Boolean, (object) true)
                }
            };
            // The constructor is chosen by its parameter type, AttributeTargets; named properties
            // are given as type and boxed value pairs.
            typeDefinition.AddCustomAttribute(attributeTypeDefinition, new[] {attributeTargetsTypeReference},
                propertiesDictionary);

            return typeDefinition;
        }
    }
}
