using System;
using System.Collections;
using System.Security.Permissions;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// This is the base class used to define context. Events, Properties and 
	/// ContextConnectors are descendents of this class. This is the heart of the logging API.
	/// </summary>
	public abstract class ContextItem : ILogContext, IDisposable
	{
		#region Fields

		/// <summary>
		/// Explicit, so disposing via a using block completes the item without exposing Dispose on
		/// the public surface.
		/// </summary>
		void IDisposable.Dispose()
		{
			Complete();
		}

		internal const string LogLinkSerializationStr = "LogLinkInfo";

		#endregion

		#region Constructor

	    internal ContextItem()
		{
		}

		#endregion

		#region Internal methods

        internal abstract void Persist(ILogSinkDistributor sink);

		internal virtual void Complete()
		{
		}

		/// <summary>
		/// This returns "filtered" sinks that will be used by the distributor
		/// </summary>
		internal virtual ICollection GetFilteredSinks()
		{
			// Goes through the singleton, so this creates LogApi and parses the configuration if
			// nothing has yet.
			LogConfigSettings config = LogApi.Singleton().ConfigSettings;

			// ConfiguredSinks creates its table on read and so is not null here; an empty table
			// yields an empty collection.
			if (config.ConfiguredSinks == null)
				return new ArrayList();

			return config.ConfiguredSinks.Values;
		}

		internal virtual void PersistEndTime(ILogSinkDistributor sink)
		{
		}

		internal virtual void PersistProperties(ILogSinkDistributor sink)
		{
		}

		#endregion
	}
}
