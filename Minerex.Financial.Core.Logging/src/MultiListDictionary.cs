/*
 * Wraps a ListDictionary so that one key can hold several values. The first value is stored as it
 * is. On the second Add it is moved into an ArrayList that then collects every later value. The
 * indexer hides this split by always returning an ArrayList, but Values exposes the raw mix of
 * single values and lists.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Minerex.Financial.Core.Logging
{
	//
	// This class implements a simple dictionary capable of adding multiple values to the same 
	// key.
	//
	internal class MultiListDictionary
	{
		private ListDictionary listDictionary;

		public int Count { get { return listDictionary.Count;}}
		public ICollection Keys { get { return listDictionary.Keys;}}
		public ICollection Values { get { return listDictionary.Values;}}
		
		public MultiListDictionary() 
		{
			listDictionary = new ListDictionary();
		}

		public void Add(object key, object newVal) 
		{
			if (listDictionary.Contains(key)) 
			{
				object existingVal = listDictionary[key];
				listDictionary.Remove(key);
				// A first value that is itself an ArrayList is reused as the collection rather
				// than nested. Example: Add(k,"a") then Add(k,"b") stores ["a","b"] under k.
				ArrayList strList = existingVal as ArrayList;
				if (strList == null) 
				{
					strList = new ArrayList();
					strList.Add(existingVal);
				}
				strList.Add(newVal);
				listDictionary.Add(key,strList);
			} 
			else 
			{
				listDictionary.Add(key,newVal);
			}
		}


		/// <summary>
		/// A missing key gives a new empty list and a single value gives a new one-item list, so
		/// changes to those results are lost. Once two or more values exist, the stored list itself
		/// is returned, and changes to it persist.
		/// </summary>
		public ArrayList this[object key] 
		{
			get 
			{
				ArrayList vals;
				if (listDictionary.Contains(key)) 
				{
					object retObj = listDictionary[key];
					vals = retObj as ArrayList;
					if (vals == null) 
					{
						vals = new ArrayList();
						vals.Add(retObj);	
					}
				} 
				else 
				{
					vals = new ArrayList();
				}
				return vals;
			}
		}

		public bool Contains(object key) 
		{
			return listDictionary.Contains(key);
		}

		public void Clear() 
		{
			listDictionary.Clear();
		}
	}

}
