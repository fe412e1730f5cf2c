/*
 * Data holder for one installation: its identifiers, the Visual Studio, SolvaVex and Windows
 * versions, bitness, locale and the last SolvaVex load time.
 */
using System;

namespace SolvaVex.Infrastructure.Common.SameAsSolvaVexWeb
{
    public class InstallationDetails
    {
        public Guid Id { get; set; }
        public Guid TelemetryMachineId { get; set; }
        public string VisualStudioVersion { get; set; }
        public string SolvaVexVersion { get; set; }
        public string WindowsVersion { get; set; }
        public bool Is64Bit { get; set; }
        public string LocaleId { get; set; }
        public DateTime LastSolvaVexLoadDate { get; set; }
    }
}
