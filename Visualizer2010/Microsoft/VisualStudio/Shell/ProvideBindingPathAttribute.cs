/*
 * Registration attribute that stores the package's install folder, plus an optional SubPath, as a
 * value name under a BindingPaths key named after the package GUID. Unregistration removes that
 * key.
 */
using System;
using System.Text;

namespace Microsoft.VisualStudio.Shell
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideBindingPathAttribute : RegistrationAttribute
    {
        public string SubPath { get; set; }

        private static string GetPathToKey(RegistrationContext context)
        {
            // The "B" format wraps the GUID in braces, and ToUpperInvariant keeps the key name
            // independent of culture.
            return "BindingPaths\\" + context.ComponentType.GUID.ToString("B").ToUpperInvariant();
        }

        public override void Register(RegistrationContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            using (var key = context.CreateKey(GetPathToKey(context)))
            {
                var path = new StringBuilder(context.ComponentPath);
                if (!string.IsNullOrEmpty(SubPath))
                {
                    // With SubPath "x", a component folder C:\Ext becomes C:\Ext\x; an empty or
                    // null SubPath leaves the folder unchanged.
                    path.Append("\\");
                    path.Append(SubPath);
                }

                // The folder path is stored as the value's name, with an empty string as its data.
                key.SetValue(path.ToString(), string.Empty);
            }
        }

        public override void Unregister(RegistrationContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            context.RemoveKey(GetPathToKey(context));
        }
    }
}
