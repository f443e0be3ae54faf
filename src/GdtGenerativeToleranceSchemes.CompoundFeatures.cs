/*
 * Decides whether two verified features count as the same size, marks the constituent features of
 * compound features as fully controlled, and tests one datum pattern on planes. SameSizeFeatures
 * first requires the exact same feature type and the same required size constraints. It then
 * compares nominal geometry within epsilon for the shapes it handles, and for a compound hole it
 * compares sub-features pair by pair. CompoundSubFeatures finds each part of a compound width,
 * wedge, notch or 3D closed slot in the sorted list and passes it to CompoundConstraint, which
 * sets its size flag and all six position and rotation flags. IsToddSpecial searches the shared
 * SortedFeatures list for the verified feature behind a single primary datum.
 */
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
using MidaVex.Geometry;
using System;


namespace MidaVex.GenerativeToleranceSchemes
{
	public partial class GdtGenerativeToleranceSchemes
	{
		/// <summary>
		/// Returns true when both features have the same exact runtime type, the same required size
		/// constraints and, for the shapes handled below, nominal dimensions within epsilon of each
		/// other. A type with no branch below passes on type and constraints alone.
		/// </summary>
		bool SameSizeFeatures(GdtVerifiedFeature seedFeat, GdtVerifiedFeature checkFeat)
		{
			bool retVal = ((seedFeat.Feature.GetType() == checkFeat.Feature.GetType())
				&& (seedFeat.RequiredSizeConstraint.Count == checkFeat.RequiredSizeConstraint.Count));
			// When neither feature has required size constraints, the geometry is never compared,
			// so two same-type features of different dimensions still count as the same size.
			if (retVal && seedFeat.RequiredSizeConstraint.Count > 0)
			{
				// Membership is checked only from seed to check, and the counts are already equal,
				// so a seed list that holds one constraint twice can match a list that holds it
				// once next to another.
				foreach (object cons in seedFeat.RequiredSizeConstraint)
					if (!checkFeat.RequiredSizeConstraint.Contains(cons))
						return false;

				// The types already match exactly, so only one branch applies. Each branch fetches
				// both nominal shapes, fails if either is null, and compares only the dimensions
				// that define size for that shape.
				if ((seedFeat.Feature is GdtSimpleCircle) && (checkFeat.Feature is GdtSimpleCircle))
				{
					GdtSimpleCircle seedCir = seedFeat.Feature as GdtSimpleCircle;
					GdtSimpleCircle checkCir = checkFeat.Feature as GdtSimpleCircle;
					GeoCircle seedGC = seedCir.GetNomCircle();
					GeoCircle checkGC = checkCir.GetNomCircle();
					// Example: radii of 5 and 5 differ by 0 and pass, while any radius difference
					// larger than epsilon fails. Position is not compared, so equal circles at
					// different centres still match.
					if ((seedGC == null) || (checkGC == null) || (Math.Abs(seedGC.R - checkGC.R) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtSimpleClosedSlot) && (checkFeat.Feature is GdtSimpleClosedSlot))
				{
					GdtSimpleClosedSlot seedSC = seedFeat.Feature as GdtSimpleClosedSlot;
					GdtSimpleClosedSlot checkSC = checkFeat.Feature as GdtSimpleClosedSlot;
					GeoClosedSlot seedGCS = seedSC.GetNomClosedSlot();
					GeoClosedSlot checkGCS = checkSC.GetNomClosedSlot();
					// Slots, ellipses and notches must agree on both length and width, and a
					// mismatch in either one is enough to fail.
					if ((seedGCS == null) || (checkGCS == null) || (Math.Abs(seedGCS.Length - checkGCS.Length) > epsilon)
								|| (Math.Abs(seedGCS.Width - checkGCS.Width) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtSimpleCylinder) && (checkFeat.Feature is GdtSimpleCylinder))
				{
					GdtSimpleCylinder seedSC = seedFeat.Feature as GdtSimpleCylinder;
					GdtSimpleCylinder checkSC = checkFeat.Feature as GdtSimpleCylinder;
					GeoCylinder seedGC = seedSC.GetNomCylinder();
					GeoCylinder checkGC = checkSC.GetNomCylinder();
					if ((seedGC == null) || (checkGC == null) || (Math.Abs(seedGC.R - checkGC.R) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtSimpleCone) && (checkFeat.Feature is GdtSimpleCone))
				{
					GdtSimpleCone seedSC = seedFeat.Feature as GdtSimpleCone;
					GdtSimpleCone checkSC = checkFeat.Feature as GdtSimpleCone;
					GeoCone seedGC = seedSC.GetNomCone();
					GeoCone checkGC = checkSC.GetNomCone();
					// Cones are compared by full angle only, not by radius or height.
					if ((seedGC == null) || (checkGC == null) || (Math.Abs(seedGC.FullAngle - checkGC.FullAngle) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtSimpleEllipse) && (checkFeat.Feature is GdtSimpleEllipse))
				{
					GdtSimpleEllipse seedSE = seedFeat.Feature as GdtSimpleEllipse;
					GdtSimpleEllipse checkSE = checkFeat.Feature as GdtSimpleEllipse;
					GeoEllipse seedGE = seedSE.GetNomEllipse();
					GeoEllipse checkGE = checkSE.GetNomEllipse();
					if ((seedGE == null) || (checkGE == null) || (Math.Abs(seedGE.Length - checkGE.Length) > epsilon)
							|| (Math.Abs(seedGE.Width - checkGE.Width) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtSimpleSphere) && (checkFeat.Feature is GdtSimpleSphere))
				{
					GdtSimpleSphere seedSS = seedFeat.Feature as GdtSimpleSphere;
					GdtSimpleSphere checkSS = checkFeat.Feature as GdtSimpleSphere;
					GeoSphere seedGS = seedSS.GetNomSphere();
					GeoSphere checkGS = checkSS.GetNomSphere();
					if ((seedGS == null) || (checkGS == null) || (Math.Abs(seedGS.R - checkGS.R) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtOpenSlot) && (checkFeat.Feature is GdtOpenSlot))
				{
					GdtOpenSlot seedOS = seedFeat.Feature as GdtOpenSlot;
					GdtOpenSlot checkOS = checkFeat.Feature as GdtOpenSlot;
					GeoOpenSlot seedGOS = seedOS.GetNomOpenSlot();
					GeoOpenSlot checkGOS = checkOS.GetNomOpenSlot();
					// Open slots and compound widths are compared on width alone, and wedges below
					// on angle alone.
					if ((seedGOS == null) || (checkGOS == null) || (Math.Abs(seedGOS.Width - checkGOS.Width) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtCompoundWidth) && (checkFeat.Feature is GdtCompoundWidth))
				{
					GdtCompoundWidth seedCW = seedFeat.Feature as GdtCompoundWidth;
					GdtCompoundWidth checkCW = checkFeat.Feature as GdtCompoundWidth;
					GeoOpenSlot seedCWG = seedCW.GetNomCompoundWidth();
					GeoOpenSlot checkCWG = checkCW.GetNomCompoundWidth();
					if ((seedCWG == null) || (checkCWG == null) || (Math.Abs(seedCWG.Width - checkCWG.Width) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtCompoundWedge) && (checkFeat.Feature is GdtCompoundWedge))
				{
					GdtCompoundWedge seedCW = seedFeat.Feature as GdtCompoundWedge;
					GdtCompoundWedge checkCW = checkFeat.Feature as GdtCompoundWedge;
					GeoWedge seedCWG = seedCW.GetNomCompoundWedge();
					GeoWedge checkCWG = checkCW.GetNomCompoundWedge();
					if ((seedCWG == null) || (checkCWG == null) || (Math.Abs(seedCWG.Angle - checkCWG.Angle) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtNotch) && (checkFeat.Feature is GdtNotch))
				{
					GdtNotch seedN = seedFeat.Feature as GdtNotch;
					GdtNotch checkN = checkFeat.Feature as GdtNotch;
					GeoNotch seedGN = seedN.GetNomNotch();
					GeoNotch checkGN = checkN.GetNomNotch();
					if ((seedGN == null) || (checkGN == null) || (Math.Abs(seedGN.Length - checkGN.Length) > epsilon)
								|| (Math.Abs(seedGN.Width - checkGN.Width) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtCompoundNotch) && (checkFeat.Feature is GdtCompoundNotch))
				{
					GdtCompoundNotch seedN = seedFeat.Feature as GdtCompoundNotch;
					GdtCompoundNotch checkN = checkFeat.Feature as GdtCompoundNotch;
					GeoNotch seedGN = seedN.GetNomNotch();
					GeoNotch checkGN = checkN.GetNomNotch();
					if ((seedGN == null) || (checkGN == null) || (Math.Abs(seedGN.Length - checkGN.Length) > epsilon)
								|| (Math.Abs(seedGN.Width - checkGN.Width) > epsilon))
						retVal = false;
				}
				else if ((seedFeat.Feature is GdtCompoundHole) && (checkFeat.Feature is GdtCompoundHole))
				{
					GdtCompoundHole seedCH = seedFeat.Feature as GdtCompoundHole;
					GdtCompoundHole checkCH = checkFeat.Feature as GdtCompoundHole;

					// A compound hole matches only when both holes have the same number of
					// sub-features and each pair at the same index has the same type, so the same
					// parts in a different order fail.
					GdtAppliedFeatureCollection seedFeats = seedCH.GetSubFeatures();
					GdtAppliedFeatureCollection checkFeats = checkCH.GetSubFeatures();
					retVal = (seedFeats.Count == checkFeats.Count);
					// Having retVal in the loop condition stops the loop at the first failing
					// pair.
					for (int i = 0; retVal && i < seedFeats.Count; i++)
					{
						GdtFeature seedFeat2 = seedFeats[i].Feature;
						GdtFeature checkFeat2 = checkFeats[i].Feature;
						// The null checks run before GetType, so a missing sub-feature fails the
						// pair instead of being dereferenced.
						retVal = (seedFeat2 != null) && (checkFeat2 != null) && (seedFeat2.GetType() == checkFeat2.GetType());
						if (retVal)
						{
							// Only cylinder radius and cone full angle are compared here, and any
							// other sub-feature type passes once the types match.
							if ((seedFeat2 is GdtSimpleCylinder) && (checkFeat2 is GdtSimpleCylinder))
							{
								GdtSimpleCylinder seedSC = seedFeat2 as GdtSimpleCylinder;
								GdtSimpleCylinder checkSC = checkFeat2 as GdtSimpleCylinder;
								GeoCylinder seedGC = seedSC.GetNomCylinder();
								GeoCylinder checkGC = checkSC.GetNomCylinder();
								if ((seedGC == null) || (checkGC == null) || (Math.Abs(seedGC.R - checkGC.R) > epsilon))
									retVal = false;
							}
							else if ((seedFeat2 is GdtSimpleCone) && (checkFeat2 is GdtSimpleCone))
							{
								GdtSimpleCone seedSC = seedFeat2 as GdtSimpleCone;
								GdtSimpleCone checkSC = checkFeat2 as GdtSimpleCone;
								GeoCone seedGC = seedSC.GetNomCone();
								GeoCone checkGC = checkSC.GetNomCone();
								if ((seedGC == null) || (checkGC == null) || (Math.Abs(seedGC.FullAngle - checkGC.FullAngle) > epsilon))
									retVal = false;
							}
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Marks each constituent of the compound feature at index as fully controlled when that
		/// constituent appears in sortedFeatures. A constituent with a negative IndexOf is skipped
		/// without error, and any other feature type leaves the list unchanged.
		/// </summary>
		private void CompoundSubFeatures(GdtVerifiedFeatureCollection sortedFeatures, int index)
		{
			if (sortedFeatures[index].Feature is GdtCompoundWidth)
			{
				GdtCompoundWidth cw = sortedFeatures[index].Feature as GdtCompoundWidth;
				GdtFeature pf1 = cw.GetPlaneFeature1();
				GdtFeature pf2 = cw.GetPlaneFeature2();
				// Both bounding planes are marked, but the compound entry itself is not changed
				// here.
				int subIndex = sortedFeatures.IndexOf(pf1);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				subIndex = sortedFeatures.IndexOf(pf2);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
			}
			else if (sortedFeatures[index].Feature is GdtCompoundWedge)
			{
				GdtCompoundWedge cw = sortedFeatures[index].Feature as GdtCompoundWedge;
				GdtFeature pf1 = cw.GetPlaneFeature1();
				GdtFeature pf2 = cw.GetPlaneFeature2();
				int subIndex = sortedFeatures.IndexOf(pf1);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				subIndex = sortedFeatures.IndexOf(pf2);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
			}
			else if (sortedFeatures[index].Feature is GdtCompoundNotch)
			{
				GdtCompoundNotch cn = sortedFeatures[index].Feature as GdtCompoundNotch;
				GdtPlane pf1 = cn.GetPlaneFeature1();
				GdtPlane pf2 = cn.GetPlaneFeature2();
				// The closed end is held as IMeasurePoints, so it is cast to GdtFeature for the
				// lookup.
				IMeasurePoints pf3 = cn.GetClosedEndFeature();
				// A bottom is looked up only for a blind notch. For a through notch pf4 stays null
				// and that step is skipped.
				GdtFeature pf4 = cn.IsBlind ? cn.GetBottomFeature() : null;
				int subIndex = sortedFeatures.IndexOf(pf1);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				subIndex = sortedFeatures.IndexOf(pf2);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				subIndex = sortedFeatures.IndexOf(pf3 as GdtFeature);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				if (pf4 != null)
				{
					subIndex = sortedFeatures.IndexOf(pf4);
					if (subIndex >= 0)
						CompoundConstraint(sortedFeatures[subIndex]);
				}
			}
			else if (sortedFeatures[index].Feature is GdtCompoundClosedSlot3D)
			{
				GdtCompoundClosedSlot3D csc = sortedFeatures[index].Feature as GdtCompoundClosedSlot3D;
				GdtPlane pf1 = csc.GetPlaneFeature1();
				GdtPlane pf2 = csc.GetPlaneFeature2();
				// As with the notch, the bottom is involved only when the slot is blind, while
				// both end features are looked up either way.
				GdtFeature pf3 = csc.IsBlind ? csc.GetBottomFeature() : null;
				IMeasurePoints pf4 = csc.GetEndFeature1();
				IMeasurePoints pf5 = csc.GetEndFeature2();
				int subIndex = sortedFeatures.IndexOf(pf1);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				subIndex = sortedFeatures.IndexOf(pf2);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				subIndex = sortedFeatures.IndexOf(pf4 as GdtFeature);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				subIndex = sortedFeatures.IndexOf(pf5 as GdtFeature);
				if (subIndex >= 0)
					CompoundConstraint(sortedFeatures[subIndex]);
				if (pf3 != null)
				{
					subIndex = sortedFeatures.IndexOf(pf3);
					if (subIndex >= 0)
						CompoundConstraint(sortedFeatures[subIndex]);
				}
			}
		}

		/// <summary>
		/// Sets a verified feature's size flag and all six flags (three translations and three
		/// rotations) to controlled. Only the flags change and the X, Y and Z control lists are
		/// left alone, so a feature marked here with empty control lists can meet the primary-datum
		/// test in IsToddSpecial.
		/// </summary>
		private void CompoundConstraint(GdtVerifiedFeature vf)
		{
			vf.SizeControlled = true;
			vf.XControlled = true;
			vf.YControlled = true;
			vf.ZControlled = true;
			vf.RxControlled = true;
			vf.RyControlled = true;
			vf.RzControlled = true;
		}

		/// <summary>
		/// Returns true only for a simple plane that has at least one X, Y or Z control and is
		/// referenced to exactly one primary datum with no secondary or tertiary datums, and only
		/// when that primary datum's verified feature passes the test below.
		/// </summary>
		bool IsToddSpecial(GdtVerifiedFeature vf, GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter)
		{
			bool retVal = false;
			// The count checks run first, so pri[0] is read only when exactly one primary datum
			// exists.
			if ((pri.Count == 1) && (sec.Count == 0) && (ter.Count == 0) && (vf.Feature is GdtSimplePlane))
			{
				if ((vf.XControls.Count > 0) || (vf.YControls.Count > 0) || (vf.ZControls.Count > 0))
				{
					// Stays null when no sorted entry's feature equals the primary datum feature,
					// and in that case the method returns false.
					GdtVerifiedFeature priVF = null;

					//	Find primary datum VF
					for (int i = 0; (priVF == null) && (i < _spv.SortedFeatures.Count); i++)
						if (_spv.SortedFeatures[i].Feature.Equals(pri[0].Datum.Feature))
							priVF = _spv.SortedFeatures[i];

					// The primary datum feature must have X, Y and Z all marked controlled while
					// holding no X, Y or Z controls of its own, so its location came from
					// elsewhere. The plane's first Z control, when it has one, must also not list
					// that primary feature among its controlling features.
					if ((priVF != null) && priVF.XControlled && priVF.YControlled && priVF.ZControlled
						&& (priVF.XControls.Count == 0) && (priVF.YControls.Count == 0) && (priVF.ZControls.Count == 0)
						&& (vf.ZControls.Count == 0 || !vf.ZControls[0].GetControllingFeatures().Contains(priVF.Feature)))
					{
						retVal = true;
					}
				}
			}

			return retVal;
		}
	}
}
