/*
 * Enum of property identifiers, accepted wherever an Enum property is.
 */
using System;

namespace Minerex.Financial.Core.Logging
{
	enum InternalProperty
	{
		SequenceNumber,
		Null,
		String
	}
}
