/*
 * A singleton IExpressionsCollection that holds nothing: Count is 0, every index lookup throws
 * ArgumentOutOfRangeException, the member names are one shared empty array, and it never reports a
 * type proxy.
 */
using System;
using DebuggerShared.Helpers;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
	internal class EmptyExpressionsCollection : IExpressionsCollection
	{
		private EmptyExpressionsCollection()
		{

		}

		public IVsDebugPropertyAbstraction GetExpressionByIndex(int index)
		{
			throw new ArgumentOutOfRangeException("index");
		}

		public int Count => 0;

		/// <summary>
		/// The one shared instance; the private constructor stops other code from creating more.
		/// </summary>
		public static EmptyExpressionsCollection Instance = new EmptyExpressionsCollection();

		private string[] _names = new string[0];

		public string[] GetMemberNames()
		{
			return _names;
		}

		public bool IsGeneratedViaTypeProxy() => false;
	}
}
