using System;
using System.Diagnostics;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
    /// Class that implements a property-type ILogContextItem.
	/// </summary>
	[Serializable]
	internal abstract class PropertyContextItem : ContextItem
	{
		#region private variables

		// Typesafe property name.
		readonly private ILogProperty _property;
		
		// Any ole property name.
		readonly private string _stringProperty;
		
		#endregion

		#region constructors

		/// <summary>
		/// Constructor - takes a typesafe property.
		/// </summary>
		/// <param name="previous">The previous log context item</param>
		/// <param name="property">The property name</param>
		protected PropertyContextItem(ContextItem previous, ILogProperty property) : base (previous)
		{
			// Debug.Assert checks only in debug builds; in release a null property leaves both
			// names null, so PropertyName returns null.
			Debug.Assert(property != null, "Can't use a null property");
			this._property = property;
		}

		/// <summary>
		/// Constructor - takes an enumeration property.
		/// </summary>
		/// <param name="previous">The previous log context item</param>
		/// <param name="property">The property name</param>
		protected PropertyContextItem(ContextItem previous, Enum property) : base (previous)
		{
			Debug.Assert(property != null, "Can't use a null property");
			this._stringProperty = property != null ? property.ToString() : null;
		}

		/// <summary>
		/// Constructor - takes a string property.
		/// </summary>
		/// <param name="previous">The previous log context item</param>
		/// <param name="property">The property name</param>
		protected PropertyContextItem(ContextItem previous, string property) : base (previous)
		{
			Debug.Assert(property != null && property != string.Empty, "Can't use a null or empty string property name");
			this._stringProperty = property;
		}
		#endregion
		
		#region protected properties

		/// <summary>
		/// Returns the name of the property.
		/// </summary>
		protected string PropertyName
		{
			get 
			{
				// A typed property takes precedence; the string name is used only when no
				// ILogProperty was given.
				return _property != null ? _property.ToString() : _stringProperty;	
			}
			
		}

		/// <summary>
		/// Returns the name of the property sequence number.
		/// </summary>
		protected int PropertySeqNum
		{
			get 
			{
				// Enum and string properties have no sequence number and always report 0.
				return _property != null ? _property.SequenceNumber : 0;	
			}
		}

		#endregion 
	}
}
