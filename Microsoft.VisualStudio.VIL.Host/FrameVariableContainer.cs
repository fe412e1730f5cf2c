/*
 * Holds the argument and local-variable slots of one interpreted method frame. Initialize must run
 * before the other members. It adopts the merged call arguments and, when the method body can be
 * read, creates one local per declared local, each set to its type's default value. Reads and
 * writes go by index, and SetLocal converts values to the declared local type. Every argument and
 * local gets its own VirtualAddress.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using System.Globalization;
using System.Collections.Generic;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	class FrameVariableContainer
	{
		public readonly VirtualMachine VM;
		public readonly MethodBase Method;

		private VirtualAddress[] m_localVAs;
		private VirtualAddress[] m_argVAs;
		private LocalVariableInfo[] m_localInfo;

		private Slot[] m_locals;
		private Slot[] m_args;

		public FrameVariableContainer(VirtualMachine vm, MethodBase method)
		{
			this.VM = vm;
			this.Method = method;
		}

		public void Initialize(CallArgs args)
		{
			var merged = args.Merge();

			Utility.ParameterCount(Method);

			this.m_args = merged;

			this.m_argVAs = new VirtualAddress[merged.Length] ;
			for (var i = 0; i < m_argVAs.Length; i++)
			{
				m_argVAs[i] = CreateVAForArg(i);
			}

			// When no body or no local list is available, m_localInfo, m_locals and m_localVAs
			// stay null, so GetLocalCount returns 0 and SetLocal skips type conversion.
			var maybeBody = DefaultHostUtility.GetMethodBodyNoThrow(Method);
			var locals = maybeBody != null ? maybeBody.LocalVariables : null;
			if (locals != null)
			{
				var localCount = locals.Count;
				m_localVAs = new VirtualAddress[localCount];
				for (var i = 0; i < m_localVAs.Length; i++)
				{
					m_localVAs[i] = CreateVAForLocal(i);
				}

				m_localInfo = new LocalVariableInfo[localCount];
				m_locals = new Slot[localCount];
				for (var i = 0; i < localCount;  i++)
				{
					var vt = locals[i].LocalType;

					m_localInfo[i] = locals[i];
					m_locals[i] = VM.GetDefaultValueForType2(vt);
				}
			}
		}

		public int GetLocalCount()
		{
			return m_locals == null ? 0 : m_locals.Length;
		}

		
		public Slot GetArg(int argIdx)
		{
			return m_args[argIdx];
		}

		public void SetArg(int argIdx, Slot value)
		{
			m_args[argIdx] = value;
		}

		public Type GetArgType(int argIdx)
		{
			return Utility.GetArgType(this.Method, argIdx);
		}

		public Type GetLocalType(int idx)
		{
			return m_localInfo[idx].LocalType;
		}

		public Slot GetLocal(int localIndex)
		{
			Assert.Verify(localIndex >= 0 && localIndex < m_locals.Length, "Local variable index out of bounds");
			var s = m_locals[localIndex];
			// A null entry is replaced by the default for the declared local type and cached, so
			// later reads return that same slot.
			if (s == null)
			{
				s = VM.GetDefaultValueForType2(m_localInfo[localIndex].LocalType);
				m_locals[localIndex] = s;
			}
			return s;
		}

		public void SetLocal(int localIdx, Slot value)
		{
			// Without local info, the value is stored without conversion or type check.
			if (m_localInfo != null)
			{
				Assert.Verify(localIdx >= 0 && localIdx < m_locals.Length, "Local variable index out of bounds");
				var localT = m_localInfo[localIdx].LocalType;

				// we don't check for this slot type mismatch in impl slot implementations
				// because primitives will work whatever type they are assigned
				value = VM.TryAutoMarshal(value, localT);
				Stuff.AssertThrowIsInst(value, localT, false);
			}

			// Growth keeps existing slots and sizes the array to exactly localIdx + 1. For
			// example, length 2 and index 4 give a length-5 array, with indices 2 and 3 null.
			if (m_locals == null)
				m_locals = new Slot[localIdx + 1];
			else if (m_locals.Length <= localIdx)
			{
				var migrated = new Slot[localIdx + 1];
				m_locals.CopyTo(migrated, 0);
				m_locals = migrated;
			}
			m_locals[localIdx] = value;
		}

		public VirtualAddress GetVAForLocal(int localIdx)
		{
			return m_localVAs[localIdx] ;
		}
		public VirtualAddress GetVAForArg(int argIdx)
		{
			return m_argVAs[argIdx];
		}


		public Slot[] GetRawLocals()
		{
			return m_locals;
		}

		public string FormatLocal(int index)
		{
			// Any formatting failure, including an out-of-range index, becomes a line naming the
			// exception type and message instead of propagating.
			try
			{
				return String.Format(CultureInfo.InvariantCulture, "   [{0}] {1}", index, m_locals[index]);
			}
			catch (Exception ex)
			{
				return String.Format(CultureInfo.InvariantCulture, "   [{0}] ({1}) {2}", index, ex.GetType().Name, ex.Message);
			}
		}

		public string FormatArg(int index)
		{
			try
			{
				return String.Format(CultureInfo.InvariantCulture, "   [{0}] {1}", index, m_args[index]);
			}
			catch (Exception ex)
			{
				return String.Format(CultureInfo.InvariantCulture, "   [{0}] ({1}) {2}", index, ex.GetType().Name, ex.Message);
			}
		}

		private VirtualAddress CreateVAForLocal(int i)
		{
			// The fresh object gives each address its own identity, so no two locals, arguments or
			// frames share one.
			return new VirtualAddress(new object(), 0);
		}

		private VirtualAddress CreateVAForArg(int i)
		{
			return new VirtualAddress(new object(), 0);
		}
	}
}
