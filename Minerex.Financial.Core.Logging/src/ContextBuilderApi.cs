/*
 * Builds a log context as a chain of typed property items. Each Add passes the incoming context,
 * cast to ContextItem, into a new String, Double, Int or Enum property item and returns that new
 * item. Callers must keep the returned value and pass it to the next call. The dictionary overload
 * turns every entry into a string property and threads the context through those calls.
 */
using System;
using System.Collections;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// This class exposes the methods to add properties to context.
	/// </summary>
	internal class ContextBuilderApi  : IContextBuilderApi
	{
		#region constructors

		internal ContextBuilderApi()
		{
		}

		#endregion

		#region Context Builder methods

		public ILogContext Add(ILogContext context, IDictionary properties)
		{
			// A null dictionary, like an empty one, returns the caller's context unchanged.
			if (null == properties)
				return context;

			string	stringName = string.Empty;
			Enum	enumName = null;

			// Entries are added in the dictionary's enumeration order, each one on top of the
			// last.
			foreach (DictionaryEntry entry in properties)
			{
				// A boxed enum key is named through Utility.ConvertToString; any other key is
				// named by its ToString.
				enumName = entry.Key as Enum;
				if (enumName == null)
					stringName = entry.Key.ToString();
				else
					stringName = Utility.ConvertToString(enumName);

				// A null value is stored as an empty string, so every key still yields a property.
				if (entry.Value == null)
					context = Add(context, stringName, string.Empty);
				else
					context = Add(context, stringName, entry.Value.ToString());
			}

			return context;
		}

		public ILogContext Add(ILogContext context, Enum property, string propertyValue)
		{
			return new StringPropertyItem(context as ContextItem, property, propertyValue);
		}

		public ILogContext Add(ILogContext context, Enum property, double propertyValue)
		{
			return new DoublePropertyItem(context as ContextItem, property, propertyValue);
		}

		public ILogContext Add(ILogContext context, Enum property, int propertyValue)
		{
			return new IntPropertyItem(context as ContextItem, property, propertyValue);
		}

		public ILogContext Add(ILogContext context, Enum property, Enum propertyValue)
		{
			return new EnumPropertyItem(context as ContextItem, property, propertyValue);
		}

		public ILogContext Add(ILogContext context, string property, string propertyValue)
		{
			return new StringPropertyItem(context as ContextItem, property, propertyValue);
		}

		public ILogContext Add(ILogContext context, string property, double propertyValue)
		{
			return new DoublePropertyItem(context as ContextItem, property, propertyValue);
		}

		public ILogContext Add(ILogContext context, string property, int propertyValue)
		{
			return new IntPropertyItem(context as ContextItem, property, propertyValue);
		}

		public ILogContext Add(ILogContext context, string property, Enum propertyValue)
		{
			return new EnumPropertyItem(context as ContextItem, property, propertyValue);
		}
		#endregion
    }
}
