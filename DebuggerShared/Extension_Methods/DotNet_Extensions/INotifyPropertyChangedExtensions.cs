/*
 * Raises a PropertyChanged handler with the given sender and property name, and does nothing when
 * the delegate is null because no one subscribed.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class INotifyPropertyChangedExtensions
    {
        [NotifyPropertyChangedInvocator("propertyName")]
        public static void Fire(this PropertyChangedEventHandler callback, object sender, string propertyName)
        {
            if (callback != null)
                callback(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
