#region Using directives

using System;
using System.Collections;
using Minerex.Financial.Core.Logging.Common;

#endregion

namespace Minerex.Financial.Core.Logging
{	
	#region SinkFilterManager

	/// <summary>
	/// LogServicesSinkFilterManager class that collects together all the filters
	/// applicable for a sink.	
	/// </summary>
	internal class SinkFilterManager
	{
		/// <summary>
		/// Defaults to Audit, FatalError, Error, Security, Warning and Info. TraceLow and TraceHigh
		/// pass only through a filter group.
		/// </summary>
		private CategoryFilter snkCatFilter;

		//Array of FilterGroup/Category pairs
		//The filter group and Category criteria together forms an or criteria
		private ArrayList filterGroups;

		#region SinkFilterManager interface

		/// <summary>
		/// This the category filter for a sink
		/// </summary>
		public CategoryFilter SinkCategoryFilter
		{
			get
			{
				return snkCatFilter;
			}
			set
			{
				snkCatFilter = value;
			}
		}

		/// <summary>
		/// The set of filter groups used by a cat
		/// </summary>
		public ArrayList FilterGroups
		{
			get
			{
				// This is a shallow copy. Callers can reorder or drop entries without affecting
				// this manager, but the FilterGroup objects are shared.
				return filterGroups.Clone() as ArrayList;
			}
		}

		/// <summary>
		/// The number of filter groups
		/// </summary>
		public int NumFilterGroups
		{
			get
			{
				return filterGroups.Count;
			}
		}

		#endregion

		#region SinkFilterManager construction

		/// <summary>
		/// Default constructor for a sink filter manager.
		/// </summary>		
		/// <remarks>
		/// The catFilter is initialized to Category.Audit | Category.FatalError | Category.Error |
		/// Category.Security | Category.Warning | Category.Info.</remarks>
		public SinkFilterManager()
		{			
			snkCatFilter		= new CategoryFilter((uint)(Category.Audit|Category.FatalError|Category.Error|Category.Security|Category.Warning|Category.Info));
			filterGroups		= new ArrayList();
		}
		#endregion

		#region SinkFilterManager Operations

		/// <summary>
		/// Adds a filter group to the filter manager
		/// </summary>
		/// <param name="filtGrp">The filter group to add.</param>
		public void AddFilterGroup(FilterGroup filtGrp)
		{
			if ( filtGrp == null )
			{
				return;
			}

			filterGroups.Add(filtGrp);
		}

		/// <summary>
		/// Replaces the non-permanent groups with newFiltGroups and keeps every permanent one. A
		/// null list changes nothing, while an empty list drops all non-permanent groups.
		/// </summary>
		public void ResetFilterGroups(ArrayList newFiltGroups)
		{
            if (newFiltGroups == null)
            {
                return;
            }
                ArrayList permFiltGrps = new ArrayList(filterGroups.Count);
                foreach (FilterGroup fltr in filterGroups)
                {
                    if (fltr != null  && fltr.IsPermanent)
                    {
                        //add all the permanent filter groups
                        permFiltGrps.Add(fltr);
                    }
                }

                // New groups go first and permanent ones after, so a match is found in the new
                // groups before the permanent ones.
                filterGroups.Clear();
				//start with the new ones first
                //that way the latest updated filter group will take precedence on iteration
                //in the FilterGroups.IsMatch() func
                filterGroups.AddRange(newFiltGroups);
                filterGroups.AddRange(permFiltGrps);
		}

		/// <summary>
		/// Checks a log events attributes (Category, property)
		/// against the category filter and the property filter.
		/// It also checks the condition against the group filter.
		/// </summary>
		/// <param name="eventCode"> The event code of the event</param>
		/// <param name="category"> The category of the event.</param>		
		/// <param name="properties"> The property map of the event.</param>			
		/// <returns>A boolean value that tells if the event log matched the filter criteria.</returns>
		public bool IsMatch(string eventCode,
							Category category,
							MultiListDictionary properties)
		{
			//snkCatFilter is an or filter
			//if there is a match pass away
			if (snkCatFilter != null && snkCatFilter.IsMatch(category) )
			{
				return true;
			}

			//filterGroups is itself an or filter
			foreach (FilterGroup filterGrp in filterGroups)
			{
				if ( filterGrp != null && filterGrp.IsMatch(eventCode,category,properties))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps only the permanent groups, so config-defined filters survive and runtime updates
		/// are discarded. A new list is assigned, so earlier clones are unaffected.
		/// </summary>
		public void RemoveAllFilterUpdates()
		{
			ArrayList permFilterGroups = new ArrayList(filterGroups.Count);
			//The dispatch will always have (hopefully one and only one) set of updates
			//plus the FilterGroup objects as read from the config file
			//find and remove the updates
			foreach (FilterGroup filterGrp in filterGroups)
			{
				if ( filterGrp != null && filterGrp.IsPermanent)
				{
					//permanent filter group from handler
					permFilterGroups.Add(filterGrp);
				}
			}

			filterGroups = permFilterGroups;
		}
		#endregion
		
	}
	#endregion

	#region EventCodeFilter
	/// <summary>
	/// Class for filtering on event codes
	/// </summary>
	/// <remarks>The class maintains a list of possible event code prefixes. The IsMatch method
	/// returns true if any of them is a prefix of the event code in
	/// EventContext</remarks>
	internal class EventCodeFilter
	{
		private ArrayList eventCodeList;
        public ArrayList EventCodeList
        {
            get
            {
				return eventCodeList.Clone() as ArrayList;
            }
        }
	
		/// <summary>
		/// Default constructor.
		/// </summary>
		public EventCodeFilter()
		{
			eventCodeList = new ArrayList();
		}

		/// <summary>
		/// Adds strings representing event codes to the list
		/// </summary>
		/// <param name="eventCodes">The event codes to add.</param>
		public void AddEventCodes(ArrayList eventCodes)
		{
			foreach(string evtCode in eventCodes)
			{
				AddEventCode(evtCode);
			}
		}

		/// <summary>
		/// A code must be non-empty and end in ".*". The trailing characters in
		/// Constants.EventCodeSuffixChars are trimmed before storing, and repeats are kept.
		/// </summary>
		public void AddEventCode(string eventCode)
		{
			if ( eventCode == null || eventCode.Length == 0)
			{
				throw new ApplicationException("String specifying the event code to be filtered cannot be null or empty");
			}
			if (!eventCode.EndsWith(".*"))
			{
				throw new ApplicationException("String specifying the event code to be filtered must end in .*");
			}
			eventCodeList.Add( eventCode.TrimEnd(Common.Constants.EventCodeSuffixChars));
		}

		/// <summary>
		/// Tells if a specific event code string matches any of the event codes in the filter.
		/// </summary>
		/// <param name="eventCode">the event code to match.</param>
		/// <returns>true if it matches, false otherwise.</returns>
		public bool IsMatch(string eventCode)
		{
			if ( eventCode == null)
			{
				return false;
			}
			//Algorithm : Find if any of the event codes is a prefix of this one
			//This is an or filter so just one match will be enough
			foreach (string evtCode in eventCodeList)
			{
				// This is a prefix test by StartsWith, which is culture-sensitive. The first
				// stored prefix that matches accepts the event, and a null event code never
				// matches.
				if (evtCode != null && eventCode.StartsWith(evtCode))
				{
					return true;
				}
			}
			return false;			
		}
	}
	#endregion	
}
