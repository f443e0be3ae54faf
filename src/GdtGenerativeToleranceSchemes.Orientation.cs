/*
 * Builds one orientation tolerance (perpendicularity, parallelism or angularity) for a feature
 * against a given datum reference frame, or returns null when none is made. The datum lists are
 * first copied at RFS and loaded one tier at a time into a working perpendicularity object. After
 * each tier it reads that object's nominal degree-of-freedom flags, then gets the frame transform
 * to find the frame's z direction. The feature's nominal direction is compared with that z
 * direction to choose the tolerance kind, and the feature type decides which tolerance value, zone
 * type, modifier and datum tiers the result carries. Pattern features are handled by calling the
 * method again on their first sub-feature.
 */
using System;


using System.Runtime.InteropServices.ComTypes;

#region MidaVex Imports
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
#endregion

namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {
		/// <summary>
		/// fosValue is applied to cones, cylinders, lines and compound holes, and nonFosValue to
		/// the plane, slot, width, wedge and notch branches. The returned annotation is either a
		/// new parallelism or angularity, or the working perpendicularity object itself.
		/// </summary>
		private GdtAnnotation CreateDatumOrientation(GdtFeature feat, GdtAppliedDatumCollection pri1, GdtAppliedDatumCollection sec1, GdtAppliedDatumCollection ter1, double fosValue, double nonFosValue)
		{
		    // When the rules ask for plus/minus location, no orientation annotation is produced at
		    // all.
		    if (this._rules.PlusMinusForLocation)
			{
				return null;
			}
			// This object first serves as a probe for the degree-of-freedom queries below. Some
			// branches then return it as the result, with its datum tiers already loaded.
			GdtPerpendicularity GdtPerpendicularity = new GdtPerpendicularity();
			GdtAppliedDatumCollection pri2 = new GdtAppliedDatumCollection();
			GdtAppliedDatumCollection sec2 = new GdtAppliedDatumCollection();
			GdtAppliedDatumCollection ter2 = new GdtAppliedDatumCollection();
			// Each group of six flags holds one NominalDOFs reading: the Aberround set after the
			// primary tier, the Beround set after adding the secondary tier, and the AroundC set
			// after adding the tertiary tier.
			bool TxToAberround = false;
			bool TyToAberround = false;
			bool TzToAberround = false;
			bool RxAboutAberround = false;
			bool RyAboutAberround = false;
			bool RzAboutAberround = false;
			bool TxToBeround = false;
			bool TxAroundC = false;
			bool TyToBeround = false;
			bool TyAroundC = false;
			bool TzToBeround = false;
			bool TzAroundC = false;
			bool RxAboutBeround = false;
			bool RxAroundC = false;
			bool RyAboutBeround = false;
			bool RyAroundC = false;
			bool RzAboutBeround = false;
			bool RzAroundC = false;
			// AxisTagged and TertiaryTagged are the only results of the flag comparisons that
			// later code reads; they decide which datum tiers survive on the result.
			bool AxisTagged = false;
			bool TertiaryTagged = false;
			// An empty primary list gives no annotation, because every branch needs at least one
			// primary datum.
			if (pri1.Count < 1)
			{
				return null;
			}
			// Each datum is copied into a new applied datum at RFS, whatever modifier it had. For
			// example, a primary A at MMC becomes A at RFS in pri2. A null secondary or tertiary
			// list ends its loop at once and leaves an empty collection.
			for (int i = 0; pri1 != null && i < pri1.Count; i++)
			{
				pri2.Add(new GdtAppliedDatum(pri1[i].Datum, GdtMCM.RFS));
			}
			for (int i = 0; sec1 != null && i < sec1.Count; i++)
			{
				sec2.Add(new GdtAppliedDatum(sec1[i].Datum, GdtMCM.RFS));
			}
			for (int i = 0; ter1 != null && i < ter1.Count; i++)
			{
				ter2.Add(new GdtAppliedDatum(ter1[i].Datum, GdtMCM.RFS));
			}
			// The order matters here: each NominalDOFs call reads the flags with only the tiers
			// set so far. Swapping a Set call and its query would put the wrong tiers' readings
			// into each flag group.
			GdtPerpendicularity.SetPrimaryDatums(pri2);
			GdtPerpendicularity.NominalDOFs(ref TxToAberround, ref TyToAberround, ref TzToAberround, ref RxAboutAberround, ref RyAboutAberround, ref RzAboutAberround);
			GdtPerpendicularity.SetSecondaryDatums(sec2);
			GdtPerpendicularity.NominalDOFs(ref TxToBeround, ref TyToBeround, ref TzToBeround, ref RxAboutBeround, ref RyAboutBeround, ref RzAboutBeround);
			GdtPerpendicularity.SetTertiaryDatums(ter2);
			GdtPerpendicularity.NominalDOFs(ref TxAroundC, ref TyAroundC, ref TzAroundC, ref RxAroundC, ref RyAroundC, ref RzAroundC);
			// AxisTagged is set when any rotation flag that was true with only the primary tier
			// becomes false once the secondary tier is added. For example, RzAboutAberround true
			// and RzAboutBeround false is enough on its own.
			if (((RxAboutAberround == true && RxAboutBeround == false) || (RyAboutAberround == true && RyAboutBeround == false)) || (RzAboutAberround == true && RzAboutBeround == false))
			{
				AxisTagged = true;
			}
			// The same test one tier later: a rotation flag true after the secondary tier but
			// false after the tertiary tier sets TertiaryTagged. The angularity and plane branches
			// use it to decide whether ter2 is kept.
			if (((RxAboutBeround == true && RxAroundC == false) || (RyAboutBeround == true && RyAroundC == false)) || (RzAboutBeround == true && RzAroundC == false))
			{
				TertiaryTagged = true;
			}
			// The transform comes from the probe, which now holds all three tiers. Mapping the
			// unit z vector through it gives zz, the frame direction that every branch compares
			// against.
			GeoTransform T = GdtPerpendicularity.VerifyNominalDatums();
			// If VerifyNominalDatums returns null, zz keeps whatever value the parameterless
			// GeoUnitVector constructor gives, and the later dot products use that value.
			GeoUnitVector zz = new GeoUnitVector();
			if (T != null)
			{
				zz = (new GeoUnitVector(0.0, 0.0, 1.0)).Transform(T);
			}
			// PrimaryAxial reverses the meaning of the two angle tests. When it is false,
			// alignment with zz leads to one result kind; when it is true, near-perpendicularity
			// to zz leads to that same kind.
			bool PrimaryAxial = this.IsPrimaryAxial(pri2);
			// The dot product is taken in absolute value, so opposite directions count as aligned.
			// For example, zz = (0,0,1) and a cone axis (0,0,-1) give -1, so temp is 1. If neither
			// the cos1 nor the cos89 test holds, the direction is taken to be oblique and
			// angularity is produced.
			if (feat is GdtSimpleCone)
			{
				GeoCone cone = ((GdtSimpleCone)feat).GetNomCone();
				GeoUnitVector tempCone = new GeoUnitVector(cone.I, cone.J, cone.K);
				double temp = Math.Abs(zz.Dot(tempCone));
				// For a size feature, the perpendicularity keeps only the primary tier and uses a
				// cylindrical zone. MMC is applied only when the feature can take MMC and both the
				// TolFeatureAtMMC and ApplySize rules are on.
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtPerpendicularity.Tolerance = fosValue;
					GdtPerpendicularity.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtPerpendicularity.Feature = feat;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtPerpendicularity.Modifier = GdtMCM.MMC;
					}
					// The probe still holds sec2 and ter2 from the degree-of-freedom queries, so
					// those tiers must be emptied here or they would appear on the returned
					// annotation.
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtPerpendicularity;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					// Parallelism for a size feature is referenced to the primary tier only. The
					// unused probe has all its tiers emptied before the new annotation is
					// returned.
					GdtParallelism GdtParallelism = new GdtParallelism();
					GdtParallelism.SetPrimaryDatums(pri2);
					GdtParallelism.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtParallelism.Tolerance = fosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtParallelism.Modifier = GdtMCM.MMC;
					}
					GdtParallelism.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtParallelism;
				}
				else
				{
					// Angularity always carries the primary and secondary tiers. The tertiary tier
					// is added only when TertiaryTagged showed that it removes a rotation the
					// secondary tier left free.
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtAngularity.Tolerance = fosValue;
					GdtAngularity.SetPrimaryDatums(pri2);
					GdtAngularity.SetSecondaryDatums(sec2);
					// With TertiaryTagged false, the angularity's tertiary tier is not set and
					// stays as the new object's default.
					if (TertiaryTagged == true)
					{
						GdtAngularity.SetTertiaryDatums(ter2);
					}
					GdtAngularity.Feature = feat;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtAngularity.Modifier = GdtMCM.MMC;
					}
					// The probe is emptied on every exit that returns a different object, so each
					// return path leaves it with no datums.
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtSimpleCylinder)
			{
				// The cylinder branch uses the same rules as the cone branch, applied to the
				// nominal cylinder's axis direction.
				GeoCylinder cylinder = ((GdtSimpleCylinder)feat).GetNomCylinder();
				GeoUnitVector tempCylinder = new GeoUnitVector(cylinder.I, cylinder.J, cylinder.K);
				double temp = Math.Abs(zz.Dot(tempCylinder));
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtPerpendicularity.Tolerance = fosValue;
					GdtPerpendicularity.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtPerpendicularity.Feature = feat;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtPerpendicularity.Modifier = GdtMCM.MMC;
					}
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtPerpendicularity;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					GdtParallelism GdtParallelism = new GdtParallelism();
					GdtParallelism.SetPrimaryDatums(pri2);
					GdtParallelism.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtParallelism.Tolerance = fosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtParallelism.Modifier = GdtMCM.MMC;
					}
					GdtParallelism.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtParallelism;
				}
				else
				{
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtAngularity.Tolerance = fosValue;
					GdtAngularity.SetPrimaryDatums(pri2);
					GdtAngularity.SetSecondaryDatums(sec2);
					if (TertiaryTagged == true)
					{
						GdtAngularity.SetTertiaryDatums(ter2);
					}
					GdtAngularity.Feature = feat;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtAngularity.Modifier = GdtMCM.MMC;
					}
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtSimpleLine)
			{
				// A line is handled like a cylinder here, including the fosValue tolerance, the
				// cylindrical zone and the MMC test.
				GeoLine line = ((GdtSimpleLine)feat).GetNomLine();
				GeoUnitVector tempLine = new GeoUnitVector(line.I, line.J, line.K);
				double temp = Math.Abs(zz.Dot(tempLine));
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtPerpendicularity.Tolerance = fosValue;
					GdtPerpendicularity.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtPerpendicularity.Feature = feat;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtPerpendicularity.Modifier = GdtMCM.MMC;
					}
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtPerpendicularity;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					GdtParallelism GdtParallelism = new GdtParallelism();
					GdtParallelism.SetPrimaryDatums(pri2);
					GdtParallelism.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtParallelism.Tolerance = fosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtParallelism.Modifier = GdtMCM.MMC;
					}
					GdtParallelism.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtParallelism;
				}
				else
				{
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
					GdtAngularity.Tolerance = fosValue;
					GdtAngularity.SetPrimaryDatums(pri2);
					GdtAngularity.SetSecondaryDatums(sec2);
					if (TertiaryTagged == true)
					{
						GdtAngularity.SetTertiaryDatums(ter2);
					}
					GdtAngularity.Feature = feat;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtAngularity.Modifier = GdtMCM.MMC;
					}
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtPlane)
			{
				// The tests below follow the same pattern as for size features, but planes get
				// nonFosValue, RFS, no zone type, and datum tiers picked from AxisTagged and
				// TertiaryTagged.
				GeoPlane plane = ((GdtSimplePlane)feat).GetNomPlane();
				GeoUnitVector tempPlane = new GeoUnitVector(plane.I, plane.J, plane.K);
				double temp = Math.Abs(zz.Dot(tempPlane));
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtParallelism tol = new GdtParallelism();
					tol.SetPrimaryDatums(pri2);
					// The secondary tier is kept only when it removed a rotation the primary tier
					// left free. When only the tertiary tier did that, ter2 moves up into the
					// secondary slot. For example, AxisTagged false and TertiaryTagged true give
					// parallelism to pri2 then ter2.
					if (AxisTagged == true)
					{
						tol.SetSecondaryDatums(sec2);
						if (TertiaryTagged == true)
						{
							tol.SetTertiaryDatums(ter2);
						}
					}
					else if (TertiaryTagged == true)
					{
						// When neither flag is set, the parallelism keeps the primary tier alone.
						tol.SetSecondaryDatums(ter2);
					}
					tol.Tolerance = nonFosValue;
					tol.Modifier = GdtMCM.RFS;
					tol.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return tol;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					// The probe becomes the result, so it already holds pri2, sec2 and ter2. The
					// code below removes only the tiers that should not stay.
					GdtPerpendicularity.Tolerance = nonFosValue;
					GdtPerpendicularity.Feature = feat;
					GdtPerpendicularity.Modifier = GdtMCM.RFS;
					// Without AxisTagged, sec2 is dropped. ter2 either takes the secondary slot
					// (TertiaryTagged) or is dropped as well, leaving the primary tier only.
					if (AxisTagged == false)
					{
						if (TertiaryTagged == true)
						{
							GdtPerpendicularity.SetSecondaryDatums(ter2);
							GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
						}
						else
						{
							GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
							GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
						}
					}
					else
					{
						// With AxisTagged, sec2 stays, and ter2 stays only if TertiaryTagged.
						if (TertiaryTagged == false)
						{
							GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
						}
					}
					return GdtPerpendicularity;
				}
				else
				{
					// The datum tiers for angularity follow the same rules as the plane
					// parallelism above. ter2 moves into the secondary slot when only the tertiary
					// tier removed a rotation.
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.SetPrimaryDatums(pri2);
					if (AxisTagged == true)
					{
						GdtAngularity.SetSecondaryDatums(sec2);
						if (TertiaryTagged == true)
						{
							GdtAngularity.SetTertiaryDatums(ter2);
						}
					}
					else if (TertiaryTagged == true)
					{
						GdtAngularity.SetSecondaryDatums(ter2);
					}
					GdtAngularity.Tolerance = nonFosValue;
					GdtAngularity.Modifier = GdtMCM.RFS;
					GdtAngularity.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtSimplePlane)
			{
				// This plane branch picks tiers by PrimaryAxial and TertiaryTagged instead of
				// AxisTagged. sec2 is kept when the primary is axial or when the tertiary tier is
				// used.
				GeoPlane plane = ((GdtSimplePlane)feat).GetNomPlane();
				GeoUnitVector tempPlane = new GeoUnitVector(plane.I, plane.J, plane.K);
				double temp = Math.Abs(zz.Dot(tempPlane));
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtParallelism tol = new GdtParallelism();
					tol.SetPrimaryDatums(pri2);
					// For example, a non-axial primary with TertiaryTagged false gives parallelism
					// to pri2 alone. A non-axial primary with TertiaryTagged true gives pri2, sec2
					// and ter2.
					if (PrimaryAxial == true || TertiaryTagged == true)
					{
						tol.SetSecondaryDatums(sec2);
					}
					if (TertiaryTagged == true)
					{
						tol.SetTertiaryDatums(ter2);
					}
					tol.Tolerance = nonFosValue;
					tol.Modifier = GdtMCM.RFS;
					tol.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return tol;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					GdtPerpendicularity.Tolerance = nonFosValue;
					GdtPerpendicularity.Feature = feat;
					GdtPerpendicularity.Modifier = GdtMCM.RFS;
					// The returned probe always keeps sec2 here; only ter2 is dropped, when
					// TertiaryTagged is false.
					if (TertiaryTagged == false)
					{
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					}
					return GdtPerpendicularity;
				}
				else
				{
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.SetPrimaryDatums(pri2);
					GdtAngularity.SetSecondaryDatums(sec2);
					if (TertiaryTagged == true)
					{
						GdtAngularity.SetTertiaryDatums(ter2);
					}
					GdtAngularity.Tolerance = nonFosValue;
					GdtAngularity.Modifier = GdtMCM.RFS;
					GdtAngularity.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtOpenSlot)
			{
				// Slots use the plane rules for datum tiers but the size rules for the modifier.
				// MMC is set only when the three conditions hold. Otherwise the modifier stays at
				// the new object's default rather than being set to RFS.
				GeoOpenSlot openSlot = ((GdtOpenSlot)feat).GetNomOpenSlot();
				GeoUnitVector tempOpenSlot = new GeoUnitVector(openSlot.I, openSlot.J, openSlot.K);
				double temp = Math.Abs(zz.Dot(tempOpenSlot));
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtParallelism tol = new GdtParallelism();
					tol.SetPrimaryDatums(pri2);
					if (PrimaryAxial == true || TertiaryTagged == true)
					{
						tol.SetSecondaryDatums(sec2);
					}
					if (TertiaryTagged == true)
					{
						tol.SetTertiaryDatums(ter2);
					}
					// The tolerance value is nonFosValue even on this size-feature path, unlike
					// cylinders and cones, which use fosValue.
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						tol.Modifier = GdtMCM.MMC;
					}
					tol.Tolerance = nonFosValue;
					tol.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return tol;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					GdtPerpendicularity.Tolerance = nonFosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtPerpendicularity.Modifier = GdtMCM.MMC;
					}
					GdtPerpendicularity.Feature = feat;
					if (TertiaryTagged == false)
					{
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					}
					return GdtPerpendicularity;
				}
				else
				{
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.Tolerance = nonFosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtAngularity.Modifier = GdtMCM.MMC;
					}
					GdtAngularity.SetPrimaryDatums(pri2);
					GdtAngularity.SetSecondaryDatums(sec2);
					if (TertiaryTagged == true)
					{
						GdtAngularity.SetTertiaryDatums(ter2);
					}
					GdtAngularity.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtCompoundWidth)
			{
				// The compound width's nominal geometry is read as a GeoOpenSlot, and its
				// direction goes through the same tests and tier rules as the open slot branch.
				GeoOpenSlot cwidth = ((GdtCompoundWidth)feat).GetNomCompoundWidth();
				GeoUnitVector tempCWidth = new GeoUnitVector(cwidth.I, cwidth.J, cwidth.K);
				double temp = Math.Abs(zz.Dot(tempCWidth));
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtParallelism tol = new GdtParallelism();
					tol.SetPrimaryDatums(pri2);
					if (PrimaryAxial == true || TertiaryTagged == true)
					{
						tol.SetSecondaryDatums(sec2);
					}
					if (TertiaryTagged == true)
					{
						tol.SetTertiaryDatums(ter2);
					}
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						tol.Modifier = GdtMCM.MMC;
					}
					tol.Tolerance = nonFosValue;
					tol.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return tol;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					GdtPerpendicularity.Tolerance = nonFosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtPerpendicularity.Modifier = GdtMCM.MMC;
					}
					GdtPerpendicularity.Feature = feat;
					if (TertiaryTagged == false)
					{
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					}
					return GdtPerpendicularity;
				}
				else
				{
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.Tolerance = nonFosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtAngularity.Modifier = GdtMCM.MMC;
					}
					GdtAngularity.SetPrimaryDatums(pri2);
					GdtAngularity.SetSecondaryDatums(sec2);
					if (TertiaryTagged == true)
					{
						GdtAngularity.SetTertiaryDatums(ter2);
					}
					GdtAngularity.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtCompoundWedge)
			{
				// The wedge branch repeats the slot rules, using the nominal wedge's direction.
				GeoWedge cwedge = ((GdtCompoundWedge)feat).GetNomCompoundWedge();
				GeoUnitVector tempCWedge = new GeoUnitVector(cwedge.I, cwedge.J, cwedge.K);
				double temp = Math.Abs(zz.Dot(tempCWedge));
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtParallelism tol = new GdtParallelism();
					tol.SetPrimaryDatums(pri2);
					if (PrimaryAxial == true || TertiaryTagged == true)
					{
						tol.SetSecondaryDatums(sec2);
					}
					if (TertiaryTagged == true)
					{
						tol.SetTertiaryDatums(ter2);
					}
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						tol.Modifier = GdtMCM.MMC;
					}
					tol.Tolerance = nonFosValue;
					tol.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return tol;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					GdtPerpendicularity.Tolerance = nonFosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtPerpendicularity.Modifier = GdtMCM.MMC;
					}
					GdtPerpendicularity.Feature = feat;
					if (TertiaryTagged == false)
					{
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					}
					return GdtPerpendicularity;
				}
				else
				{
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.Tolerance = nonFosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtAngularity.Modifier = GdtMCM.MMC;
					}
					GdtAngularity.SetPrimaryDatums(pri2);
					GdtAngularity.SetSecondaryDatums(sec2);
					if (TertiaryTagged == true)
					{
						GdtAngularity.SetTertiaryDatums(ter2);
					}
					GdtAngularity.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtSimpleNotch)
			{
				// The notch is not compared through its own direction vector but through the
				// vector built below from two of its directions.
				GeoNotch simpleNotch = ((GdtSimpleNotch)feat).GetNomNotch();
				GeoUnitVector tempSimpleNotch = new GeoUnitVector(simpleNotch.I, simpleNotch.J, simpleNotch.K);
				// The cross product of the notch's I,J,K vector and its longitude vector gives a
				// direction at right angles to both. That derived direction is the one compared
				// with zz.
				GeoUnitVector zzPerpendicular = tempSimpleNotch.Cross(new GeoUnitVector(simpleNotch.LongitudeI, simpleNotch.LongitudeJ, simpleNotch.LongitudeK));
				// As in every branch, the absolute value treats the cross product and its reverse
				// alike. For example, a product of (0,0,-1) against zz = (0,0,1) gives temp 1.
				double temp = Math.Abs(zz.Dot(zzPerpendicular));
				if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
				{
					GdtParallelism tol = new GdtParallelism();
					tol.SetPrimaryDatums(pri2);
					if (PrimaryAxial == true || TertiaryTagged == true)
					{
						tol.SetSecondaryDatums(sec2);
					}
					if (TertiaryTagged == true)
					{
						tol.SetTertiaryDatums(ter2);
					}
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						tol.Modifier = GdtMCM.MMC;
					}
					tol.Tolerance = nonFosValue;
					tol.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return tol;
				}
				else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
				{
					GdtPerpendicularity.Tolerance = nonFosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtPerpendicularity.Modifier = GdtMCM.MMC;
					}
					GdtPerpendicularity.Feature = feat;
					if (TertiaryTagged == false)
					{
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					}
					return GdtPerpendicularity;
				}
				else
				{
					GdtAngularity GdtAngularity = new GdtAngularity();
					GdtAngularity.Tolerance = nonFosValue;
					if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
					{
						GdtAngularity.Modifier = GdtMCM.MMC;
					}
					GdtAngularity.SetPrimaryDatums(pri2);
					GdtAngularity.SetSecondaryDatums(sec2);
					if (TertiaryTagged == true)
					{
						GdtAngularity.SetTertiaryDatums(ter2);
					}
					GdtAngularity.Feature = feat;
					GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
					GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
					return GdtAngularity;
				}
			}
			else if (feat is GdtCompoundHole)
			{
				// A compound hole is judged by one of its cylinders. The annotation is still
				// attached to the whole compound hole, and CanHaveMMC is asked about the compound
				// hole, not the cylinder.
				GdtAppliedFeatureCollection c1 = ((GdtCompoundHole)feat).GetSubFeatures();
				// The very large starting value means the first cylinder sub-feature always
				// replaces it.
				double minSize = 1e+100;
				GdtSimpleCylinder smallestCylinder = null;
				// The strict less-than keeps the earliest cylinder when radii tie. For example,
				// radii 5, 3 and 3 select the second sub-feature.
				for (int i = 0; i < c1.Count; i++)
				{
					if (c1[i].Feature is GdtCylinder)
					{
						GeoCylinder cylinder = ((GdtSimpleCylinder)c1[i].Feature).GetNomCylinder();
						// Only the nominal radius is compared; the cylinder's axis plays no part
						// in the choice.
						if (cylinder.R < minSize)
						{
							minSize = cylinder.R;
							smallestCylinder = c1[i].Feature as GdtSimpleCylinder;
						}
					}
				}
				// With no cylinder sub-feature, the code skips the tests and reaches the shared
				// exit below, which returns null.
				if (smallestCylinder != null)
				{
					GeoCylinder cylinder = smallestCylinder.GetNomCylinder();
					GeoUnitVector tempCylinder = new GeoUnitVector(cylinder.I, cylinder.J, cylinder.K);
					double temp = Math.Abs(zz.Dot(tempCylinder));
					if ((temp > cos1 && PrimaryAxial == false) || (temp < cos89 && PrimaryAxial == true))
					{
						GdtPerpendicularity.Tolerance = fosValue;
						GdtPerpendicularity.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
						GdtPerpendicularity.Feature = feat;
						if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
						{
							GdtPerpendicularity.Modifier = GdtMCM.MMC;
						}
						GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
						return GdtPerpendicularity;
					}
					else if ((temp < cos89 && PrimaryAxial == false) || (temp > cos1 && PrimaryAxial == true))
					{
						GdtParallelism GdtParallelism = new GdtParallelism();
						GdtParallelism.SetPrimaryDatums(pri2);
						GdtParallelism.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
						GdtParallelism.Tolerance = fosValue;
						if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
						{
							GdtParallelism.Modifier = GdtMCM.MMC;
						}
						GdtParallelism.Feature = feat;
						GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
						GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
						return GdtParallelism;
					}
					else
					{
						GdtAngularity GdtAngularity = new GdtAngularity();
						GdtAngularity.ZoneType = GdtOrientation.GdtOrientationZoneType.CylindricalOrSpherical;
						GdtAngularity.Tolerance = fosValue;
						GdtAngularity.SetPrimaryDatums(pri2);
						GdtAngularity.SetSecondaryDatums(sec2);
						if (TertiaryTagged == true)
						{
							GdtAngularity.SetTertiaryDatums(ter2);
						}
						GdtAngularity.Feature = feat;
						if ((this.CanHaveMMC(feat) == true) && this._rules.TolFeatureAtMMC && this._rules.ApplySize)
						{
							GdtAngularity.Modifier = GdtMCM.MMC;
						}
						GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
						GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
						return GdtAngularity;
					}
				}
			}
			else if (feat is GdtPattern)
			{
				// A pattern is judged by its first sub-feature alone. A null or empty sub-feature
				// list falls through to the null return.
				GdtAppliedFeatureCollection c1 = ((GdtPattern)feat).GetSubFeatures();
				if (c1 != null && c1.Count > 0)
				{
					// The recursive call receives pri2, sec2 and ter2, which are already RFS
					// copies. The nested call copies them again and runs its own
					// PlusMinusForLocation and empty-primary checks.
					GdtAnnotation annot = this.CreateDatumOrientation(c1[0].Feature, pri2, sec2, ter2, fosValue, nonFosValue);
					if (annot != null)
					{
						// The annotation built for the sub-feature is moved to the pattern, so the
						// result refers to the whole pattern. A null result from the nested call
						// falls through to the null return.
						annot.Feature = feat;
						GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
						GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
						GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
						return annot;
					}
				}
			}
			// This exit covers feature types no branch matches, compound holes with no cylinder
			// and patterns with no usable sub-feature. The probe is emptied here too, just as on
			// the other exits that do not return it.
			GdtPerpendicularity.SetPrimaryDatums(new GdtAppliedDatumCollection());
			GdtPerpendicularity.SetSecondaryDatums(new GdtAppliedDatumCollection());
			GdtPerpendicularity.SetTertiaryDatums(new GdtAppliedDatumCollection());
			return null;

		} // function end CreateDatumOrientation
	} // class end GdtGenerativeToleranceSchemes
}
