/*
 * Checks whether assembly-level features can serve together as a datum reference frame, and stores
 * such feature sets in a typed list. GdtAssemblyFeatures keeps one feature collection per datum
 * level. IsValid wraps each feature in a temporary datum, groups those datums by level and passes
 * them to VerifyDatums, which judges them with a GdtPosition. It then releases the temporary
 * objects. GdtAssemblyFeaturesCollection is a list of such feature sets, typed over
 * CollectionBase.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;

namespace MidaVex.GenerativeToleranceSchemes
{
	#region GdtAssemblyFeatures Class
	/// <summary>
	/// Summary description for GdtAssemblyFeatures.
	/// </summary>
	[Guid("C10BCE57-AB32-499F-86DE-6194981C59AF")]
	public class GdtAssemblyFeatures
	{
		#region Member Variables
		/// <summary>
		/// The three collections are created once and exposed only through getters, so callers fill
		/// them in place. Their order (primary, secondary, tertiary) is the order of the levels
		/// IsValid passes to VerifyDatums.
		/// </summary>
		private GdtFeatureCollection _primaryFeatures = new GdtFeatureCollection();
		private GdtFeatureCollection _secondaryFeatures = new GdtFeatureCollection();
		private GdtFeatureCollection _tertiaryFeatures = new GdtFeatureCollection();
		#endregion

		#region Constructors
		public GdtAssemblyFeatures()
		{
		}
		#endregion
		#region Public Properties
		public GdtFeatureCollection PrimaryFeatures
		{
			get { return _primaryFeatures; }
		}
		public GdtFeatureCollection SecondaryFeatures
		{
			get { return _secondaryFeatures; }
		}
		public GdtFeatureCollection TertiaryFeatures
		{
			get { return _tertiaryFeatures; }
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Builds one applied datum per feature, keeping each level's order, and returns
		/// VerifyDatums' answer. Empty collections still go through, as empty levels.
		/// </summary>
		public bool IsValid()
		{
			bool result = true;
			GdtPosition position = new GdtPosition();
			GdtAppliedDatumCollection primary = new GdtAppliedDatumCollection();
			GdtAppliedDatumCollection secondary = new GdtAppliedDatumCollection();
			GdtAppliedDatumCollection tertiary = new GdtAppliedDatumCollection();

			for (int i = 0; i < PrimaryFeatures.Count; i++)
			{
				// Each feature gets a fresh datum with the eNone modifier, so verification sees
				// the features without any material condition.
				GdtDatum primaryDatum = new GdtDatum();
				primaryDatum.Feature = PrimaryFeatures[i];
				primary.Add(new GdtAppliedDatum(primaryDatum, GdtMCM.eNone));
			}
			for (int i = 0; i < SecondaryFeatures.Count; i++)
			{
				GdtDatum secondaryDatum = new GdtDatum();
				secondaryDatum.Feature = SecondaryFeatures[i];
				secondary.Add(new GdtAppliedDatum(secondaryDatum, GdtMCM.eNone));
			}
			for (int i = 0; i < TertiaryFeatures.Count; i++)
			{
				GdtDatum tertiaryDatum = new GdtDatum();
				tertiaryDatum.Feature = TertiaryFeatures[i];
				tertiary.Add(new GdtAppliedDatum(tertiaryDatum, GdtMCM.eNone));
			}
			result = VerifyDatums(primary, secondary, tertiary);
			for (int i = 0; i < primary.Count; i++)
			{
				// Releases the temporary datums only after verification. Each datum's feature link
				// is cleared first, so the released datum no longer points at a feature still held
				// in this object's collections.
				primary[i].Datum.Feature = null;
				GdtPart.ReleaseGdtObject(primary[i].Datum);
			}
			for (int i = 0; i < secondary.Count; i++)
			{
				secondary[i].Datum.Feature = null;
				GdtPart.ReleaseGdtObject(secondary[i].Datum);
			}
			for (int i = 0; i < tertiary.Count; i++)
			{
				tertiary[i].Datum.Feature = null;
				GdtPart.ReleaseGdtObject(tertiary[i].Datum);
			}
			position.SetPrimaryDatums(new GdtAppliedDatumCollection());
			position.SetSecondaryDatums(new GdtAppliedDatumCollection());
			position.SetTertiaryDatums(new GdtAppliedDatumCollection());
			GdtPart.ReleaseGdtObject(position);

			return result;
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Loads the three levels into a new position. Returns false only when VerifyNominalDatums
		/// gives null, and true for any other result.
		/// </summary>
		internal static bool VerifyDatums(GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter)
		{
			bool result = true;
			GdtPosition position = new GdtPosition();
			position.SetPrimaryDatums(pri);
			position.SetSecondaryDatums(sec);
			position.SetTertiaryDatums(ter);

			if (position.VerifyNominalDatums() == null)
			{
				result = false; 
			}

			// Empty collections replace the caller's before release, so the released position no
			// longer refers to pri, sec or ter, which the caller still owns.
			position.SetPrimaryDatums(new GdtAppliedDatumCollection());
			position.SetSecondaryDatums(new GdtAppliedDatumCollection());
			position.SetTertiaryDatums(new GdtAppliedDatumCollection());
			GdtPart.ReleaseGdtObject(position);

			return result;
		}
		#endregion
	}
	#endregion
	#region GdtAssemblyFeaturesCollection Class
	[Guid("74BBCD86-EE76-4B74-B702-251E60D19829")]
	public class GdtAssemblyFeaturesCollection : CollectionBase
	{
		public void Add(GdtAssemblyFeatures feat)
		{
			List.Add(feat);
		}

		public void Remove(int index)
		{
			List.RemoveAt(index);
		}

		/// <summary>
		/// Rebuilds myCollection with this collection inserted at index. Its entries before index
		/// stay in front and the rest follow this collection. Example: with index 2, myCollection
		/// holding 3 items and this holding 4, the result holds myCollection[0], myCollection[1],
		/// this[0] through this[3], then myCollection[2].
		/// </summary>
		public void CopyTo(GdtAssemblyFeaturesCollection myCollection, int index)
		{
			// The length covers index even when index is past myCollection's end. Example: index
			// 5, myCollection holding 2 and this holding 3 gives length 8. Slots 2 to 4 stay null
			// and are added back as null entries.
			Array myArray = 
				Array.CreateInstance(typeof(GdtAssemblyFeatures), Count + Math.Max(index, myCollection.Count));

			// Entries at or after index move up by Count, leaving slots index to index+Count-1
			// free for this collection's items.
			for (int i = 0; i < myCollection.Count; i++)
				myArray.SetValue(myCollection[i], i < index ? i : i + Count);

			this.List.CopyTo(myArray, index);

			// myCollection is emptied and refilled from the array, so its old entries keep their
			// relative order around the inserted block.
			myCollection.Clear();
			for (int i = 0; i < myArray.Length; i++)
			{
				myCollection.Add((GdtAssemblyFeatures)myArray.GetValue(i));
			}
		}

		public GdtAssemblyFeatures this[int index]
		{
			get
			{
				return((GdtAssemblyFeatures)List[index]);
			}
		}

		public void Insert(int index, GdtAssemblyFeatures value)
		{
			List.Insert(index, value);
		}

		public int IndexOf(GdtAssemblyFeatures value)
		{
			return List.IndexOf(value);
		}

		public bool Contains(GdtAssemblyFeatures value)
		{
			return List.Contains(value);
		}

		public void Remove(GdtAssemblyFeatures value)
		{
			List.Remove(value);
		}
	}
	#endregion
}
