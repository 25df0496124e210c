using System;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Contains static methods and operators for manipulating the global context with support for 
	/// fluent interface chaining
	/// All methods are exception safe when AllowLoggingExceptions configuration is false
	/// </summary>
	public sealed class ContextBuilder
	{
		/// <summary>
		/// Set once by the static constructor; null means every Add overload skips the call and
		/// returns null.
		/// </summary>
		static readonly IContextBuilderApi _contextApi = null;
		static readonly LogConfigSettings _configSettings = null;
		
		/// <summary>
		/// Private constructor - this class cannot be instantiated 
		/// </summary>
		private ContextBuilder()
        {
        }
        
        /// <summary>
		/// Static constructor
		/// </summary>
		static ContextBuilder()
		{
			// Any failure here is logged to the default error target and rethrown, so the type
			// fails to initialize and every later use of ContextBuilder throws
			// TypeInitializationException, whatever AllowExceptions says.
			try
			{
				_contextApi = LogApi.Singleton().ContextApi;
				_configSettings = LogApi.Singleton().ConfigSettings;
			}
			catch (Exception ex)
			{
				_contextApi = null;
				// The error log file path is passed as null because the configuration settings may
				// not have been obtained yet.
				Utility.WriteError(ex, null);
				throw;
			}
		}
		/// <summary>
		/// Context builder method that adds name/value pairs to the context.
		/// By definition, the lifetime of the name/value pairs added using the context API is for the life of the Current AppDomain
		/// </summary>
		/// <remarks>This method assumes there is only one AppDomain/Thread</remarks>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="property">An enumeration value of a class type</param>
		/// <param name="propertyValue">A string value</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, Enum property, string propertyValue)
		{
			// Every overload follows the same pattern: delegate to the context API, log failures
			// to the configured error file, and rethrow only when AllowExceptions is set.
			// Otherwise the caller gets null, which starts a new context if it is passed back in.
			if (_contextApi != null)
			{
				try
				{		
					return _contextApi.Add(context, property, propertyValue);
				}
				catch (Exception ex)
				{
					// The error is written before the rethrow decision, so it is logged whether or
					// not the exception reaches the caller.
					Utility.WriteError(ex, _configSettings.ErrorLogFile);
					if (_configSettings.AllowExceptions)
						throw;
				}
			}
			// Reached only when the context API is missing or an exception was swallowed; callers
			// chaining Add calls then begin again from an empty context.
			return null;
		}

		/// <summary>
		/// Context builder method that adds name/value pairs to the context.
		/// By definition, the lifetime of the name/value pairs added using the context API is for the life of the Current AppDomain
		/// </summary>
		/// <remarks>This method assumes there is only one AppDomain/Thread</remarks>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="property">An enumeration value of a class type</param>
		/// <param name="propertyValue">A double value</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, Enum property, double propertyValue)
		{
			if (_contextApi != null)
			{
				try
				{		
					return _contextApi.Add(context, property, propertyValue);
				}
				catch (Exception ex)
				{
					Utility.WriteError(ex, _configSettings.ErrorLogFile);
					if (_configSettings.AllowExceptions)
						throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Context builder method that adds name/value pairs to the context.
		/// By definition, the lifetime of the name/value pairs added using the context API is for the life of the Current AppDomain
		/// </summary>
		/// <remarks>This method assumes there is only one AppDomain/Thread</remarks>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="property">An enumeration value of a class type</param>
		/// <param name="propertyValue">An integer value</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, Enum property, int propertyValue)
		{
			if (_contextApi != null)
			{
				try
				{		
					return _contextApi.Add(context, property, propertyValue);
				}
				catch (Exception ex)
				{
					Utility.WriteError(ex, _configSettings.ErrorLogFile);
					if (_configSettings.AllowExceptions)
						throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Context builder method that adds name/value pairs to the context.
		/// By definition, the lifetime of the name/value pairs added using the context API is for the life of the Current AppDomain
		/// </summary>
		/// <remarks>This method assumes there is only one AppDomain/Thread</remarks>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="property">An enumeration value of a class type</param>
		/// <param name="propertyValue">An enumeration value of a class type</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, Enum property, Enum propertyValue)
		{
			if (_contextApi != null)
			{
				try
				{		
					return _contextApi.Add(context, property, propertyValue);
				}
				catch (Exception ex)
				{
					Utility.WriteError(ex, _configSettings.ErrorLogFile);
					if (_configSettings.AllowExceptions)
						throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Context builder method that adds a name/value pair to the context
		/// By definition, the lifetime of the name/values pairs added using the context API is for the life of the current AppDomain
		/// </summary>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="property">A property name</param>
		/// <param name="propertyValue">A property value</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, string property, string propertyValue)
		{
			if (_contextApi != null)
			{
				try
				{		
					return _contextApi.Add(context, property, propertyValue);
				}
				catch (Exception ex)
				{
					Utility.WriteError(ex, _configSettings.ErrorLogFile);
					if (_configSettings.AllowExceptions)
						throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Context builder method that adds a name/value pair to the context
		/// By definition, the lifetime of the name/values pairs added using the context API is for the life of the current AppDomain
		/// </summary>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="property">A property name</param>
		/// <param name="propertyValue">A property value</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, string property, double propertyValue)
		{
			if (_contextApi != null)
			{
				try
				{		
					return _contextApi.Add(context, property, propertyValue);
				}
				catch (Exception ex)
				{
					Utility.WriteError(ex, _configSettings.ErrorLogFile);
					if (_configSettings.AllowExceptions)
						throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Context builder method that adds a name/value pair to the context
		/// By definition, the lifetime of the name/values pairs added using the context API is for the life of the current AppDomain
		/// </summary>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="property">A property name</param>
		/// <param name="propertyValue">A property value</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, string property, int propertyValue)
		{
			if (_contextApi != null)
			{
				try
				{		
					return _contextApi.Add(context, property, propertyValue);
				}
				catch (Exception ex)
				{
                    Utility.WriteError(ex, _configSettings.ErrorLogFile);
                    if (_configSettings.AllowExceptions)
                        throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Context builder method that adds a name/value pair to the context
		/// By definition, the lifetime of the name/values pairs added using the context API is for the life of the current AppDomain
		/// </summary>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="property">A property name</param>
		/// <param name="propertyValue">A enumeration</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, string property, Enum propertyValue)
		{
			if (_contextApi != null)
			{
				try
				{
					return _contextApi.Add(context, property, propertyValue);
				}
				catch (Exception ex)
				{
					Utility.WriteError(ex, _configSettings.ErrorLogFile);
					if (_configSettings.AllowExceptions)
						throw;
				}
			}
			return null;
		}

		/// <summary>
		/// Context builder method that adds name/value pairs to the context
		/// By definition, the lifetime of the name/values pairs added using the context API is for the life of the current AppDomain
		/// </summary>
		/// <param name="context">The current context - pass 'null' to start a new context</param>
		/// <param name="properties">A dictionary of property name and property values</param>
		/// <returns>The updated context</returns>
		public static ILogContext Add(ILogContext context, System.Collections.IDictionary properties)
		{
			// The dictionary is handed over whole; how duplicate or null keys are handled is
			// decided by the context API.
			if (_contextApi != null)
			{
				try
				{		
					return _contextApi.Add(context, properties);
				}
				catch (Exception ex)
				{
					Utility.WriteError(ex, _configSettings.ErrorLogFile);
					if (_configSettings.AllowExceptions)
						throw;
				}
			}
			return null;
		}
	}
}
