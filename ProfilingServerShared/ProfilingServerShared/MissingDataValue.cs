/*
 * A single shared Instance marks an unavailable value; the protected constructor blocks outside
 * creation but still allows subclasses.
 */
namespace ProfilingServerShared
{
    public class MissingDataValue : BlankDataValue
    {
        public static readonly MissingDataValue Instance = new MissingDataValue();

        protected MissingDataValue() { }

        public override string DisplayName
        {
            get { return NotAvailableText; }
        }

        public override IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }
    }
}
