/*
 * The four declaration kinds distinguished here: Type, Field, Property and Method.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.ContextActions.DeclarationActions
{
    public enum DeclarationType
    {
        Type,
            
        Field,

        Property,

        Method
    }
}
