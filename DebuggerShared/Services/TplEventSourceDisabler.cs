/*
 * Turns off the runtime's task-tracing EventSource at startup, but only when the process runs
 * under a debugger. Start creates a private EventListener and keeps it in a field. The listener is
 * told about every event source, both existing and later created. It flips a private enabled flag
 * on the one named System.Threading.Tasks.TplEventSource.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Reflection;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TplEventSourceDisabler: IStartable
    {
        public bool CanWaitForIdle => true;

        #region Private Fields

        /// <summary>
        /// Holds the <see cref="TplEventSourceEventListener"/> in memory for session duration. 
        /// </summary>
        private TplEventSourceEventListener _listener;

        #endregion

        #region Public Methods

        /// <summary>
        /// Disables the TPL <see cref="EventSource"/>.
        /// </summary>
        public void Start()
        {
            // Without an attached debugger no listener is created and the source is left as it
            // was.
            if (System.Diagnostics.Debugger.IsAttached)
                this._listener  = new TplEventSourceEventListener();
        }

        #endregion

        #region Embedded Types

        /// <summary>
        /// Custom <see cref="EventListener"/> that sets the EventSourceEnabled field to false
        /// for the TPL <see cref="EventSource"/>. 
        /// </summary>
        private class TplEventSourceEventListener : EventListener
        {
            #region Protected Methods

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                Console.WriteLine(eventSource);
                base.OnEventSourceCreated(eventSource);

                // The name is compared exactly, so only that one source is affected and all others
                // pass through untouched.
                if (eventSource.Name == "System.Threading.Tasks.TplEventSource")
                {
                    // If the private field is not found, GetDeclaredField returns null and
                    // SetValue throws. The exception is swallowed, so the source simply stays
                    // enabled.
                    try
                    {
                        // We use Reflection to access the EventSource object's private "EventSourceEnabled" 
                        // member because there is simply NO PUBLIC API TO DISABLE THE TPL EVENT SOURCE. POS. 
                        typeof(EventSource).GetTypeInfo().GetDeclaredField("m_eventSourceEnabled").SetValue(eventSource, false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// The listener never calls EnableEvents, so no events are expected here and the body
            /// is empty.
            /// </summary>
            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
            }

            #endregion
        } 

        #endregion
    }
}
