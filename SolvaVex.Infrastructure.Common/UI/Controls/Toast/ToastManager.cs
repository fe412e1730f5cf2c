/*
 * Global registry of attached toast behaviors that fans each Toast, ToastWarning or ToastError
 * call out to every registered behavior, and each one decides by location key whether to show the
 * message. Behaviors are held by weak reference, so a registry entry does not keep an element
 * alive. Collected entries have a null Target and are skipped, and they are pruned only when some
 * behavior is removed.
 */
using System;
using System.Collections.Generic;

namespace SolvaVex.Infrastructure.Common.UI.Controls.Toast
{
    public static class ToastManager
    {
        /// <summary>
        /// WeakReference does not override Equals, so the set compares entries by reference:
        /// registering the same behavior twice creates two entries.
        /// </summary>
        private static readonly HashSet<WeakReference> _refToToastBehaviors = new HashSet<WeakReference>();

        public static void Toast(string message, object location)
        {
            foreach (var refToToastBehavior in _refToToastBehaviors)
            {
                var showToastBehavior = refToToastBehavior.Target as ShowToastBehavior;

                showToastBehavior?.Toast(message, location);
            }
        }

        public static void ToastWarning(string message, object location)
        {
            foreach (var refToToastBehavior in _refToToastBehaviors)
            {
                var showToastBehavior = refToToastBehavior.Target as ShowToastBehavior;

                showToastBehavior?.ToastWarning(message, location);
            }
        }

        public static void ToastError(string message, object location)
        {
            foreach (var refToToastBehavior in _refToToastBehaviors)
            {
                var showToastBehavior = refToToastBehavior.Target as ShowToastBehavior;

                showToastBehavior?.ToastError(message, location);
            }
        }

        internal static void AddBehavior(ShowToastBehavior showToastBehavior)
        {
            if(showToastBehavior == null)
            {
                return;
            }

            var refToToastBehavior = new WeakReference(showToastBehavior);
            _refToToastBehaviors.Add(refToToastBehavior);
        }

        internal static void RemoveBehavior(ShowToastBehavior showToastBehavior)
        {
            if(showToastBehavior == null)
            {
                return;
            }

            // Entries are collected first and removed afterwards, because removing from a HashSet
            // while enumerating it throws InvalidOperationException.
            var deadRefToToastBehaviors = new List<WeakReference>();
            foreach (var refToToastBehavior in _refToToastBehaviors)
            {
                var toastAdornerBehavior = refToToastBehavior.Target as ShowToastBehavior;
                // Entries whose behavior has already been collected are pruned in the same pass.
                if (toastAdornerBehavior == null)
                {
                    deadRefToToastBehaviors.Add(refToToastBehavior);
                    continue;
                }

                // Every entry pointing at this behavior is removed, including duplicates from
                // repeated registration.
                if (toastAdornerBehavior == showToastBehavior)
                {
                    deadRefToToastBehaviors.Add(refToToastBehavior);
                }
            }

            foreach (var deadWeakRef in deadRefToToastBehaviors)
            {
                _refToToastBehaviors.Remove(deadWeakRef);
            }
        }
    }
}
