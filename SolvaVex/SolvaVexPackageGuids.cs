/// <summary>
/// Holds the package GUID that the Guid attribute registers with the shell.
/// </summary>
internal class SolvaVexPackageGuids
 {
  public const string SolvaVexPackageGuid = "3920A04D-A89E-4FE7-B95A-F82F341EBB40";
 }
