using System;
using System.Collections;

namespace Minerex.Financial.Core.Logging
{
    /// <summary>
    /// This is an internal class that implements a filter group.  A filter group is made up of
    /// a category filter, an optional event code filter and multiple unnamed property filters.
    /// </summary>
    internal class FilterGroup
	{
		#region public properties

		/// <summary>
        /// Returns the category filter for the current filter group.
        /// </summary>
        public CategoryFilter GroupCategoryFilter
        {
            get { return groupCatFilter; }
        }

        /// <summary>
        /// Returns the event code filter for the current filter group.
        /// </summary>
        public EventCodeFilter EvtCodeFilter
        {
            get { return eventCodeFilter; }
        }

        /// <summary>
        /// Returns the property filters associated with the filter group.
        /// </summary>
        public ArrayList PropertyFilterList
        {
            // A shallow copy is returned, so callers cannot add or remove filters, but the filter
            // objects themselves are shared.
            get { return (ArrayList)propertyFilters.Clone(); }
        }

        /// <summary>
        /// The option to make a filter group permanent or temporary.  By making a filter group 
        /// permanent, the filter must be updated through configuration.  By making it temporary,
        /// the filter group will automatically be reset to disabled after any log to a log event
        /// source.
        /// </summary>
        public bool IsPermanent
        {
            get { return isPermanent; }
        }

		/// <summary>
		/// THe log sink name i.e., output destination
		/// </summary>
		public string SinkName
		{
			get {return sinkName;}
			set {sinkName = value;}
		}
		#endregion
    
		#region private fields

		CategoryFilter groupCatFilter;
		EventCodeFilter eventCodeFilter;
		ArrayList propertyFilters;
		bool isPermanent;
		string sinkName = string.Empty;
		#endregion
	   
		#region constructors and destructors
        /// <summary>
        /// Constructs a new filter group.  This constructor is used by
        /// code to set up a dynamic filter grouop (isPermanent = false)
        /// and by the configuration reader to set up a permanent filter
        /// group (isPermanent = true).
        /// </summary>
        /// <param name="groupCatFilter">the category filter associated with this
        /// filter group.</param>
        /// <param name="isPermanent">indicates whether this is a temporary or
        /// permanent filter group</param>
        public FilterGroup(CategoryFilter groupCatFilter, bool isPermanent)
        {
            // Because this is enforced here, the null check on groupCatFilter in IsMatch always
            // passes.
            if (groupCatFilter == null)
            {
                
					throw new ArgumentNullException("groupCatFilter", "Group catgeory filter cannot be null in a FilterGroup");
            }

            this.groupCatFilter = groupCatFilter;
            eventCodeFilter = null;
            propertyFilters = new ArrayList();
            this.isPermanent = isPermanent;
        }
		#endregion

		#region methods

        /// <summary>
        /// Sets the event code filter for the current filter group.  Passing null
        /// will remove the event code filter.
        /// </summary>
        /// <param name="evtCodeFilter">the event code filter for the filter group,
        /// or null to remove the event code filter</param>
        public void SetEventCodeFilter(EventCodeFilter evtCodeFilter)
        {
            eventCodeFilter = evtCodeFilter;
        }

        /// <summary>
        /// Adds multiple property filters to the current filter group.
        /// </summary>
        /// <param name="propFilters">the property filters to add to the filter group</param>
        public void AddPropertyFilters(ArrayList propFilters)
        {
            // Every element must be a PropertyFilter or the cast in foreach throws; null entries
            // are skipped by AddPropertyFilter.
            foreach (PropertyFilter filter in propFilters)
            {
                AddPropertyFilter(filter);
            }
        }

        /// <summary>
        /// Adds a new property filter to the current filter group.
        /// </summary>
        /// <param name="propFilter">the PropertyFilter to add to the filter group.</param>
        public void AddPropertyFilter(PropertyFilter propFilter)
        {
            if (propFilter == null)
            {
                return;
            }

            propertyFilters.Add(propFilter);
        }

        /// <summary>
        /// Checks if a given log event matches the current filter, by matching the
        /// event code, category and any other named properties.  The category must
        /// always be passed.  If the event code is not used in the current filter
        /// event code filter, it can be passed as a null.  If the filter group does
        /// not contain an event code filter, then the event code parameter is ignored.
        /// If only the event code is specified in a log event, any filters with an
        /// event code filter and a property filter will not match because they require
        /// both to match.  Also, any filters with NOT for the event code type will match
        /// because the event code does not match (i.e., 'NOT any existing value').  The
        /// property filters can be null if there are no property filters specified in
        /// the filter group.  If there are no property filters for a given filter
        /// group, then all log events that match against this filter group's category
        /// and event code will return a match.
        /// </summary>
        /// <param name="eventCode">the event code to match.  This value can be null if
        /// the filter group filter does not have an event code filter.</param>
        /// <param name="category">the category to match</param>
        /// <param name="properties">the non-reserved named properties to match</param>
        /// <returns>true if the log event parameters match the filter group, false
        /// otherwise</returns>
        public bool IsMatch(
			string          eventCode, 
			Category        category,
			MultiListDictionary properties)
        {
            // If this group catgeory and the message category don't match, return
            // false.
            if (groupCatFilter != null && !groupCatFilter.IsMatch(category))
            {
                return false;
            }

			// if there is an event code filter and the event codes don't match, 
			// return false
            if (eventCodeFilter != null && !eventCodeFilter.IsMatch(eventCode))
            {
                return false;
            }
            
			// Iterate over all the property filters in the filter group.  For
			// each non-null property filter, match the named properties from 
			// log event.  If any don't match, immediately return false.
            foreach (PropertyFilter propFilter in propertyFilters)
            {
                // Filters are combined with AND, so an empty list matches any event that passes
                // the category and event code checks.
                if (propFilter != null && !propFilter.IsMatch(properties))
                {
                    return false;
                }
            }

            // If all the filters match, return true.
            return true;
        }
		#endregion   
    }
}
