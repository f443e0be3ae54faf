using System;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;


namespace MidaVex.GenerativeToleranceSchemes
{
	public partial class GdtGenerativeToleranceSchemes
	{
		#region Datum Cases
		/// <summary>
		/// Each DatumCase method applies one datum setup: a primary form tolerance first, then
		/// location or orientation tolerances for the later datums. The tertiaryParallel and
		/// hasRelationships flags are accepted by every case so all cases share one signature, but
		/// tertiaryParallel is read only in DatumCase25, DatumCase26 and DatumCase314.
		/// </summary>
		private void DatumCase18(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = T and T = T
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase19(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = U and T = T and T = T
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase110(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = T and T = T and T = T
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase111(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = T and T = T and none
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase112(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = T and T = T and T = 0 T app primary
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase113(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = T and T = T and T = T
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase114(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = T and T = T and T = T
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase21(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and none
			PrimaryForm(anno);
			// The primary location is applied straight after the primary form, and before any
			// secondary or tertiary tolerance, in every case that uses it.
			PrimaryLocation(anno);
		}
		private void DatumCase22(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = M
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase23(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase24(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T, 3rd parallel MC feature to tertiary feature
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase25(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T, 3rd parallel T feature to parimary feature
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			// When the tertiary feature is parallel to the primary, the tertiary location is taken
			// from the primary datum. Otherwise the usual tertiary location applies.
			if (tertiaryParallel)
			{
				TertiaryLocation2Primary(anno, hasRelationships);		//T = t and M = M and T = T
			}
			else
			{
				TertiaryLocation(anno, hasRelationships);				//T = M and M = M and T = T
			}
		}
		private void DatumCase26(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T, 3rd parallel primary feature to tertiary feature
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			if (tertiaryParallel)
			{
				TertiaryLocation2Primary(anno, hasRelationships);		//T = T and T = T and T = T
			}
			else
			{
				TertiaryLocation(anno, hasRelationships);				//T = T and T = T and T = T
			}
		}
		private void DatumCase27(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = M
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase28(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = M
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase29(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase210(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase211(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and Ta = XYZ
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryOrientation(anno, hasRelationships);
		}
		private void DatumCase212(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and Aa = XYZ
			PrimaryForm(anno);
			PrimaryLocation(anno);
			// This setup has a secondary orientation and no tertiary step, so only two datums get
			// tolerances.
			SecondaryOrientation(anno, hasRelationships);
		}
		private void DatumCase213(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and Aa = XYZ
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase214(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and Aa = XYZ
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
		}
		private void DatumCase215(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = M
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase216(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T - Aa = XYZ
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase217(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase218(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase219(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryOrientation(anno, hasRelationships);
		}
		private void DatumCase220(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase31(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and none
			PrimaryForm(anno);
			PrimaryLocation(anno);
		}
		private void DatumCase32(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase33(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase34(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase35(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase36(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and Aa = XYZ
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
		}
		private void DatumCase37(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and Aa = XYZ
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
		}
		private void DatumCase38(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = M
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase39(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and Aa = XYZ - T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase310(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase311(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase312(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase313(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase314(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and T = T, 3rd parallel other feature to orientation feature
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryLocation(anno, hasRelationships);
			if (tertiaryParallel)
			{
				// When the tertiary feature is parallel to the primary, the tertiary orientation
				// is taken from the primary datum. Otherwise the usual tertiary orientation
				// applies.
				TertiaryOrientation2Primary(anno, hasRelationships);	//A = a
			}
			else
			{
				TertiaryOrientation(anno, hasRelationships);
			}
		}
		private void DatumCase315(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = T - Aa
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
		}
		private void DatumCase316(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and Aa = XYZ - T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase317(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and Aa = XYZ - T = T
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryLocation(anno, hasRelationships);
		}
		private void DatumCase318(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and Aa = XYZ - Ab = XYZ
			PrimaryForm(anno);
			PrimaryLocation(anno);
			SecondaryOrientation(anno, hasRelationships);
			TertiaryOrientation(anno, hasRelationships);
		}
		/// <summary>
		/// Only a primary datum exists here, so only its form tolerance is applied.
		/// </summary>
		private void DatumCase51(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and none and none				
			PrimaryForm(anno);
		}
		private void DatumCase52(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and none
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);			
		}
		private void DatumCase53(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = M and none
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase54(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = T and none
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase55(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = T and none
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase56(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = T and none
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase57(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M and T = T and none
			PrimaryForm(anno);
			SecondaryLocation(anno, hasRelationships);
		}
		private void DatumCase71(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships)
		{
			//T = M or T = R and none and none   M or R feature on primary datum
			PrimaryLocation(anno);
		}
		#endregion
		#region Compound Validation
		/// <summary>
		/// Gathers the datum features of all three datum levels into one list and checks them
		/// against the sub-features of feat. A null collection, an entry with no datum, or a datum
		/// with no feature adds nothing to the list.
		/// </summary>
		private bool ValidateCompoundSubs(GdtFeature feat, GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter)
		{
			GdtFeature primary;
			GdtFeature secondary;
			GdtFeature tertiary;
			GdtFeatureCollection refs = new GdtFeatureCollection();

			for (int i = 0; (pri != null) && (i < pri.Count); i++)
			{
				primary = (pri[i].Datum != null) ? pri[i].Datum.Feature : null;

				if (primary != null)
				{
					refs.Add(primary);
				}
			}
			for (int j = 0; (sec != null) && (j < sec.Count); j++)
			{
				secondary = (sec[j].Datum != null) ? sec[j].Datum.Feature : null;

				if (secondary != null)
				{
					refs.Add(secondary);
				}
			}
			for (int k = 0; (ter != null) && (k < ter.Count); k++)
			{
				tertiary = (ter[k].Datum != null) ? ter[k].Datum.Feature : null;

				if (tertiary != null)
				{
					refs.Add(tertiary);
				}
			}

			// A feature that appears at more than one datum level is added more than once. That is
			// harmless, because the check only asks whether the list contains a feature.
			return ValidateCompoundSubs(feat, refs);

		}
		/// <summary>
		/// Checks against one reference feature. A null reference gives an empty list, so the
		/// result is true.
		/// </summary>
		private bool ValidateCompoundSubs(GdtFeature feat, GdtFeature reffeat)
		{
			GdtFeatureCollection refs = new GdtFeatureCollection();

			if (reffeat != null)
			{
				refs.Add(reffeat);
			}

			return ValidateCompoundSubs(feat, refs);
		}
		/// <summary>
		/// Returns false when any sub-feature of a compound feature (its planes, slot ends, or
		/// notch closed end) is also one of the reference features. A compound feature may not be
		/// located by its own parts. A feature that is not one of the four compound types has no
		/// sub-features, so the result is always true for it.
		/// </summary>
		private bool ValidateCompoundSubs(GdtFeature feat, GdtFeatureCollection refs)
		{
			bool result = true;
			GdtFeatureCollection featSubs = new GdtFeatureCollection();

			if (feat is GdtCompoundWidth)
			{
				GdtCompoundWidth compWid;
				GdtFeature primary;
				GdtFeature secondary;

				compWid = feat as GdtCompoundWidth;

				primary = compWid.GetPlaneFeature1();

				if (primary != null)
				{
					featSubs.Add(primary);
				}

				secondary = compWid.GetPlaneFeature2();

				if (secondary != null)
				{
					featSubs.Add(secondary);
				}
			}
			else if (feat is GdtCompoundWedge)
			{
				GdtCompoundWedge compWed;
				GdtFeature primary;
				GdtFeature secondary;

				compWed = feat as GdtCompoundWedge;

				primary = compWed.GetPlaneFeature1();

				if (primary != null)
				{
					featSubs.Add(primary);
				}

				secondary = compWed.GetPlaneFeature2();

				if (secondary != null)
				{
					featSubs.Add(secondary);
				}
			}
			else if (feat is GdtCompoundClosedSlot3D)
			{
				GdtCompoundClosedSlot3D compSlot;
				GdtFeature primary;
				GdtFeature secondary;
				GdtFeature endfeature;

				compSlot = feat as GdtCompoundClosedSlot3D;

				primary = compSlot.GetPlaneFeature1();

				if (primary != null)
				{
					featSubs.Add(primary);
				}

				secondary = compSlot.GetPlaneFeature2();

				if (secondary != null)
				{
					featSubs.Add(secondary);
				}

				// The end features are cast with "as", so one that is not a GdtFeature is left out
				// of the check instead of causing an error.
				endfeature = compSlot.GetEndFeature1() as GdtFeature;

				if (endfeature != null)
				{
					featSubs.Add(endfeature);
				}

				endfeature = compSlot.GetEndFeature2() as GdtFeature;

				if (endfeature != null)
				{
					featSubs.Add(endfeature);
				}

			}
			else if (feat is GdtCompoundNotch)
			{
				GdtCompoundNotch compNotch;
				GdtFeature primary;
				GdtFeature secondary;
				GdtFeature closedEnd;

				compNotch = feat as GdtCompoundNotch;

				primary = compNotch.GetPlaneFeature1();

				if (primary != null)
				{
					featSubs.Add(primary);
				}

				secondary = compNotch.GetPlaneFeature2();

				if (secondary != null)
				{
					featSubs.Add(secondary);
				}

				// A closed end that is not a GdtFeature is skipped, the same as a null closed end.
				closedEnd = compNotch.GetClosedEndFeature() as GdtFeature;
				
				if (closedEnd != null)
				{
					featSubs.Add(closedEnd);
				}
			}

			// Stops at the first match. One shared sub-feature is enough to reject the setup.
			foreach (GdtFeature featSub in featSubs)
			{
				if (refs.Contains(featSub))
				{
					result = false;
					break;
				}
			}
			
			return result;
		}
		#endregion
	}
	#region NameGenerator Class
	/// <summary>
	/// Holds a type and a running index. Both can be read and set from outside, and the index
	/// starts at 0.
	/// </summary>
	internal class NameGenerator
	{
		private Type _type;
		private int _index = 0;
		
		//---------- constructors

		internal NameGenerator(Type type)
		{
			_type = type;
		}

		//---------- public internal properties

		internal Type TheType
		{
			set	{ _type = value; }
			get	{ return _type; }
		}
		internal int Index
		{
			set	{ _index = value; }
			get	{ return _index; }
		}
	}
	#endregion
}
