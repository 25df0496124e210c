using System;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Kind of a logged event. The values are bit flags matched against the sinks' category masks:
	/// the trace categories take the two low bits, Audit to FatalError make up the default mask
	/// 0xFC, and the remaining categories have bits of their own above it.
	/// </summary>
	[Flags]
	public enum Category : uint
	{
		None		= 0x000,
		TraceLow	= 0x001,
		TraceHigh	= 0x002,
		FatalError	= 0x004,
		Error		= 0x008,
		Security	= 0x010,
		Warning		= 0x020,
		Info		= 0x040,
		Audit		= 0x080,
		Auditing	= 0x100,
		Exception	= 0x200,
		Reliability	= 0x400
	}
}
