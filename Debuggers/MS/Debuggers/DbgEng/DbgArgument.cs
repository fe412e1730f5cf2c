/*
 * Function argument: passes the same info, offset, module base and type id to DbgObject, and adds
 * a Name that is null until it is set.
 */
namespace MS.Debuggers.DbgEng
{
    public class DbgArgument : DbgObject
    {
        private string m_name;

        internal DbgArgument(DebuggeeInfo info, ulong offset, ulong moduleBase, uint typeId):
            base(info,offset,moduleBase,typeId)
        { }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
    }
}
