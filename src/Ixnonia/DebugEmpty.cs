/*
 * Declares an empty serializable class with only a parameterless constructor.
 */
using System;
namespace Ixnonia
{
	[System.Serializable]
	public class DebugEmpty
	{
		public DebugEmpty() { ; }
	}
}
