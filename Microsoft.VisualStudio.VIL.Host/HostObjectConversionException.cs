namespace HostObjectSlot
{
	using System;
	using System.Reflection.Adds;
	using System.Security.Permissions;
	using Ilrun;

	/// <summary>
	/// Signifies that something has gone wrong while trying to convert between LMR and System objects.
	/// </summary>
	[Serializable]
	internal class HostObjectConversionException : InterpreterExecutionException
	{
		internal HostObjectConversionException(string message) : base(message) { }
    }
}
