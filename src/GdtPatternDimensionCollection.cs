using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace MidaVex.GenerativeToleranceSchemes
{

	#region Class GdtPatternDimensionCollection
	/// <summary>
	/// Collection class for GdtPatternDimension.
	/// </summary>
	[Guid("A996129E-566B-49E0-B67F-E42F1DDB6254")]
	public class GdtPatternDimensionCollection:CollectionBase
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="GdtPatternDimensionCollection"/> class.
		/// </summary>
		public GdtPatternDimensionCollection()
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Add a Dimension
		/// </summary>
		/// <param name="dimension">The GdtPatternDimension to add</param>
		public void Add(GdtPatternDimension dimension)
		{
			List.Add(dimension);
		}
		/// <summary>
		/// Remove an item at a specified index
		/// </summary>
		/// <param name="index">The index to remove it from</param>
		public void Remove(int index)
		{
			List.RemoveAt(index);
		}
		/// <summary>
		/// Gets the element with this specified index
		/// </summary>
		public GdtPatternDimension this[int index]
		{
			// The cast from the untyped list assumes only GdtPatternDimension items are stored.
			// The typed Add and Insert methods keep that true.
			get{return(GdtPatternDimension)List[index];}
		}

		/// <summary>
		/// Copys the values of this collection to another one
		/// </summary>
		/// <param name="myCollection">The collection to copy to</param>
		/// <param name="index">The index to copy them from</param>
		public void CopyTo(GdtPatternDimensionCollection myCollection, int index)
		{
			// We should avoid all unnecessary copy operations, so we avoid setting 
			//  myCollection.List = List;  because that will copy the entire list.
			Array myArray = Array.CreateInstance(typeof(GdtPatternDimension), Count + Math.Max(index, myCollection.Count));
			// Existing target items below index fill the front of the array, and the rest move
			// past the Count positions left free from index onward.
			for (int i = 0; i < myCollection.Count; i++)
			{
				myArray.SetValue(myCollection[i], i < index ? i : i + Count);
			}

			// List.CopyTo writes all of this collection into the free positions from index.
			List.CopyTo(myArray, index);
			// The target is cleared and refilled, so it ends with its first index items, this
			// collection's items, then the rest of its items.
			myCollection.Clear();
			for (int i = 0; i < myArray.Length; i++)
			{
				myCollection.Add((GdtPatternDimension)myArray.GetValue(i));
			}
		}

		/// <summary>
		/// Insert a GdtPatternDimension
		/// </summary>
		/// <param name="index">The index to insert it at</param>
		/// <param name="value">The item to insert</param>
		public void Insert(int index, GdtPatternDimension value)
		{
			// insert into List
			List.Insert(index, value);
		}

		/// <summary>
		/// Gets the index of a GdtPatternDimension object
		/// </summary>
		/// <param name="value">The value to get the index of</param>
		public int IndexOf(GdtPatternDimension value)
		{
			//  Find the 0 based index of the requested entry
			//  Uses Object Equals - not Overloaded!!!
			return(List.IndexOf(value));
		} 
 
		/// <summary>
		/// Test for GdtPatternDimensionCollection containment of GdtPatternDimension object
		/// </summary>
		/// <param name="value">The value to test for?</param>
		public bool Contains(GdtPatternDimension value)
		{
			// Uses Object Equals - not Overloaded!!!
			return(List.Contains(value));
		} 
		/// <summary>
		/// Remove a GdtPatternDimension
		/// </summary>
		/// <param name="value">The value to remove</param>
		public void Remove(GdtPatternDimension value)
		{
			// remove the item from the list
			List.Remove(value);
		}
		#endregion
	}
	#endregion
}
