/*
 * Property items form a backward chain of context items, and each holds one name and value. A
 * property's sequence number is one more than that of the property directly before it, and it
 * starts again at 1 after a non-property item. PersistProperties walks the chain from newest to
 * oldest and sends each property to the distributor. Serialization replaces a property item with
 * its encoded link text and records the type as EventItem.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Minerex.Financial.Core.Logging.Common;

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Base class for property items
	/// </summary>
	internal abstract class PropertyContextItem : ContextItem
	{

		protected ContextItem _previous;

		protected readonly string _propertyStr;
		protected readonly Enum  _propertyEnum;
		protected int _seqNum;

		/// <summary>
		/// The field initializer runs before the constructor body, so LogApi must already be usable
		/// when a property item is created.
		/// </summary>
		protected ILoggerApi logger = LogApi.Singleton().LoggerApi;

		internal PropertyContextItem(ContextItem previous, Enum property)
		{
			Init(previous);

			if (property != null)
			{
				_propertyEnum = property;
				_propertyStr = Common.Utility.ConvertToString(property);
			}
			else
			{
				// A null enum gives the marker InternalProperty.Null and an empty name.
				_propertyEnum = InternalProperty.Null;
				_propertyStr = String.Empty;
			}
		}

		internal PropertyContextItem(ContextItem previous, string property)
		{
			Init(previous);

			if (property != null)
			{
				_propertyStr = property;
				// A property given by a string name carries InternalProperty.String as its enum
				// marker.
				_propertyEnum = InternalProperty.String;
			}
			else
			{
				_propertyStr = String.Empty;
				_propertyEnum = InternalProperty.Null;
			}
		}

		private void Init(ContextItem previous)
		{
			_previous = previous;
			_seqNum = 1;

			if (_previous != null)
			{
				PropertyContextItem prevAsProp = _previous as PropertyContextItem;

				if (prevAsProp != null)
				{
					// For example, with the chain event, A, B, the property A gets 1 because its
					// predecessor is an event, and B gets 2.
					_seqNum = prevAsProp.PropertySeqNum + 1;
				}
			}
		}
		
		internal override ICollection GetFilteredSinks()
		{
			// Property items contribute no sinks of their own.
			return new ArrayList();
		}

		internal override void PersistProperties(ILogSinkDistributor sink)
		{
			// The walk stops at the first item that is not a property, so properties that sit
			// before an earlier event are not sent by this call.
			for (PropertyContextItem item = this; item != null; item = item.Previous as PropertyContextItem)
			{
				item.Persist(sink);
			}
		}

		internal abstract string GetValueAsString();

		internal string PropertyName
		{
			get
			{
				return _propertyStr;
			}
		}

		internal ContextItem Previous
		{
			get
			{
				return _previous;
			}
		}
		internal int PropertySeqNum
		{
			get
			{
				return _seqNum;
			}
		}

		protected void SerializationHelper(SerializationInfo info, StreamingContext context)
		{
			string linkStr = logger.EncodeLogLinkInfo(this);
			info.AddValue(LogLinkSerializationStr, linkStr);
			// SetType makes deserialization build an EventItem from the LogLinkInfo value instead
			// of a StringPropertyItem.
			info.SetType(typeof(EventItem));
		}
	}

	/// <summary>
	/// A string property item
	/// </summary>
	[Serializable]
	internal sealed class StringPropertyItem : PropertyContextItem, ISerializable
	{
		private string _propertyValue;

		internal StringPropertyItem(ContextItem previous, Enum property, string propertyValue) : base (previous, property)
		{
			_propertyValue = propertyValue;
		}

		internal StringPropertyItem(ContextItem previous, string property, string propertyValue) : base(previous, property)
		{
			_propertyValue = propertyValue;
		}

		internal override void Persist(ILogSinkDistributor sink)
		{
			sink.Add(PropertyName, _propertyValue, PropertySeqNum);
		}

		internal override string GetValueAsString()
		{
			return _propertyValue;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper(info, context);
		}
	}
}
