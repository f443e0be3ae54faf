using System;
using System.Collections;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysisSupport;

namespace MidaVex.GenerativeToleranceSchemes
{
	#region Class  GdtPartCollection
	/// <summary>
	///  Collection class for GdtPart
	/// </summary>
	[Guid("E799D604-E6A1-4306-9F3E-12BC915734DF")]
	public class GdtPartCollection : CollectionBase
	{	     
		#region Public Methods

		/// <summary>
		/// Add a GdtPart
		/// </summary>
		/// <param name="part">The GdtPart to add</param>
		public void Add(GdtPart part)
		{
			List.Add(part);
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
		/// Copys the values of this collection to another one
		/// </summary>
		/// <param name="myCollection">The collection to copy to</param>
		/// <param name="index">The index to copy them from</param>
		public void CopyTo(GdtPartCollection myCollection, int index)
		{
			// We should avoid all unnecessary copy operations, so we avoid setting 
			//  myCollection.List = List;  because that will copy the entire list.
			Array myArray = Array.CreateInstance(typeof(GdtPart), Count + Math.Max(index, myCollection.Count));
			// Existing items of the target below index keep their positions; the rest move past
			// the Count slots left free for this collection.
			for (int i=0; i<myCollection.Count; i++)
			{
				myArray.SetValue(myCollection[i], i < index ? i : i + Count);
			}

			// This collection's items fill the free slots from position index onward.
			List.CopyTo(myArray, index);
			// The target is rebuilt from the array. The result is its first index items, all items
			// of this collection, then the rest of its items.
			myCollection.Clear();
			for (int i=0; i<myArray.Length; i++)
			{
				myCollection.Add((GdtPart) myArray.GetValue(i));
			}
		}

		/// <summary>
		/// Gets the element with this specified index
		/// </summary>
		public GdtPart this[int index]
		{
			get
			{
				return (GdtPart)List[index];
			}
		}

		/// <summary>
		/// Gets the element with this specified GDT Part name.
		/// </summary>
		public GdtPart this[string name]
		{
			get
			{
				bool bFoundIt = false;
				GdtPart part = null;
				// This is a linear search. The first part whose Name equals name wins, so a later
				// part with a duplicate name is never returned by this indexer.
				for (int i=0; !bFoundIt && i<List.Count; i++)
				{
					part = (GdtPart)List[i];

					// Null entries are skipped rather than causing a null dereference.
					if ((part != null) && (part.Name == name))
					{
						bFoundIt = true;
					}
				}
				
				if (!bFoundIt)
				{
					// A missing name raises an exception instead of returning null. Callers must
					// catch it or check for the name first.
					throw new IndexOutOfRangeException();
				}

				return part;
			}
		}

		/// <summary>
		/// Insert a GdtPart
		/// </summary>
		/// <param name="index">The index to insert it at</param>
		/// <param name="value">The item to insert</param>
		public void Insert(int index, GdtPart value)
		{
			// insert into List
			List.Insert(index, value);
		} 
		
		/// <summary>
		/// Gets the index of a GdtPart object
		/// </summary>
		/// <param name="value">The value to get the index of</param>
		public int IndexOf(GdtPart value)
		{
			//  Find the 0 based index of the requested entry
			//  Uses Object Equals - not Overloaded!!!
			return(List.IndexOf(value));
		} 

		/// <summary>
		/// Test for GdtPartCollection containment of GdtPart object
		/// </summary>
		/// <param name="value">The value to test for?</param>
		public bool Contains(GdtPart value)
		{
			// Uses Object Equals - not Overloaded!!!
			return(List.Contains(value));
		} 

		/// <summary>
		/// Remove a GdtPart
		/// </summary>
		/// <param name="value">The value to remove</param>
		public void Remove(GdtPart value)
		{
			// remove the item from the list
			List.Remove(value);
		}
		#endregion
	}
	#endregion
}
