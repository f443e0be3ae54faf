/*
 * Builds plus/minus dimension annotations: distance-between and angle-between for a plane measured
 * from datum features, and distance-between for the points where a cylinder's axis meets its
 * nominal top and bottom planes. PlusMinusLocationPlane merges the primary, secondary and tertiary
 * datums into one ordered list and walks it for a distance along the plane normal, falling back to
 * an angle-between when no distance locked the plane. PlusMinusLocationIntersectPoint creates the
 * cylinder end points through GetIntersectPoint, then asks DistanceBetweenIntersectPoint for up to
 * three distances per point. Tolerances and the block or location type come from _rules, and every
 * result is appended to the caller's collection, which is returned.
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
		/// Appends to ret at most one distance-between along norm, or failing that one
		/// angle-between, for the plane in vf. The pattern flag bypasses the near-zero nominal
		/// filter. nomtrf supplies the nominal axes used by the angle fallback. ret is returned
		/// after the additions.
		/// </summary>
		private GdtAnnotationCollection PlusMinusLocationPlane(GdtAnnotationCollection ret, GdtVerifiedFeature vf,
			GeoUnitVector norm, GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter, bool pattern,
			GeoTransform nomtrf)
		{
			GdtFeature feat = vf.Feature;

			// Once set, both datum loops stop and the angle fallback is skipped. The
			// true-direction and none branches set it before deciding whether to keep the
			// dimension, so a discarded dimension still ends the search.
			bool first = false;

			// Null datum groups are skipped. Order is primary, secondary, tertiary, so when
			// several datums qualify the earliest one wins.
			GdtAppliedDatumCollection adc = new GdtAppliedDatumCollection();
			for (int i = 0; pri != null && i < pri.Count; ++i)
			{
				adc.Add(pri[i]);
			}
			for (int i = 0; sec != null && i < sec.Count; ++i)
			{
				adc.Add(sec[i]);
			}
			for (int i = 0; ter != null && i < ter.Count; ++i)
			{
				adc.Add(ter[i]);
			}

			// Reference view axis. It is world Z unless a 2D annotation view exists, in which case
			// it is that view's local Z transformed into model space.
			GeoUnitVector global = new GeoUnitVector(0, 0, 1);
			if (_2dAnnotationView != null)
			{
				GeoUnitVector localAxis = new GeoUnitVector(0, 0, 1);
				global = localAxis.Transform(_2dAnnotationView);
			}

			for (int i = 0; !first && i < adc.Count; ++i)
			{
				// Skips the datum that is the feature itself, and any pair that
				// ValidateCompoundSubs rejects.
				if (!feat.Equals(adc[i].Datum.Feature) && ValidateCompoundSubs(feat, adc[i].Datum.Feature))
				{
					GeoPoint orig = new GeoPoint();
					GeoUnitVector dir = new GeoUnitVector();
					// Fills orig and dir from the datum's nominal geometry and reports whether its
					// origin has a true direction, an arbitrary direction, or none.
					GdtFeature.GdtDistanceBetweenOriginType type = adc[i].Datum.Feature.DistanceBetweenOriginData(
						GdtActualNominal.Nominal, orig, dir);
					if (type == GdtFeature.GdtDistanceBetweenOriginType.DstBtwn_True_Dir)
					{
						// The datum direction must be nearly parallel to the plane normal. The
						// sign is ignored by Math.Abs, so opposed normals also qualify.
						if (Math.Abs(dir.Dot(norm)) > cosSmall)
						{
							first = true;
							GdtDistanceBetween dstbtwn = new GdtDistanceBetween();
							dstbtwn.Feature = feat;
							dstbtwn.OriginFeature = adc[i].Datum.Feature;
							dstbtwn.Dimension = GdtDistanceBetween.GdtDistanceDimension.Dstbtwn_Joint;
							dstbtwn.Type = _rules.DistanceBetweenBlockTolerance ?
								GdtDimensionTolerance.GdtDimensionType.Block : GdtDimensionTolerance.GdtDimensionType.Location;
							dstbtwn.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
							dstbtwn.NormalTo = true;
							dstbtwn.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.DstBtwn_NormalTo;
							dstbtwn.SetDirectionVector(norm);
							dstbtwn.MinusTolerance = _rules.DistanceBetweenLower;
							dstbtwn.PlusTolerance = _rules.DistanceBetweenUpper;

							// In 2D mode, a normal whose dot with the view axis exceeds cos89 gets
							// no dimension. Its feature references are cleared instead.
							if (this._do2d && global.Dot(norm) > cos89)
							{
								dstbtwn.Feature = null;
								dstbtwn.OriginFeature = null;
							}
							else if (pattern || dstbtwn.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
							{
								ret.Add(dstbtwn);
							}
							else
							{
								dstbtwn.Feature = null;
								dstbtwn.OriginFeature = null;
							}
						}
					}
					else if (type == GdtFeature.GdtDistanceBetweenOriginType.DstBtwn_Arb_Dir)
					{
						// Only datums whose direction is not nearly parallel to the normal qualify
						// here. This branch leaves first false, so the break ends the search while
						// still allowing the angle fallback below.
						if (Math.Abs(dir.Dot(norm)) < cosBig)
						{
							GdtDistanceBetween dstbtwn = new GdtDistanceBetween();
							dstbtwn.Feature = feat;
							dstbtwn.OriginFeature = adc[i].Datum.Feature;
							dstbtwn.Dimension = GdtDistanceBetween.GdtDistanceDimension.Dstbtwn_Joint;
							dstbtwn.Type = _rules.DistanceBetweenBlockTolerance ?
								GdtDimensionTolerance.GdtDimensionType.Block : GdtDimensionTolerance.GdtDimensionType.Location;
							dstbtwn.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
							dstbtwn.NormalTo = true;
							dstbtwn.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.DstBtwn_NormalTo;
							dstbtwn.SetDirectionVector(norm);
							dstbtwn.MinusTolerance = _rules.DistanceBetweenLower;
							dstbtwn.PlusTolerance = _rules.DistanceBetweenUpper;

							if (this._do2d && global.Dot(norm) > cos89)
							{
								dstbtwn.Feature = null;
								dstbtwn.OriginFeature = null;
							}
							else if (pattern || dstbtwn.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
							{
								ret.Add(dstbtwn);
							}
							else
							{
								dstbtwn.Feature = null;
								dstbtwn.OriginFeature = null;
							}
							break;
						}
					}
					else if (type == GdtFeature.GdtDistanceBetweenOriginType.DstBtwn_None)
					{
						// A datum without direction data qualifies with no angular test.
						first = true;
						GdtDistanceBetween dstbtwn = new GdtDistanceBetween();
						dstbtwn.Feature = feat;
						dstbtwn.OriginFeature = adc[i].Datum.Feature;
						dstbtwn.Dimension = GdtDistanceBetween.GdtDistanceDimension.Dstbtwn_Joint;
						dstbtwn.Type = _rules.DistanceBetweenBlockTolerance ?
							GdtDimensionTolerance.GdtDimensionType.Block : GdtDimensionTolerance.GdtDimensionType.Location;
						dstbtwn.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
						dstbtwn.NormalTo = true;
						dstbtwn.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.DstBtwn_NormalTo;
						dstbtwn.SetDirectionVector(norm);
						dstbtwn.MinusTolerance = _rules.DistanceBetweenLower;
						dstbtwn.PlusTolerance = _rules.DistanceBetweenUpper;

						if (this._do2d && global.Dot(norm) > cos89)
						{
							dstbtwn.Feature = null;
							dstbtwn.OriginFeature = null;
						}
						else if (pattern || dstbtwn.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
						{
							ret.Add(dstbtwn);
						}
						else
						{
							dstbtwn.Feature = null;
							dstbtwn.OriginFeature = null;
						}
					}
				}
			}

			// The angle fallback runs only when the rules ask for it. Rotation about X and Y must
			// be unclaimed, and the feature must be a simple plane.
			if (!first)
			{
				if (this._rules.CreateAngleBetweenForPlanes)
				{
					if (!vf.RxControlled && !vf.RyControlled)
					{
						if (feat is GdtSimplePlane)
						{
							for (int i = 0; !first && i < adc.Count; ++i)
							{
								if (!feat.Equals(adc[i].Datum.Feature) && ValidateCompoundSubs(feat, adc[i].Datum.Feature))
								{
									// Axes of the nominal transform. If norm lies along ZDir, X
									// and Y each give a dot of 0, so the test below passes.
									GeoUnitVector XDir = new GeoUnitVector(1, 0, 0).Transform(nomtrf);
									GeoUnitVector YDir = new GeoUnitVector(0, 1, 0).Transform(nomtrf);
									GeoUnitVector ZDir = new GeoUnitVector(0, 0, 1).Transform(nomtrf);

									if (Math.Abs(XDir.Dot(norm)) < cosBig || Math.Abs(YDir.Dot(norm)) < cosBig || Math.Abs(ZDir.Dot(norm)) < cosBig) // if any dirs are at an angle, lock.
									{

										GeoPoint orig = new GeoPoint();
										GeoUnitVector dir = new GeoUnitVector();
										GdtFeature.GdtDistanceBetweenOriginType type = adc[i].Datum.Feature.DistanceBetweenOriginData(
											GdtActualNominal.Nominal, orig, dir);
										if (type == GdtFeature.GdtDistanceBetweenOriginType.DstBtwn_True_Dir)
										{
											// Needs a true-direction datum that is angled relative
											// to the plane, the opposite of the distance test
											// above.
											if (Math.Abs(dir.Dot(norm)) < cosSmall)
											{
												GdtAngleBetween angbtwn = new GdtAngleBetween();
												angbtwn.Feature = feat;
												angbtwn.OriginFeature = adc[i].Datum.Feature;
												angbtwn.Dimension = GdtAngleBetween.GdtAngleDimension.Angle;
												angbtwn.Type = _rules.AngleBetweenBlockTolerance ?
													GdtDimensionTolerance.GdtDimensionType.Block : GdtDimensionTolerance.GdtDimensionType.Location;
												angbtwn.BlockToleranceDecimalPlaces = _rules.AngleBetweenBlockToleranceDecimalPlaces;
												angbtwn.Direction = GdtAngleBetween.GdtAngleBetweenDirection.Angl_FromstobOut;
												// The angle is measured about the axis perpendicular
												// to both the plane normal and the datum direction.
												angbtwn.SetDirectionVector(norm.Cross(dir));
												angbtwn.MinusTolerance = _rules.AngleBetweenLower;
												angbtwn.PlusTolerance = _rules.AngleBetweenUpper;
												// The nominal is computed before the 2D check so it
												// is ready for the filter below.
												double nom = angbtwn.ComputeNominal();
												if (this._do2d && global.Dot(norm) > cos89)
												{
													angbtwn.Feature = null;
													angbtwn.OriginFeature = null;
												}
												else if (pattern || (Math.Abs(nom) > epsilon
													&& Math.Abs(Math.Abs(nom) - (Math.PI / 2.0)) > epsilon
													&& Math.Abs(Math.Abs(nom) - Math.PI) > epsilon))
												{
													// Marks rotation about X and Y as controlled by this
													// angle. A later call for the same feature then
													// fails the check that opens the fallback.
													first = true;
													ret.Add(angbtwn);
													vf.RxControlled = true;
													vf.RyControlled = true;
													vf.RxControls.Add(angbtwn);
													vf.RyControls.Add(angbtwn);
												}
												else
												{
													angbtwn.Feature = null;
													angbtwn.OriginFeature = null;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Handles only cylinders; any other feature returns ret unchanged. Each end point is
		/// paired with each of vec1, vec2 and vec3, and any of these may be null.
		/// </summary>
		private GdtAnnotationCollection PlusMinusLocationIntersectPoint(GdtAnnotationCollection ret, GdtFeature feat,
			GeoUnitVector vec1, GeoUnitVector vec2, GeoUnitVector vec3, GdtAppliedDatumCollection datums, bool pattern)
		{
			GdtIntersectPoint top = null;
			GdtIntersectPoint bottom = null;
			GeoPoint TopPt = null;
			GeoPoint BottomPt = null;
			GeoUnitVector TopVec = null;
			GeoUnitVector BottomVec = null;
			if (feat is GdtCylinder)
			{
				GdtCylinder cylinder = feat as GdtCylinder;
				GeoCylinder geocyl = cylinder.GetNomCylinder();
				GeoPlane tp = cylinder.GetNomTop();
				GeoPlane bm = cylinder.GetNomBottom();
				// The axis line is built from the cylinder's location and direction and
				// intersected with the nominal top and bottom planes. TopVec and BottomVec are
				// those planes' normals.
				GeoLine cent = new GeoLine();
				cent.XYZIJK(geocyl.X, geocyl.Y, geocyl.Z, geocyl.I, geocyl.J, geocyl.K);
				TopPt = GeoPoint.Intersect(cent, tp);
				BottomPt = GeoPoint.Intersect(cent, bm);
				TopVec = new GeoUnitVector(tp.I, tp.J, tp.K);
				BottomVec = new GeoUnitVector(bm.I, bm.J, bm.K);
				// Either call returns null when no part plane contains the point with a parallel
				// normal. That end is then skipped.
				top = GetIntersectPoint(feat, TopPt, TopVec);
				bottom = GetIntersectPoint(feat, BottomPt, BottomVec);
			}
			if (top != null)
			{
				top.Name = feat.Name + "_Top";
				// Each direction is tried on its own. A null result means the direction was null,
				// lay too close to the point's vector, or no datum fitted it.
				GdtDistanceBetween db1 = DistanceBetweenIntersectPoint(top, TopPt, TopVec, vec1, datums);
				if (db1 != null)
				{
					// The top-end distance is kept if pattern is set or its nominal exceeds
					// epsilon; otherwise its feature references are cleared.
					if (pattern || db1.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
					{
						ret.Add(db1);
					}
					else
					{
						db1.Feature = null;
						db1.OriginFeature = null;
					}
				}
				GdtDistanceBetween db2 = DistanceBetweenIntersectPoint(top, TopPt, TopVec, vec2, datums);
				if (db2 != null)
				{
					if (pattern || db2.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
					{
						ret.Add(db2);
					}
					else
					{
						db2.Feature = null;
						db2.OriginFeature = null;
					}
				}
				GdtDistanceBetween db3 = DistanceBetweenIntersectPoint(top, TopPt, TopVec, vec3, datums);
				if (db3 != null)
				{
					if (pattern || db3.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
					{
						ret.Add(db3);
					}
					else
					{
						db3.Feature = null;
						db3.OriginFeature = null;
					}
				}
				// The point joins the part's features when any of the three calls returned a
				// dimension, even if the nominal test then rejected all of them.
				if (db1 != null || db2 != null || db3 != null)
				{
					_part.Features.Add(top);
				}
				else
				{
					top = new GdtIntersectPoint();
				}
			}
			if (bottom != null)
			{
				// The bottom end repeats the top-end steps with the "_Bot" suffix and BottomPt and
				// BottomVec.
				bottom.Name = feat.Name + "_Bot";
				GdtDistanceBetween db1 = DistanceBetweenIntersectPoint(bottom, BottomPt, BottomVec, vec1, datums);
				if (db1 != null)
				{
					if (pattern || db1.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
					{
						ret.Add(db1);
					}
					else
					{
						db1.Feature = null;
						db1.OriginFeature = null;
					}
				}
				GdtDistanceBetween db2 = DistanceBetweenIntersectPoint(bottom, BottomPt, BottomVec, vec2, datums);
				if (db2 != null)
				{
					if (pattern || db2.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
					{
						ret.Add(db2);
					}
					else
					{
						db2.Feature = null;
						db2.OriginFeature = null;
					}
				}
				GdtDistanceBetween db3 = DistanceBetweenIntersectPoint(bottom, BottomPt, BottomVec, vec3, datums);
				if (db3 != null)
				{
					if (pattern || db3.ComputeNominal() > epsilon) // if not a pattern and is nominal, dont create.
					{
						ret.Add(db3);
					}
					else
					{
						db3.Feature = null;
						db3.OriginFeature = null;
					}
				}
				// Same rule as the top point: the bottom point joins the part's features when any
				// call returned a dimension.
				if (db1 != null || db2 != null || db3 != null)
				{
					_part.Features.Add(bottom);
				}
				else
				{
					bottom = new GdtIntersectPoint();
				}
			}
			return ret;
		}
		/// <summary>
		/// Scans _part.Features in order and returns a point feature for the first plane that both
		/// contains pt and has a normal parallel or opposed to vector. Returns null if no plane
		/// matches.
		/// </summary>
		private GdtIntersectPoint GetIntersectPoint(GdtFeature feat, GeoPoint pt, GeoUnitVector vector)
		{
			GdtIntersectPoint ret = null;
			for (int i = 0; ret == null && i < _part.Features.Count; ++i)
			{
				if (_part.Features[i] is GdtPlane)
				{
					GeoPlane plane = (_part.Features[i] as GdtPlane).GetNomPlane();
					GeoPoint pt2 = new GeoPoint(plane.X, plane.Y, plane.Z);
					GeoUnitVector vec2 = new GeoUnitVector(plane.I, plane.J, plane.K);
					GeoVector vip = new GeoVector(pt, pt2);
					GeoVector vfp = new GeoVector(plane.I, plane.J, plane.K);
					// The offset from pt to the plane's origin is dotted with the plane normal. A
					// value near zero places pt on the plane.
					if (Math.Abs(vip.Dot(vfp)) < epsilon) // in plane
					{
						if (Math.Abs(vector.Dot(vec2)) > cos1) // parallel
						{
							// The new point links the cylinder and the matching plane, both
							// nominal, and takes pt and vector as its nominal location and
							// direction.
							ret = new GdtIntersectPoint();
							ret.SetFeature1(new GdtAppliedFeature(feat, GdtActualNominal.Nominal));
							ret.SetFeature2(new GdtAppliedFeature(_part.Features[i], GdtActualNominal.Nominal));
							ret.SetNomPoint(pt);
							ret.SetNomVector(vector);
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Returns a distance from ipt to the first datum in datums that fits dir, or null. dir
		/// must be non-null and not nearly parallel to the point's own vector (|dot| &lt; cos80).
		/// </summary>
		private GdtDistanceBetween DistanceBetweenIntersectPoint(GdtIntersectPoint ipt, GeoPoint origin,
			GeoUnitVector vector, GeoUnitVector dir, GdtAppliedDatumCollection datums)
		{
			GdtDistanceBetween ret = null;
			if (dir != null && Math.Abs(vector.Dot(dir)) < cos80)
			{
				for (int i = 0; ret == null && i < datums.Count; ++i)
				{
					GeoPoint org2 = new GeoPoint();
					GeoUnitVector uvec = new GeoUnitVector();
					// Both type checks run for each datum, but a datum reports one type, so at
					// most one branch builds a result.
					GdtFeature.GdtDistanceBetweenOriginType type = datums[i].Datum.Feature.DistanceBetweenOriginData(
						GdtActualNominal.Nominal, org2, uvec);
					if (type == GdtFeature.GdtDistanceBetweenOriginType.DstBtwn_True_Dir)
					{
						// A true-direction datum must lie nearly parallel to dir. The dimension
						// then follows the datum's own direction uvec.
						if (Math.Abs(dir.Dot(uvec)) > cos10)
						{
							ret = new GdtDistanceBetween();
							ret.Feature = ipt;
							ret.OriginFeature = datums[i].Datum.Feature;
							ret.Dimension = GdtDistanceBetween.GdtDistanceDimension.Dstbtwn_Joint;
							ret.Type = _rules.DistanceBetweenBlockTolerance ?
								GdtDimensionTolerance.GdtDimensionType.Block : GdtDimensionTolerance.GdtDimensionType.Location;
							ret.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
							ret.NormalTo = true;
							ret.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.DstBtwn_NormalTo;
							ret.SetDirectionVector(uvec);
							ret.MinusTolerance = _rules.DistanceBetweenLower;
							ret.PlusTolerance = _rules.DistanceBetweenUpper;
						}
					}
					if (type == GdtFeature.GdtDistanceBetweenOriginType.DstBtwn_Arb_Dir)
					{
						// An arbitrary-direction datum qualifies when it is not nearly parallel to
						// dir. The dimension follows dir itself.
						if (Math.Abs(dir.Dot(uvec)) < cos89)
						{
							ret = new GdtDistanceBetween();
							ret.Feature = ipt;
							ret.OriginFeature = datums[i].Datum.Feature;
							ret.Dimension = GdtDistanceBetween.GdtDistanceDimension.Dstbtwn_Joint;
							ret.Type = _rules.DistanceBetweenBlockTolerance ?
								GdtDimensionTolerance.GdtDimensionType.Block : GdtDimensionTolerance.GdtDimensionType.Location;
							ret.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
							ret.NormalTo = true;
							ret.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.DstBtwn_NormalTo;
							ret.SetDirectionVector(dir);
							ret.MinusTolerance = _rules.DistanceBetweenLower;
							ret.PlusTolerance = _rules.DistanceBetweenUpper;
						}
					}
				}
			}
			return ret;
		}
	}
}
