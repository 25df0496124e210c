#region Using directives

using System;
using System.Collections;


#endregion

namespace Minerex.Financial.Core.Logging
{
	/// <summary>
	/// Class the holds a property and its value criteria
	/// </summary>
	internal class PropertyFilter 
	{
		//PropertyFilter(property->Criteria1,Criteria2,Criteria3,...)
		//Algorithm -> Finds Properties that equal the PropertyFilter.PropertyName and returns success if any 
		//			   of the values match ANY of the ValueCriteria
		private string propertyName;
		
		//Value criteria
		private ArrayList valueCriteria;

        /// <summary>
        /// The property name is never null, because the constructor rejects null.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return propertyName;
            }
        }
        public ArrayList ValueCriteria
        {
            get
            {
                return valueCriteria;
            }
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="property">The property name, cannot be null.</param>
		/// <param name="criteria">the list of value criteria.</param>
		internal PropertyFilter(string property, ArrayList criteria)
		{
			// A null criteria list becomes a single wildcard criterion. An empty list is stored as
			// is and makes IsMatch return true for every event.
			if ( property == null )
			{
				throw new ArgumentNullException("property");
			}
			propertyName = property;
			if ( criteria == null )
			{
				//no criteria matches every event that has the specified property
				valueCriteria = new ArrayList();
                valueCriteria.Add(new PropertyValueCriteria(null,PropertyValueCriteria.MatchType.WildCard.ToString()));
				return;
			}
            valueCriteria = criteria;
		}

		/// <summary>
		/// IsMatch tells whether any value of the filtered property matches the value criteria.
		/// </summary>
		/// <param name="properties">The properties of the event.</param>
		/// <returns>A boolean value that tells if the event log matched the filter criteria for a sink.</returns>
		public bool IsMatch(MultiListDictionary properties)
		{
            
            // An empty criteria list matches even events with no properties at all, because this
            // check runs before the null check.
            if (valueCriteria.Count == 0)
            {
                return true;
            }
        
			if (properties == null)
			{
                return false;
			}

            //Based on the specified algorithm
            foreach (PropertyValueCriteria criteria in valueCriteria)
            {
                if ( IsPropValCriteriaMatch( propertyName,criteria,properties)) 
				{
					return true;
				}            
			}

			return false;
		}

		/// <summary>
		/// True if any value of the property matches. Several values per property are possible,
		/// since the dictionary holds lists.
		/// </summary>
		private bool IsPropValCriteriaMatch(string property, 
									PropertyValueCriteria propValCrit,
									MultiListDictionary eventProperties)
		{
			ArrayList evtPropValList= eventProperties[property];
			foreach(string evtPropVal in evtPropValList)
			{
				if (propValCrit.IsMatch(evtPropVal))
				{
					return true;
				}
			}
			return false;
		}
	}


	/// <summary>
	/// Criteria class used for match property values.
	/// </summary>
	internal class PropertyValueCriteria
	{
		internal enum MatchType
		{
			ExactMatch	,
			Contains	,
			WildCard
		}

		private string valToMatch;
		private MatchType matchType;

        public string ValueToMatch
        {
            get
            {
                return valToMatch;
            }
        }      
        public MatchType MatchTypeToUse
        {
            get
            {
                return matchType;
            }
        }

		/// <summary>
		/// Constructor saves the information in the value criteria. 
		/// </summary>
		/// <param name="val"> The value to match, cannot be null if strMatchType is not equal to
		///	"WildCard"</param>
		/// <param name="strMatchType"> The string representation of the match type. If this is null
		/// then the default of ExactMatch is assumed.  The Match type should be one of the following
		/// (case insensitive)
		///		"ExactMatch"	, 
		///		"Contains"	, 
		///		"WildCard"
		/// </param>
		/// <exception cref="ArgumentNullException">If val is null and strMatchType is not equal to
		///	"WildCard".</exception>
		/// <exception cref="ArgumentException">If strMatchType is not a valid string value.</exception>
		internal PropertyValueCriteria( string val, string strMatchType)
		{
			// A null match type defaults to ExactMatch. Names are compared case-insensitively
			// against the enum member names.
			if ( strMatchType == null )
			{
				strMatchType = MatchType.ExactMatch.ToString();
			}

			MatchType typeOfMatch;

			if ( string.Compare( strMatchType, MatchType.ExactMatch.ToString(), true) == 0 )
			{
				typeOfMatch = MatchType.ExactMatch;
			}
			else if ( string.Compare( strMatchType, MatchType.Contains.ToString(), true) == 0 )
			{
				typeOfMatch = MatchType.Contains;
			}
			else if ( string.Compare( strMatchType, MatchType.WildCard.ToString(), true) == 0 )
			{
				typeOfMatch = MatchType.WildCard;
			}
			else
			{
				throw new ArgumentException("Invalid strMatchType param=" + strMatchType,"strMatchType");
			}

			if ( val == null && typeOfMatch != MatchType.WildCard)
			{
				throw new ArgumentNullException("val","val parameter cannot be null if matchType not WildCard, matchType=" + strMatchType);
			}

			valToMatch = val;
			// A null value is allowed only for WildCard and is stored as "*". After construction
			// valToMatch is never null.
			if ( valToMatch == null )
			{
				valToMatch = "*";
			}

			matchType = typeOfMatch;
		}	

		/// <summary>
		/// Checks whether the property value specified by valueToMatch field matches the specified value
		/// val, using the match type specified by matchType field.
		/// </summary>
		/// <param name="val">A property value string.</param>
		/// <returns>True if the criteria matches the specified value, false otherwise</returns>
		public bool IsMatch(string val)
		{
			if ( valToMatch == null)
			{				
				return false;
			}			
			switch(matchType)
			{
				case MatchType.ExactMatch:
					// This is ordinal and case-sensitive, and a null val matches nothing.
					return valToMatch == val;
				case MatchType.Contains:
					// A substring search that is culture-sensitive and case-sensitive. A null val
					// throws NullReferenceException.
					return ( val.IndexOf(valToMatch) != -1 );
				case MatchType.WildCard:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Converts the value criteria to a string
		/// </summary>
		/// <returns>A string that represents the value criteria.</returns>
		public override string ToString()
		{
			return valToMatch +":" + matchType.ToString();
		}					
	}    
}
