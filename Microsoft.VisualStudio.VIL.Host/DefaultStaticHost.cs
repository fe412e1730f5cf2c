/*
 * Supplies a DefaultHost whose static field storage is a caller-given StaticFieldRepository. The
 * shorter constructors fill in a new VirtualDispatchResolver2 and ResourceAssemblyManager, and the
 * first one also a new DefaultSlotFactory.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;

namespace Ilrun
{
	// These are special StaticHosts designed to be used without the debugger.
	internal abstract class DefaultStaticHost : DefaultHost
	{
		private StaticFieldRepository m_sfr;

		protected override StaticFieldRepository StaticFieldRepository
		{
			get { return this.m_sfr; }
		}

		public DefaultStaticHost(StaticFieldRepository sfr, ITypeUniverse universe)
			: this(sfr, new DefaultSlotFactory(), universe, new VirtualDispatchResolver2(), new ResourceAssemblyManager())
		{
		}

		public DefaultStaticHost(StaticFieldRepository sfr, ITypeUniverse universe, DefaultSlotFactory fac)
			: this(sfr, fac, universe, new VirtualDispatchResolver2(), new ResourceAssemblyManager())
		{
		}

		public DefaultStaticHost(StaticFieldRepository sfr, DefaultSlotFactory fac, ITypeUniverse u, IVirtualDispatchResolver vdr, ResourceAssemblyManager ram)
			: base(fac, u, vdr, ram)
		{
			// Assigned after the base constructor has run, so any read of StaticFieldRepository
			// during base construction sees null.
			this.m_sfr = sfr;
		}
	}
}
