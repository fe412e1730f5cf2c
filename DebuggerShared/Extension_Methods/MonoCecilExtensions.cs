/*
 * Mono.Cecil helpers for building and changing types in a module: adding types, constructors,
 * private fields, getter-only properties and custom attributes, cloning a type, and finding an
 * instruction's sequence point. Each Add method creates the definition, attaches it to its owner's
 * collection and returns it for further editing. A caller can chain them: AddType, then AddField,
 * then AddSimpleProperty with that field as its backing store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using static Mono.Cecil.Rocks.TypeDefinitionRocks;

namespace DebuggerShared.Extension_Methods
{
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"),
     SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
    public static class MonoCecilExtensions
    {
        public static TypeDefinition AddType(
                      this ModuleDefinition module, string namespaceName, string typeName,
                      TypeAttributes attributes, TypeReference baseType)
        {
            var type = new TypeDefinition(namespaceName, typeName, attributes, baseType);
            module.Types.Add(type);
            return type;
        }

        /// <summary>
        /// Creates a method named .ctor with exactly the attributes, return type and parameters
        /// given; its body has no instructions, so the caller emits them.
        /// </summary>
        public static MethodDefinition AddConstructor(
                       this TypeDefinition type, MethodAttributes methodAttributes,
                       TypeReference returnType, params TypeReference[] parameters)
        {
            var method = new MethodDefinition(".ctor", methodAttributes, returnType);

            foreach (var parameterType in parameters)
                method.Parameters.Add(new ParameterDefinition(parameterType));

            type.Methods.Add(method);
            return method;
        }

        /// <summary>
        /// Picks the one constructor of attrType whose parameter types match ctorParameters by full
        /// name; Single throws if none or several match. The constructor is imported into the
        /// target type's module. Each dictionary entry becomes a named property argument with its
        /// type and value, and no constructor arguments are added.
        /// </summary>
        public static CustomAttribute AddCustomAttribute(
                       this TypeDefinition type, TypeDefinition attrType,
                       TypeReference[] ctorParameters,
                       Dictionary<string, Tuple<TypeReference, object>> propetiesToSet)
        {
            var constructor = attrType.GetConstructors().Single(
                              ctor => ctor.Parameters.Count == ctorParameters.Length &&
                                      ValidateParameters(ctor.Parameters, ctorParameters));
            var ctorRef = type.Module.Import(constructor);

            var properties = new Mono.Collections.Generic.Collection<CustomAttributeNamedArgument>();
            foreach (var kvp in propetiesToSet)
            {
                properties.Add(new CustomAttributeNamedArgument(
                               kvp.Key, new CustomAttributeArgument(kvp.Value.Item1, kvp.Value.Item2)));
            }

            var attribute = new CustomAttribute(ctorRef);
            foreach (var property in properties)
                attribute.Properties.Add(property);

            type.CustomAttributes.Add(attribute);

            return attribute;
        }

        /// <summary>
        /// Compares parameters by position on full type name; the caller checks the counts first,
        /// which keeps types[i] in range.
        /// </summary>
        private static bool ValidateParameters(IEnumerable<ParameterDefinition> methodParameterDefinitions, TypeReference[] types)
        {
            return !methodParameterDefinitions.Where((t, i) => t.ParameterType.FullName != types[i].FullName).Any();
        }

        public static FieldDefinition AddField(this TypeDefinition type, TypeReference fieldType,
                                               string fieldName)
        {
            // Fields are always created private.
            var field = new FieldDefinition(fieldName, FieldAttributes.Private, fieldType);

            type.Fields.Add(field);

            return field;
        }

        /// <summary>
        /// Creates a same-namespace type named with a "_Cloned" suffix. Events, fields, methods,
        /// nested types and properties are moved out of the original, while custom attributes and
        /// interfaces are added to the new type and kept on the original. The new type is added to
        /// no module here; only the declaring type and packing size are copied.
        /// </summary>
        public static TypeDefinition CloneType(this TypeDefinition type)
        {
            var newType = new TypeDefinition(
                              type.Namespace, type.Name + "_Cloned", type.Attributes, type.BaseType);
            type.CustomAttributes.ToList().ForEach(
                    t => newType.CustomAttributes.Add(t));
            // ToList snapshots each collection first, because the loop removes from the collection
            // it would otherwise be enumerating.
            type.Events.ToList().ForEach(
                    e => { type.Events.Remove(e); newType.Events.Add(e); });
            type.Fields.ToList().ForEach(
                    f => { type.Fields.Remove(f); newType.Fields.Add(f); });
            type.Interfaces.ToList().ForEach(
                    i => newType.Interfaces.Add(i));
            type.Methods.ToList().ForEach(
                    m => { type.Methods.Remove(m); newType.Methods.Add(m); });
            type.NestedTypes.ToList().ForEach(
                    nt => { type.NestedTypes.Remove(nt); newType.NestedTypes.Add(nt); });
            type.Properties.ToList().ForEach(
                    p => { type.Properties.Remove(p); newType.Properties.Add(p); });

            newType.DeclaringType = type.DeclaringType;
            newType.PackingSize = type.PackingSize;

            return newType;
        }

        /// <summary>
        /// Adds a public getter, for example get_Count for propName Count, whose IL loads this,
        /// reads the backing field and returns it. The field must be an instance field of this
        /// type, and no setter is created.
        /// </summary>
        public static PropertyDefinition AddSimpleProperty(this TypeDefinition type, TypeReference propType, string propName, FieldDefinition backingField)
        {
            var getMethod = new MethodDefinition($"get_{propName}",
                               MethodAttributes.Public, propType);

            getMethod.Body.Instructions.Add(Instruction.Create(OpCodes.Ldarg_0));
            getMethod.Body.Instructions.Add(Instruction.Create(OpCodes.Ldfld, backingField));
            getMethod.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
            type.Methods.Add(getMethod);

            var property = new PropertyDefinition(
                               propName, PropertyAttributes.None, propType) { GetMethod = getMethod };

            type.Properties.Add(property);
            return property;
        }

        /// <summary>
        /// Walks back through Previous, starting at the instruction itself, and returns the first
        /// sequence point found, or null if the start of the method is reached without one.
        /// </summary>
        public static SequencePoint FindLastSequencePoint(this Instruction instruction, MethodDebugInformation debugInformation)
        {
            do
            {
                if (debugInformation.GetSequencePoint(instruction) != null)
                    return debugInformation.GetSequencePoint(instruction);
                instruction = instruction.Previous;
            } while (instruction != null);

            return null;
        }
    }
}
