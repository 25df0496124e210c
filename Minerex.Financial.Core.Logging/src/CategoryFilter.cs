/*
 * Holds a category bit mask, and a category matches when its value shares at least one set bit
 * with that mask.
 */
namespace Minerex.Financial.Core.Logging
{
	internal class CategoryFilter
	{
		private uint catFilterValue; 

		public uint FilterValue
		{
			get 
			{
				return catFilterValue;
			}
		}

		public CategoryFilter(uint filterValue)
		{
			catFilterValue = filterValue;
		}

		public bool IsMatch(Category category)
		{
			if (((uint)category & catFilterValue) > 0)
			{			
				return true;
			}

			return false;
		}
	}
}
