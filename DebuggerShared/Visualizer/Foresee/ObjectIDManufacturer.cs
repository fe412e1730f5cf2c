using System;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Debugger.Interop;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Foresee
{
	public static class ObjectIDManufacturer
	{
		private static int _lastObjectId;

		public static event EventHandler ObjectIDCreated;

		static ObjectIDManufacturer()
		{
			_lastObjectId = 1;
			VisualStudioEvents.DebuggerEnterDesignMode += (a, b) => _lastObjectId = 1;
		}

		private static string GetObjectIdString(int objectId)
		{
			var vsVersion = VisualStudioServices.GetVisualStudioVersion();
			if (vsVersion.Major >= 14)
				return "$" + objectId;
			return objectId + "#";
		}

		public static string MakeObjectID([NotNull] IDebugProperty3 property)
		{
			// If the object already has an objectid, use it
			var vsDebugProperty = new VsSdkDebugProperty(property, 100u);
			if (vsDebugProperty.HasObjectId())
			{
				return vsDebugProperty.GetObjectIdAsText();
			}

			// Otherwise, search for an unused object id
			int objectIdOffset;
			for (objectIdOffset = _lastObjectId; !(new VsSDKExpressionEvaluator().EvaluateExpression("(" + GetObjectIdString(objectIdOffset) + ").ToString()", false, 10000u, false, false) is InvalidDataValue); objectIdOffset++)
			{
				// Nothing to do here
			}

			// This is technically only committing the debugger to an object id number (if that number is not currently used by an object)
			System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(property.CreateObjectID()); 

			_lastObjectId++;
			ObjectIDCreated?.Invoke(null, System.EventArgs.Empty);

			return GetObjectIdString(objectIdOffset);
		}
	}
}
