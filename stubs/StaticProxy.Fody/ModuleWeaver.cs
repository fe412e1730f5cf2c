/*
 * A stand-in for StaticProxy.Fody's ModuleWeaver (StaticProxy.Fody isn't served). Called members only:
 * ModuleDefinition, AssemblyResolver, Execute.
 *
 * Execute weaves the module for an interceptor contract of the StaticProxy.Interceptor shape that one of the
 * module's references carries (a type named "*.StaticProxy.Interceptor.IDynamicInterceptorManager" with
 * Initialize(object, bool) and Intercept(MethodBase, MethodBase, object[], Type[])):
 * - it adds the public static class InterceptorManagerProvider with the public static field InterceptorManager
 *   of that type, where the host of the woven code puts its manager;
 * - every ordinary method with a body (no constructors, no generic methods, no by-ref parameters or returns,
 *   none on value types) keeps its name and signature but its body moves to a private "<name>_Implementation"
 *   twin; the decorated method then calls InterceptorManager.Initialize(this or null, true) and returns
 *   InterceptorManager.Intercept(decorated, implementation, arguments, null).
 */
using System;
using System.Linq;
using MethodBase = System.Reflection.MethodBase;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MethodBody = Mono.Cecil.Cil.MethodBody;

namespace StaticProxy.Fody
{
    public class ModuleWeaver
    {
        const string ManagerTypeSuffix = ".StaticProxy.Interceptor.IDynamicInterceptorManager";
        const string ProviderTypeName = "InterceptorManagerProvider";
        const string ProviderFieldName = "InterceptorManager";

        public ModuleDefinition ModuleDefinition { get; set; }

        public IAssemblyResolver AssemblyResolver { get; set; }

        public void Execute()
        {
            var managerType = FindManagerType();
            if (managerType == null)
            {
                throw new InvalidOperationException("No referenced assembly of " + ModuleDefinition.Name + " holds an IDynamicInterceptorManager to weave for.");
            }

            var managerReference = ModuleDefinition.ImportReference(managerType);
            var initialize = ModuleDefinition.ImportReference(managerType.Methods.Single(m => m.Name == "Initialize"));
            var intercept = ModuleDefinition.ImportReference(managerType.Methods.Single(m => m.Name == "Intercept"));

            // Every class in the module that is neither an interface nor a value type is taken,
            // whether or not it carries an attribute, whereas StaticProxy.Fody weaves only the
            // types marked with its [StaticProxy] attribute.
            var methodsToWeave = ModuleDefinition.GetTypes()
                .Where(t => t.Name != "<Module>" && !t.IsInterface && !t.IsValueType)
                .SelectMany(t => t.Methods)
                .Where(CanWeave)
                .ToList();

            var managerField = AddProvider(managerReference);

            foreach (var method in methodsToWeave)
            {
                Weave(method, managerField, initialize, intercept);
            }
        }

        TypeDefinition FindManagerType()
        {
            foreach (var reference in ModuleDefinition.AssemblyReferences)
            {
                AssemblyDefinition assembly;
                try
                {
                    assembly = AssemblyResolver.Resolve(reference);
                }
                catch (AssemblyResolutionException)
                {
                    continue;
                }

                var managerType = assembly?.MainModule.GetTypes().FirstOrDefault(t => t.IsInterface && t.FullName.EndsWith(ManagerTypeSuffix, StringComparison.Ordinal));
                if (managerType != null)
                {
                    return managerType;
                }
            }

            return null;
        }

        static bool CanWeave(MethodDefinition method) =>
            method.HasBody && !method.IsConstructor && !method.HasGenericParameters &&
            !method.ReturnType.IsByReference && method.Parameters.All(p => !p.ParameterType.IsByReference);

        FieldDefinition AddProvider(TypeReference managerReference)
        {
            var provider = new TypeDefinition(string.Empty, ProviderTypeName,
                Mono.Cecil.TypeAttributes.Public | Mono.Cecil.TypeAttributes.Abstract | Mono.Cecil.TypeAttributes.Sealed | Mono.Cecil.TypeAttributes.BeforeFieldInit,
                ModuleDefinition.TypeSystem.Object);
            var field = new FieldDefinition(ProviderFieldName, Mono.Cecil.FieldAttributes.Public | Mono.Cecil.FieldAttributes.Static, managerReference);
            provider.Fields.Add(field);
            ModuleDefinition.Types.Add(provider);
            return field;
        }

        void Weave(MethodDefinition decorated, FieldReference managerField, MethodReference initialize, MethodReference intercept)
        {
            var implementation = MoveBodyToImplementation(decorated);
            var declaringType = decorated.DeclaringType;

            decorated.Body = new MethodBody(decorated);
            var il = decorated.Body.GetILProcessor();

            // The manager is read from the static provider field, and Initialize runs again on
            // each call of each woven method, whereas StaticProxy.Fody hands the manager to a
            // woven class through a parameter it adds to the class's constructors.
            il.Emit(OpCodes.Ldsfld, managerField);
            il.Emit(decorated.IsStatic ? OpCodes.Ldnull : OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Callvirt, initialize);

            il.Emit(OpCodes.Ldsfld, managerField);
            EmitMethodBase(il, decorated, declaringType);
            EmitMethodBase(il, implementation, declaringType);

            il.Emit(OpCodes.Ldc_I4, decorated.Parameters.Count);
            il.Emit(OpCodes.Newarr, ModuleDefinition.TypeSystem.Object);
            foreach (var parameter in decorated.Parameters)
            {
                il.Emit(OpCodes.Dup);
                il.Emit(OpCodes.Ldc_I4, parameter.Index);
                il.Emit(OpCodes.Ldarg, parameter);
                if (parameter.ParameterType.IsValueType || parameter.ParameterType.IsGenericParameter)
                {
                    il.Emit(OpCodes.Box, parameter.ParameterType);
                }
                il.Emit(OpCodes.Stelem_Ref);
            }

            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Callvirt, intercept);

