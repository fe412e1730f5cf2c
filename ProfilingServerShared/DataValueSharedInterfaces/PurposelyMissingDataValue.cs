namespace DataValueSharedInterfaces
{
    /// <summary>
    /// A value that is deliberately left out. This gives us a flag not to offer to expand it.
    /// </summary>
    public class PurposelyMissingDataValue : ProfilingServerShared.BlankDataValue
    {
        public override string DisplayName
        {
            get;
        }

        public override ProfilingServerShared.IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }
    }
}
