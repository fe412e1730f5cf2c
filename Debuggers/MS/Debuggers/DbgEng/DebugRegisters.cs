/*
 * Register wrapper that only stores the DebuggeeInfo passed in by DebuggeeInfo.DebugRegisters.
 */
namespace MS.Debuggers.DbgEng
{
    public class DebugRegisters
    {

        private DebuggeeInfo m_info;

        internal DebugRegisters(DebuggeeInfo info)
        {
            this.m_info = info;
        }
    }
}
