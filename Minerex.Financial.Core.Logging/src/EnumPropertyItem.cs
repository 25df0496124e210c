using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Minerex.Financial.Core.Logging
{
	[Serializable]
	internal class EnumPropertyItem : PropertyContextItem, ISerializable
	{
		#region private variables

		/// <summary>
		/// property value.
		/// </summary>
		readonly protected Enum _propertyValue;

		#endregion
		
		#region constructors

		/// <summary>
		/// Constructor - takes set of values.
		/// </summary>
		/// <param name="previous">The previous log context item</param>
		/// <param name="property">The property name</param>
		/// <param name="propertyValue">The property value</param>
		internal EnumPropertyItem(ContextItem previous, Enum property, Enum propertyValue) : base(previous, property)
		{
			// A null value is allowed; GetValueAsString then returns null rather than throwing.
			_propertyValue = propertyValue;
		}

		/// <summary>
		/// Constructor - takes set of values.
		/// </summary>
		/// <param name="previous">The previous log context item</param>
		/// <param name="property">The property name</param>
		/// <param name="propertyValue">The property value</param>
		internal EnumPropertyItem(ContextItem previous, string property, Enum propertyValue) : base(previous, property)
		{
			_propertyValue = propertyValue;
		}
		#endregion

		#region internal methods
		/// <summary>
		/// Persists the event item
		/// </summary>
		/// <param name="sink">The log distributor</param>
		internal override void Persist(ILogSinkDistributor sink)
		{
			sink.Add(PropertyName, _propertyValue, PropertySeqNum);
		}

		internal override string GetValueAsString()
		{
			if (_propertyValue == null)
				return null;
			
			return _propertyValue.ToString();
		}
		#endregion

		#region ISerializable

		/// <summary>
		/// Serialization is left to SerializationHelper, which is called with the same info and
		/// context. No value specific to this class is written here.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand,SerializationFormatter=true)]
		public void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			// Calls base and serializes any state in the base class first, and then serializes the 
			//state specific to this class.
			SerializationHelper(info, context);
		}
		
		#endregion
	}
}
