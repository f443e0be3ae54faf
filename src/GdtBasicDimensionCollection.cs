using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace MidaVex.GenerativeToleranceSchemes
{
    // collection of dimension objects
	[Guid("A4CF442C-A846-412E-B100-83A59B350F06")]
	public class GdtBasicDimensionCollection:CollectionBase
	{
		public GdtBasicDimensionCollection()
		{}

        /// <summary>
        /// Typed wrapper over CollectionBase.List. Entries are not checked, so nulls and duplicates
        /// are accepted.
        /// </summary>
        public void Add( GdtBasicDimension dimension )
        {
            this.List.Add( dimension );
        }

        public void Remove( int index )
        {
            this.List.RemoveAt( index );
        }

        /// <summary>
        /// Cast back to GdtBasicDimension. Only this class's typed Add and Insert put items in,
        /// which keeps the cast valid.
        /// </summary>
        public GdtBasicDimension this[ int index ]
        {
            get
            {
                return (GdtBasicDimension) this.List[ index ];
            }

        }

        /// <summary>
        /// Rebuilds myCollection from a temporary array with this collection inserted at index.
        /// Entries of myCollection at positions below index are kept in front, this collection's
        /// items follow, then the rest of myCollection. myCollection is cleared and refilled from
        /// that array.
        /// </summary>
        public void CopyTo(GdtBasicDimensionCollection myCollection, int index)
        {
                System.Array temp = System.Array.CreateInstance
                    (typeof(GdtBasicDimension),this.Count + System.Math.Max( index, myCollection.Count ) ); 
                for ( int i = 0; i < myCollection.Count; i++ )
                {
                    temp.SetValue( myCollection[i], i < index ? i : i + this.Count );
                }

                this.List.CopyTo(temp, index);
                // Clear only after the array holds everything, so the existing entries are not
                // lost before they are copied.
                myCollection.Clear();
                for( int i = 0; i < temp.Length; i++ )
                {
                    myCollection.Add( (GdtBasicDimension)temp.GetValue( i ) );
                }
                
        }


        public void Insert(int index, GdtBasicDimension value)
        {
            this.List.Insert(index, value);
        }

        /// <summary>
        /// Matching goes through object Equals, which for this class is reference identity unless
        /// GdtBasicDimension overrides it.
        /// </summary>
        public int IndexOf(GdtBasicDimension value)
        {
            return this.List.IndexOf(value);
        }

        public bool Contains(GdtBasicDimension value)
        {
            return this.List.Contains(value);
        }

        public void Remove(GdtBasicDimension value)
        {
            this.List.Remove(value);
        }
    }
}
