/*
 * Contract for adding named properties to a log context, keyed by an Enum or a string, with
 * string, double, int or Enum values. Each Add returns the resulting context, which replaces the
 * one passed in.
 */
using System;
using System.Collections;

namespace Minerex.Financial.Core.Logging
{
	internal interface IContextBuilderApi
	{
		#region ContextBuilder Properties

		ILogContext Add(ILogContext context, IDictionary properties);

		ILogContext Add(ILogContext context, Enum property, string propertyValue);

		ILogContext Add(ILogContext context, Enum property, double propertyValue);

		ILogContext Add(ILogContext context, Enum property, int propertyValue);

		ILogContext Add(ILogContext context, Enum property, Enum propertyValue);

		ILogContext Add(ILogContext context, string property, string propertyValue);

		ILogContext Add(ILogContext context, string property, double propertyValue);

		ILogContext Add(ILogContext context, string property, int propertyValue);

		ILogContext Add(ILogContext context, string property, Enum propertyValue);
		#endregion
	}
}
