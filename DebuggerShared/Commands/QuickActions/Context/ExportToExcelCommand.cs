/*
 * Exports a collection value to a spreadsheet file in the temporary folder. The command is offered
 * only for real, non-null collections that have more than one member and can still be evaluated
 * later. On execute it builds a file name from the value's shortened internal name and the current
 * time, then passes the path and the value to ObjectExporter, which is created with the current
 * semantic position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Export;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.Infrastructure.Common;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ExportToExcelCommand : ContextCommand
    {
        [Import]
        public DebugController DebugController { get; set; }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {

            return TelemetryAction.Export;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            var debugValue = context.Value as DebuggerShared.DebugValue;
            // Runs before the fake check. A value that isn't a DebugValue skips the fake check and
            // goes straight to the collection tests.
            if (!CanEvaluateExpressionInTheFuture(context))
            {
                return false;
            }

            if (debugValue != null && debugValue.IsFake)
            {
                return false;
            }

            // A collection needs at least two members to be offered.
            return !context.Value.IsNull && context.Value.IsCollection() && context.Value.DataMembers.Count > 1;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            var cleanInternalName = DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(
                context.Value.InternalName);
            var separator = " ";
            // ReSharper disable once UseObjectOrCollectionInitializer
            var formattedTime = DateTime.Now;
            // Rebuilding from Ticks keeps the same moment but sets Kind to Unspecified.
            formattedTime = new DateTime(formattedTime.Ticks);
            //Remove unsupported chars for file names
            var fileName = cleanInternalName + separator + formattedTime.ToString("yyyy-MM-dd_hh-mm-ss-tt");
            // Strips these characters from the whole name, including the value-name part. For
            // example, a name such as Dictionary<string, int> becomes Dictionarystring, int.
            new List<char> { '\"', '/', '*', '<', '>', '|', '\\' }.ForEach(c => { fileName = fileName.Replace(c.ToString(), string.Empty); });
            var excelFilePath = Path.Combine(Consts.TempFolder, fileName );
            var exporter = new ObjectExporter(DebugController.GetUpdatedParseData().SemanticPosition);
            exporter.ExportToExcel(excelFilePath, context.Value);
        }
    }
}