            if (decorated.ReturnType.MetadataType == MetadataType.Void)
            {
                il.Emit(OpCodes.Pop);
            }
            else
            {
                il.Emit(OpCodes.Unbox_Any, decorated.ReturnType);
            }
            il.Emit(OpCodes.Ret);
        }

        void EmitMethodBase(ILProcessor il, MethodDefinition method, TypeDefinition declaringType)
        {
            if (!declaringType.HasGenericParameters)
            {
                il.Emit(OpCodes.Ldtoken, method);
                il.Emit(OpCodes.Call, ModuleDefinition.ImportReference(typeof(MethodBase).GetMethod(nameof(MethodBase.GetMethodFromHandle), new[] { typeof(RuntimeMethodHandle) })));
                return;
            }

            var instance = new GenericInstanceType(declaringType);
            foreach (var parameter in declaringType.GenericParameters)
            {
                instance.GenericArguments.Add(parameter);
            }

            var onInstance = new MethodReference(method.Name, method.ReturnType, instance)
            {
                HasThis = method.HasThis,
                ExplicitThis = method.ExplicitThis,
                CallingConvention = method.CallingConvention,
            };
            foreach (var parameter in method.Parameters)
            {
                onInstance.Parameters.Add(new ParameterDefinition(parameter.ParameterType));
            }

            il.Emit(OpCodes.Ldtoken, onInstance);
            il.Emit(OpCodes.Ldtoken, instance);
            il.Emit(OpCodes.Call, ModuleDefinition.ImportReference(typeof(MethodBase).GetMethod(nameof(MethodBase.GetMethodFromHandle), new[] { typeof(RuntimeMethodHandle), typeof(RuntimeTypeHandle) })));
        }

        static MethodDefinition MoveBodyToImplementation(MethodDefinition decorated)
        {
            var attributes = (decorated.Attributes & ~(Mono.Cecil.MethodAttributes.MemberAccessMask | Mono.Cecil.MethodAttributes.Virtual |
                                                       Mono.Cecil.MethodAttributes.NewSlot | Mono.Cecil.MethodAttributes.Final |
                                                       Mono.Cecil.MethodAttributes.SpecialName | Mono.Cecil.MethodAttributes.RTSpecialName))
                             | Mono.Cecil.MethodAttributes.Private | Mono.Cecil.MethodAttributes.HideBySig;
            var implementation = new MethodDefinition(decorated.Name + "_Implementation", attributes, decorated.ReturnType);
            foreach (var parameter in decorated.Parameters)
            {
                implementation.Parameters.Add(new ParameterDefinition(parameter.Name, parameter.Attributes, parameter.ParameterType));
            }
            decorated.DeclaringType.Methods.Add(implementation);

            var source = decorated.Body;
            var target = implementation.Body;
            target.InitLocals = source.InitLocals;
            target.MaxStackSize = source.MaxStackSize;
            foreach (var variable in source.Variables)
            {
                target.Variables.Add(new VariableDefinition(variable.VariableType));
            }

            var instructions = source.Instructions.Select(i => Instruction.Create(OpCodes.Nop)).ToArray();
            for (int i = 0; i < instructions.Length; i++)
            {
                var original = source.Instructions[i];
                instructions[i].OpCode = original.OpCode;
                instructions[i].Operand = MapOperand(original.Operand, source, target, implementation, instructions);
                target.Instructions.Add(instructions[i]);
            }

            foreach (var handler in source.ExceptionHandlers)
            {
                target.ExceptionHandlers.Add(new ExceptionHandler(handler.HandlerType)
                {
                    CatchType = handler.CatchType,
                    TryStart = Map(handler.TryStart, source, instructions),
                    TryEnd = Map(handler.TryEnd, source, instructions),
                    HandlerStart = Map(handler.HandlerStart, source, instructions),
                    HandlerEnd = Map(handler.HandlerEnd, source, instructions),
                    FilterStart = Map(handler.FilterStart, source, instructions),
                });
            }

            return implementation;
        }

        static object MapOperand(object operand, MethodBody source, MethodBody target, MethodDefinition implementation, Instruction[] instructions)
        {
            switch (operand)
            {
                case Instruction instruction:
                    return Map(instruction, source, instructions);
                case Instruction[] switchTargets:
                    return switchTargets.Select(t => Map(t, source, instructions)).ToArray();
                case VariableDefinition variable:
                    return target.Variables[variable.Index];
                case ParameterDefinition parameter when parameter == source.ThisParameter:
                    return target.ThisParameter;
                case ParameterDefinition parameter:
                    return implementation.Parameters[parameter.Index];
                default:
                    return operand;
            }
        }

        static Instruction Map(Instruction instruction, MethodBody source, Instruction[] instructions) =>
            instruction == null ? null : instructions[source.Instructions.IndexOf(instruction)];
    }
}
