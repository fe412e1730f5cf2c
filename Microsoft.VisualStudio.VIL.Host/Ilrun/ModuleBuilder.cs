/*
 * Picks the token a module must use to refer to a type: the type's own token when the type is
 * defined in that module, or else a TypeRef token that the module already holds.
 */
using System;

namespace Ilrun
{
    internal static class ModuleBuilder
    {
        internal static TypeToken GetTypeToken(Microsoft.VisualStudio.Debugger.Metadata.Module mod, Microsoft.VisualStudio.Debugger.Metadata.Type t)
        {
            TypeToken typeToken = null;
            if (!mod.Equals(t.Module))
            {
                Microsoft.MetadataReader.MetadataOnlyTypeReference typeRef = t as Microsoft.MetadataReader.MetadataOnlyTypeReference;

                // A TypeRef is accepted only if its resolver is this module; none is ever created
                // here, so a type from another module without one raises ArgumentException.
                if (typeRef != null &&
                    typeRef.Resolver.Equals(mod))
                {
                    typeToken = new TypeToken { Token = typeRef.TypeRefToken.Value };
                }
                else
                {
                    throw new ArgumentException("Unable to construct signature for given module/type.  No suitable TypeRef available");
                }
            }
            else
            {
                typeToken = new TypeToken {
                    Token = t.MetadataToken
                };
            }
            return typeToken;
        }
    }
}
