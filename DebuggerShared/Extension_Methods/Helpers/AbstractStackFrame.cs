/*
 * Parses a method signature string into its declaring type, member name, parameter types and count
 * of method type arguments, all from the constructor. Subclasses supply the character that opens a
 * method's type-argument list through GenericsSaperator. A name starting with "get_" is taken as a
 * property getter, which skips the parameter and type-argument parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fclp.Internals.Extensions;

namespace DebuggerShared.Extension_Methods.Helpers
{
    public abstract class AbstractStackFrame
    {

        /// <summary>
        /// GenericsSaperator is read here, during base construction, so an override must not depend
        /// on state set in a derived constructor. ParsedSuccessfuly is set last, so a parse step
        /// that throws ends construction before it.
        /// </summary>
        protected AbstractStackFrame(string methodSignature)
        {
            MethodSignature = methodSignature;
            var methodNameWithGenericArgumentsIfAny                 = ParseMethodOrGetterName(methodSignature);
            // "Ns.T.get_Count()" gives IsProperty true, and Substring(4) strips "get_" to leave
            // "Count".
            IsProperty                                              = methodNameWithGenericArgumentsIfAny.StartsWith("get_");
            MethodOrPropertyName                                    = IsProperty ? methodNameWithGenericArgumentsIfAny.Substring(4) : methodNameWithGenericArgumentsIfAny;
            ParametersTypes                                         = IsProperty ? null : ParseParametersTypes(methodSignature);
            TypeArgumentsOfMethodCount                              = IsProperty ? 0 : ParseTypeArgumentsOfMethodCount(methodSignature);
            MethodType                                              = ParseMethodType(methodSignature);
            ParsedSuccessfuly                                       = true;
        }
        public bool     ParsedSuccessfuly { get; private set; }
        public string                   MethodSignature { get; private set; }
        public IEnumerable<string>      ParametersTypes { get; private set; }
        public string                   MethodOrPropertyName { get; private set; }
        public string                   MethodType { get; private set; }
        public bool                     IsProperty { get; }
        public int                      TypeArgumentsOfMethodCount { get; private set; }

        public string GetMethodOrPropertyNameWithTypeArgumentsIfAny(string methodSignature)
        {
            // Takes the text before the first '(' and after its last '.': "Ns.T.M<A,B>(x)" gives
            // "M<A,B>".
            return methodSignature.Split(new[] {'('}).First().Split(new[] {'.'}).Last();
        }

        public int ParseTypeArgumentsOfMethodCount(string methodSignature)
        {
            var methodNameWithGenericArgumentsIfAny = GetMethodOrPropertyNameWithTypeArgumentsIfAny(methodSignature);
            if (methodNameWithGenericArgumentsIfAny.IndexOf(GenericsSaperator) == -1)
                return 0;

            // The name's comma-separated pieces are counted: "M<A,B>" with '<' as the separator
            // gives 2, and a name without the separator gives 0.
            return methodNameWithGenericArgumentsIfAny.Split(new[] {','}).Count();
        }

        protected abstract char GenericsSaperator { get; }

        public string ParseMethodOrGetterName(string methodSignature)
        {
            var methodNameWithGenericArgumentsIfAny = GetMethodOrPropertyNameWithTypeArgumentsIfAny(methodSignature);

            // Cuts the name at the separator: "M<A,B>" gives "M".
            var genericStartIndex = methodNameWithGenericArgumentsIfAny.IndexOf(GenericsSaperator);
            if (genericStartIndex != -1)
                return methodNameWithGenericArgumentsIfAny.Substring(0, genericStartIndex);

            return methodNameWithGenericArgumentsIfAny;
        }

        public string ParseMethodType(string methodSignature)
        {
            // Everything before the last '.' ahead of '(': "Ns.T.M(int a)" gives "Ns.T". With no
            // '.', the index is -1 and Substring throws.
            var lastDotIndex = methodSignature.Split(new[] {'('}).First().LastIndexOf('.');
            return  methodSignature.Substring(0, lastDotIndex);
        }

        private string GetStringBetweenParanthesis(string methodSignature)
        {
            var openingParanthesisIndex     = methodSignature.IndexOf('(') + 1;
            var closingParanthesisIndex     = methodSignature.IndexOf(')') - 1;

            // For "M()" the start lands after '(' and the end before ')', so start exceeds end and
            // null means no parameters. The same happens when there are no parentheses at all (0 >
            // -2).
            if (openingParanthesisIndex > closingParanthesisIndex)
                return null;

            return methodSignature.Substring(openingParanthesisIndex,  closingParanthesisIndex - openingParanthesisIndex + 1);
        }

        private IEnumerable<string> GetParamNamesAndTypes(string methodSignature)
        {
            var stringBetweenParanthesis    = GetStringBetweenParanthesis(methodSignature);
            if (stringBetweenParanthesis == null) 
                return Enumerable.Empty<string>();

            return stringBetweenParanthesis.Split(new[] {','});
        }

        public IEnumerable<string> ParseParametersTypes(string methodSignature)
        {
            // Takes the first word of each comma-separated piece as its type, as "int a" gives
            // "int".
            return GetParamNamesAndTypes(methodSignature).Select(typeAndParam => typeAndParam.SplitOnWhitespace().First());
        }

        public string GetAllParamsIncludingParanthesis()
        {
            // "Ns.T.M(int a)" gives "(int a)", and a signature without '(' gives an empty string.
            var openingParanthesisIndex = MethodSignature.IndexOf('(');
            if (openingParanthesisIndex == -1)
                return string.Empty;

            return MethodSignature.Substring(openingParanthesisIndex);
        }
    }
}
