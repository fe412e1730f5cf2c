/*
 * Controls the replacement data tip shown over the editor. A caller shows a tip with ShowDataTip,
 * which reports whether it appeared, and can later close it with CloseDataTipIfOpen.
 * AvoidShowingDataTip only blocks new tips, so clearing the screen and keeping it clear needs both
 * that flag and a close call.
 */
using System;
using DebuggerShared.UI;
using SafeDebuggerShared.Visualizer.DataTip_replacement;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    public interface IDataTipProvider
    {
        /// <summary>
        /// The window object backing the tip, typed as DataTipWindowBase.
        /// </summary>
        DataTipWindowBase Window { get; }

        /// <summary>
        /// Prevent presentation of data tip. This does NOT close a datatip if it is already open, but only block a new one from showing.
        /// </summary>
        bool AvoidShowingDataTip { get; set; }

        /// <summary>
        /// Displays a data tip in the IDE's editor region, at the specified location within the source buffer.
        /// </summary>
        /// <param name="dataTipInfo">A data tip information object that holds the file, line and column where the data tip is shown.</param>
        /// <param name="auraSize">The size in pixels by which to increase the render size of the data tip.</param>
        /// <param name="allowClosing">A function that dynamically detemrines if the data tip should close after an inactivity timespan.</param>
        /// <param name="onClosed">An event handler to be called when the data tip is closed.</param>
        /// <returns>A Boolean value of whether the data tip was successfully shown.</returns>
        bool ShowDataTip(DataTipInfo dataTipInfo, int auraSize, Func<bool> allowClosing, EventHandler onClosed);

        /// <summary>
        /// Closes any data tips displayed in the IDE's editor tab.
        /// </summary>
        void CloseDataTipIfOpen();
    }
}
