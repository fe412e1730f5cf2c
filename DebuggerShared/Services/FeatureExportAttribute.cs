/*
 * MEF export attribute that also publishes a LiteVersion flag as export metadata, read through
 * IFeatureMetaData, so importers can filter features without creating them; only one is allowed
 * per class.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

namespace DebuggerShared.Services
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [MetadataAttribute]
    public class FeatureExportAttribute : ExportAttribute, IFeatureMetaData
    {
        public FeatureExportAttribute(Type contractType, bool liteVersion = false) : base(contractType)
        {
            LiteVersion = liteVersion;
        }

        public bool LiteVersion { get; }
    }
}
