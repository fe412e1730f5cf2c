using System;
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.Exceptions;
using EnvDTE90a;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis.Shared.Extensions;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Services
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakpointOnPropertyHelper
    {
        private readonly SymbolFinder _symbolFinder;
        private readonly ExpressionEvaluationCache _cache;
        private readonly Debugger4 _debugger;

        [ImportingConstructor]
        public BreakpointOnPropertyHelper(SymbolFinder symbolFinder, ExpressionEvaluationCache cache)
        {
            try
            {
                _symbolFinder = symbolFinder;
                _cache = cache;
                _debugger = VisualStudioServices.DteDebugger;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",ex);
            }
        }

        public bool IsValidForASetterBreakpoint(IDataValue value)
        {
            var debugValue = value as DebugValue;
            if (debugValue == null)
            {
                return false;
            }

            var property = GetProperty(debugValue);
            if (property == null)
                return false;

            if (property.IsIndexer)
                return false;

            if (property.SetMethod == null)
                return false;

            if (property.IsStatic)
                return false;

            if (property.GetContainingTypeOrThis().IsValueType)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the <see cref="GenericAdditionalData{TUserInfo}.ClassName"/> and 
        /// <see cref="GenericAdditionalData{TUserInfo}.ObjectId"/> based on the specified <paramref name="debugValue"/>.
        /// If the debug value is a primitive type (int, string, enum, e.g.) - the class and object id are taken from the
        /// parent of that debug value.
        /// </summary>
        /// <typeparam name="T">Subclass of <see cref="SetterBreakpointAdditionalData"/></typeparam>
        /// <param name="debugValue">Must not be null.</param>
        /// <param name="makeObjectIdIfNecessary">
        /// If set to <code>true</code> then and object Id will be created on the debuggee
        /// (i.e. actual application) if necessary. If set to <code>false</code> - then it will not.
        /// </param>
        public T GetAdditionalInfoFromDebugValue<T>(DebugValue debugValue,bool makeObjectIdIfNecessary = true) where T : SetterBreakpointAdditionalData, new()
        {
            if (debugValue == null)
                throw new ArgumentNullException("debugValue");

            var containingObjectDebugValue = GetContainingObject(debugValue);

            if (containingObjectDebugValue == null)
                throw new SolvaVexException("Could not determine containing object for " + debugValue.InternalName);

            var canHaveObjectId = containingObjectDebugValue.CanHaveObjectId();
            var objectId = string.Empty;
            if (canHaveObjectId)
            {
                if (containingObjectDebugValue.HasObjectId())
                    objectId = containingObjectDebugValue.GetObjectIdAsText();
                else if (makeObjectIdIfNecessary)
                    objectId = containingObjectDebugValue.MakeObjectId();
            }

            var declaredType = containingObjectDebugValue.GetDeclaredType();

            if (declaredType == null)
                throw new SolvaVexException("Could not determine object type for " + containingObjectDebugValue.DeclaredTypeReference);

            var result = new T
            {
                ClassName = declaredType.Name,
                PropertyName = GetProperty(debugValue).Name,
                CanHaveObjectId = canHaveObjectId,
                ObjectId = objectId,
                FullyQualifiedClassName = declaredType.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat)
            };

            return result;
        }

        private IPropertySymbol GetProperty(DebugValue debugValue)
        {
            return _symbolFinder.FindSymbolByDataValue(debugValue) as IPropertySymbol;
        }

        public string GetPropertySetterMethodName(DebugValue debugValue)
        {
            return ComposePropertySetterMethodName(GetProperty(debugValue));
        }

        private string ComposePropertyName(IPropertySymbol property)
        {
            return string.Format("{0}.{1}", property.ContainingType.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat), property.Name);
        }

        public string ComposePropertySetterMethodName(IPropertySymbol property)
        {
            return string.Format("{0}.set_{1}", property.ContainingType.ToDisplayStringInVSClassLibraryFormat(), property.Name);
        }

        /// <summary>
        /// Composes a condition that winll be true if the object to which the specified property
        /// <paramref name="debugValue"/> belongs when the setter of that property is invoked.
        /// </summary>
        public string CreateConditionOnObjectId(DebugValue debugValue)
        {
            var objectContainingTheProperty = GetContainingObject(debugValue);
            if (objectContainingTheProperty == null)
                throw new SolvaVexException("Could not determine containing object for " + debugValue.InternalName);
            if (!objectContainingTheProperty.CanHaveObjectId())
                throw new InvalidOperationException("The parent of the specified value cannot be assigned with an object ID!");

            return CreateConditionOnObjectId(objectContainingTheProperty.MakeObjectId());
        }

        public string CreateConditionOnObjectId(string objectId)
        {
            // Here we "make an assumption" that the parent of the specified <paramref name="debugValue"/>, the one to which
            // we are assigning an ObjectID to, is the very same object whose property's setter is the one
            // that is being invoked. We "make an assumption" here because we incorrectly assume that the expression
            // used in the Watch Tree is identical to the expression used directly in the property setter code.
            return string.Format("(this == {0})", objectId);
        }

        /// <summary>
        /// Returns the <see cref="DebugValue"/> that contains the property.
        /// </summary>
        private DebugValue GetContainingObject(DebugValue debugValue)
        {
            if (debugValue.Parent != null)
                return debugValue.Parent;

            return _cache.EvaluateNow(GetContainingObjectExpression(debugValue)) as DebugValue;
        }

        private static string GetContainingObjectExpression(DebugValue debugValue)
        {
            var asMemberExpression = SyntaxFactory.ParseExpression(debugValue.InternalName) as MemberAccessExpressionSyntax;

            if (asMemberExpression != null)
                return asMemberExpression.Expression.ToString();

            return "this";
        }
    }
}
