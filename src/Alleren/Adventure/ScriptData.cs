/*
 * Base of every script step. Each instance gets a number from a shared static counter, so SeqNo
 * follows construction order across all subclasses, starting at 1. Subclass constructors may set
 * TypeName to their own type; otherwise it stays null.
 */
using System;

namespace Alleren.Adventure
{
	/// <summary>
	/// シナリオの最小単位
	/// </summary>
	public class ScriptData
	{
		private static int s_sSeqNo;
		private int m_sSeqNo;
		public Type TypeName;

		public ScriptData()
		{
			s_sSeqNo++;
			this.m_sSeqNo = s_sSeqNo;
		}

		public int SeqNo {
			get {
				return this.m_sSeqNo;
			}
		}
	}
}
