/*
 * Generates plus/minus linear location dimensions (GdtDistanceBetween) for a verified feature's
 * axis or point, measured from its applied datums, and appends them to the caller's collection,
 * which is then returned. Both location methods merge the primary, secondary and tertiary datums
 * in that order and walk them until the directions they handle are taken or the datums run out.
 * Each kept dimension is recorded in the verified feature's X/Y/Z controls, so a later call for
 * the same feature starts with those directions done. Directions still open at the end go, with
 * the merged datum list, to PlusMinusLocationIntersectPoint when the rules ask for constructs. The
 * intersect-line check lets the axis method return early for a line whose two defining planes are
 * both already controlled in Z.
 */
using System;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using MidaVex.GdtAnalysisSupport;

namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {

        /// <summary>
        /// Adds plus/minus location dimensions for the axis of vf, whose direction is vector, into
        /// ret and returns ret. X and Y come from the feature reference frame, or from the 2D
        /// annotation view when one is set. Each datum can give an X and a Y dimension, depending
        /// on whether it reports a PointOnLine origin, a line parallel or skew to the axis, or a
        /// plane. pri, sec and ter may each be null, and origin is not read.
        /// </summary>
        private GdtAnnotationCollection PlusMinusLocationAxis(GdtAnnotationCollection ret, GdtVerifiedFeature vf, GeoPoint origin,
            GeoUnitVector vector, GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter, bool pattern)
        {
            GdtFeature f = vf.Feature;
            bool xSet = false;
            bool ySet = false;
            bool zSet = false;
            // Primary datums come first, then secondary, then tertiary, so an earlier datum has
            // first claim on each direction.
            GdtAppliedDatumCollection dats = new GdtAppliedDatumCollection();
            for (int n = 0; pri != null && n < pri.Count; n++)
                dats.Add(pri[n]);
            for (int n = 0; sec != null && n < sec.Count; n++)
                dats.Add(sec[n]);
            for (int n = 0; ter != null && n < ter.Count; n++)
                dats.Add(ter[n]);

            GeoUnitVector x = new GeoUnitVector(1, 0, 0);
            GeoUnitVector y = new GeoUnitVector(0, 1, 0);
            GeoUnitVector z = new GeoUnitVector(0, 0, 1);
            // The unit X, Y and Z vectors are carried through the feature reference frame to give
            // the directions that dimensions are sought along.
            GeoTransform frt = vf.FeatureReferenceFrame;
            x = x.Transform(frt);
            y = y.Transform(frt);
            z = z.Transform(frt);
            // With a 2D annotation view, the view's own X and Y replace the frame directions. z
            // becomes the view's Z, which the PointOnLine branches test V against.
            if (_2dAnnotationView != null)
            {
                GeoUnitVector x2 = new GeoUnitVector(1, 0, 0);
                GeoUnitVector y2 = new GeoUnitVector(0, 1, 0);
                GeoUnitVector z2 = new GeoUnitVector(0, 0, 1);
                x2 = x2.Transform(_2dAnnotationView);
                y2 = y2.Transform(_2dAnnotationView);
                GeoUnitVector z3 = z2.Transform(_2dAnnotationView);
                // The two view directions swap so that x stays the one nearest the frame X.
                // Example: frame x is (0,1,0), x2 is (1,0,0) and y2 is (0,1,0); |x·x2| is 0 and
                // |x·y2| is 1, so they swap and x becomes (0,1,0).
                if (Math.Abs(x.Dot(x2)) < Math.Abs(x.Dot(y2)))
                {
                    GeoUnitVector hold = y2;
                    y2 = x2;
                    x2 = hold;
                }
                x = x2;
                y = y2;
                z = z3;
            }
            // Z counts as done from the start, so the loop looks only for X and Y and the
            // construct call never receives a Z direction. X and Y start from whatever control vf
            // already has.
            zSet = true;
            xSet = vf.XControlled;
            ySet = vf.YControlled;
            // Stops once X and Y are both set or the datums run out; with zSet already true, !zSet
            // never keeps it going.
            for (int n = 0; (!xSet || !ySet || !zSet) && n < dats.Count; n++)
            {
                // For an intersect line under the CreateAngleBetweenForPlanes rule, ret is
                // returned at once when IsPlusMinusIntersectLineRequired reports both planes
                // controlled, which skips both dimensions and constructs. The test runs only when
                // the loop body is entered.
                if (f is GdtIntersectLine && _rules.CreateAngleBetweenForPlanes
                    && !IsPlusMinusIntersectLineRequired(f as GdtIntersectLine))
                    return ret;
                // A feature is never dimensioned to itself, and any pair that ValidateCompoundSubs
                // rejects is skipped.
                if (!f.Equals(dats[n].Datum.Feature) && ValidateCompoundSubs(f, dats[n].Datum.Feature))
                {
                    GeoPoint O = new GeoPoint();
                    GeoUnitVector V = new GeoUnitVector();
                    // Nominal data is requested. The returned type picks the branch below, and V
                    // is then read as the datum's direction.
                    GdtFeature.GdtDistanceBetweenOriginType type = dats[n].Datum.Feature.DistanceBetweenOriginData(
                        GdtActualNominal.GdtNominal, O, V);
                    // For a PointOnLine origin the dimension runs along V itself. It goes to X
                    // when |x·V| reaches cos45, otherwise to Y, and V nearly along the axis
                    // (|vector·V| at or above cosBig) gives neither.
                    if (type == GdtFeature.GdtDistanceBetweenOriginType.PointOnLine)
                    {
                        if (!xSet && Math.Abs(vector.Dot(V)) < cosBig && Math.Abs(x.Dot(V)) >= cos45)
                        {
                            xSet = true;
                            GdtDistanceBetween pm = new GdtDistanceBetween();
                            pm.Feature = f;
                            pm.OriginFeature = dats[n].Datum.Feature;
                            pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                            // BlockTolerance or NonBlockTolerance follows the
                            // DistanceBetweenBlockTolerance rule, and the decimal places and both
                            // tolerances also come from _rules.
                            pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                                GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                            pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                            pm.NormalTo = true;
                            pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                            pm.SetDirectionVector(V);
                            pm.MinusTolerance = _rules.DistanceBetweenLower;
                            pm.PlusTolerance = _rules.DistanceBetweenUpper;
                            // In 2D mode, when z·V exceeds cos89 the dimension is dropped: its
                            // feature links are cleared and it is not added.
                            if (_do2d && (z.Dot(V) > cos89))
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                            else if (pattern || pm.ComputeNominal() > epsilon)
                            {
                                ret.Add(pm);
                                // Marking vf and listing the dimension in XControls makes a later
                                // call for this feature start with X already done.
                                vf.XControlled = true;
                                vf.XControls.Add(pm);
                            }
                            else
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                        }
                        else if (!ySet && Math.Abs(vector.Dot(V)) < cosBig && Math.Abs(y.Dot(V)) >= cos45)
                        {
                            ySet = true;
                            GdtDistanceBetween pm = new GdtDistanceBetween();
                            pm.Feature = f;
                            pm.OriginFeature = dats[n].Datum.Feature;
                            pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                            pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                                GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                            pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                            pm.NormalTo = true;
                            pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                            pm.SetDirectionVector(V);
                            pm.MinusTolerance = _rules.DistanceBetweenLower;
                            pm.PlusTolerance = _rules.DistanceBetweenUpper;
                            if (_do2d && (z.Dot(V) > cos89))
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                            else if (pattern || pm.ComputeNominal() > epsilon)
                            {
                                ret.Add(pm);
                                vf.YControlled = true;
                                vf.YControls.Add(pm);
                            }
                            else
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                        }
                    }
                    else if (type == GdtFeature.GdtDistanceBetweenOriginType.Line && Math.Abs(vector.Dot(V)) > cos1)
                    {
                        if (!xSet && Math.Abs(x.Dot(vector)) < cosBig && Math.Abs(x.Dot(V)) < cosBig)
                        {
                            xSet = true;
                            GdtDistanceBetween pm = new GdtDistanceBetween();
                            pm.Feature = f;
                            pm.OriginFeature = dats[n].Datum.Feature;
                            pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                            pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                                GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                            pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                            pm.NormalTo = true;
                            pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                            pm.SetDirectionVector(x);
                            pm.MinusTolerance = _rules.DistanceBetweenLower;
                            pm.PlusTolerance = _rules.DistanceBetweenUpper;
                            if (pattern || pm.ComputeNominal() > epsilon)
                            {
                                ret.Add(pm);
                                vf.XControlled = true;
                                vf.XControls.Add(pm);
                            }
                            else
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                        }
                        // This is not an else, so the same parallel datum line may set Y in the
                        // pass that just set X.
                        if (!ySet && Math.Abs(y.Dot(vector)) < cosBig && Math.Abs(y.Dot(V)) < cosBig)
                        {
                            ySet = true;
                            GdtDistanceBetween pm = new GdtDistanceBetween();
                            pm.Feature = f;
                            pm.OriginFeature = dats[n].Datum.Feature;
                            pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                            pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                                GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                            pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                            pm.NormalTo = true;
                            pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                            pm.SetDirectionVector(y);
                            pm.MinusTolerance = _rules.DistanceBetweenLower;
                            pm.PlusTolerance = _rules.DistanceBetweenUpper;
                            if (pattern || pm.ComputeNominal() > epsilon)
                            {
                                ret.Add(pm);
                                vf.YControlled = true;
                                vf.YControls.Add(pm);
                            }
                            else
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                        }
                    }
                    else if (!_do2d && type == GdtFeature.GdtDistanceBetweenOriginType.Line && Math.Abs(vector.Dot(V)) <= cos1)
                    {
                        // V2 = vector × V is square to both the axis and the datum line. Example:
                        // an axis along (0,0,1) and a datum along (1,0,0) give V2 = (0,1,0), which
                        // matches y rather than x in an identity frame and so yields a Y
                        // dimension.
                        GeoUnitVector V2 = vector.Cross(V);
                        if (!xSet && Math.Abs(vector.Dot(V2)) < cosBig && Math.Abs(x.Dot(V2)) >= cos45)
                        {
                            xSet = true;
                            GdtDistanceBetween pm = new GdtDistanceBetween();
                            pm.Feature = f;
                            pm.OriginFeature = dats[n].Datum.Feature;
                            pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                            pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                                GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                            pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                            pm.NormalTo = true;
                            pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                            // The dimension runs along V2 itself, not along a frame direction.
                            pm.SetDirectionVector(V2);
                            pm.MinusTolerance = _rules.DistanceBetweenLower;
                            pm.PlusTolerance = _rules.DistanceBetweenUpper;
                            if (pattern || pm.ComputeNominal() > epsilon)
                            {
                                ret.Add(pm);
                                vf.XControlled = true;
                                vf.XControls.Add(pm);
                            }
                            else
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                        }
                        else if (!ySet && Math.Abs(vector.Dot(V2)) < cosBig && Math.Abs(y.Dot(V2)) >= cos45)
                        {
                            ySet = true;
                            GdtDistanceBetween pm = new GdtDistanceBetween();
                            pm.Feature = f;
                            pm.OriginFeature = dats[n].Datum.Feature;
                            pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                            pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                                GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                            pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                            pm.NormalTo = true;
                            pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                            pm.SetDirectionVector(V2);
                            pm.MinusTolerance = _rules.DistanceBetweenLower;
                            pm.PlusTolerance = _rules.DistanceBetweenUpper;
                            if (pattern || pm.ComputeNominal() > epsilon)
                            {
                                ret.Add(pm);
                                vf.YControlled = true;
                                vf.YControls.Add(pm);
                            }
                            else
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                        }
                    }
                    else if (type == GdtFeature.GdtDistanceBetweenOriginType.Plane)
                    {
                        // Only a plane whose normal V lies along the direction locates the axis
                        // in that direction.
                        if (!xSet && Math.Abs(x.Dot(vector)) < cosBig && Math.Abs(x.Dot(V)) > cos1)
                        {
                            xSet = true;
                            GdtDistanceBetween pm = new GdtDistanceBetween();
                            pm.Feature = f;
                            pm.OriginFeature = dats[n].Datum.Feature;
                            pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                            pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                                GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                            pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                            pm.NormalTo = true;
                            pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                            // Measured along the frame direction, which the test above found to
                            // lie within cos1 of the plane normal.
                            pm.SetDirectionVector(x);
                            pm.MinusTolerance = _rules.DistanceBetweenLower;
                            pm.PlusTolerance = _rules.DistanceBetweenUpper;
                            if (pattern || pm.ComputeNominal() > epsilon)
                            {
                                ret.Add(pm);
                                vf.XControlled = true;
                                vf.XControls.Add(pm);
                            }
                            else
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                        }
                        if (!ySet && Math.Abs(y.Dot(vector)) < cosBig && Math.Abs(y.Dot(V)) > cos1)
                        {
                            ySet = true;
                            GdtDistanceBetween pm = new GdtDistanceBetween();
                            pm.Feature = f;
                            pm.OriginFeature = dats[n].Datum.Feature;
                            pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                            pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                                GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                            pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                            pm.NormalTo = true;
                            pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                            pm.SetDirectionVector(y);
                            pm.MinusTolerance = _rules.DistanceBetweenLower;
                            pm.PlusTolerance = _rules.DistanceBetweenUpper;
                            if (pattern || pm.ComputeNominal() > epsilon)
                            {
                                ret.Add(pm);
                                vf.YControlled = true;
                                vf.YControls.Add(pm);
                            }
                            else
                            {
                                pm.Feature = null;
                                pm.OriginFeature = null;
                            }
                        }
                    }
                }
            }
            // Constructs are requested only under CreateConstructsForPlusMinus, and only when a
            // direction is still open.
            if (_rules.CreateConstructsForPlusMinus)
            {
                if (!xSet || !ySet || !zSet)
                {
                    // Each open direction is passed as its vector and each set one as null.
                    // Example: with X found and Y not, the call gets (null, y, null), since zSet
                    // is always true.
                    GeoUnitVector Xvec = xSet ? null : x;
                    GeoUnitVector Yvec = ySet ? null : y;
                    GeoUnitVector Zvec = zSet ? null : z;
                    PlusMinusLocationIntersectPoint(ret, f, Xvec, Yvec, Zvec, dats, pattern);
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds location dimensions for a point feature vf into ret and returns ret, as
        /// PlusMinusLocationAxis does for an axis: each datum plane gives the distance along the
        /// frame direction its normal lies on, each datum axis or point the distances square to it.
        /// pri, sec and ter may each be null.
        /// </summary>
        private GdtAnnotationCollection PlusMinusLocationPoint(GdtAnnotationCollection ret, GdtVerifiedFeature vf, GeoPoint point,
            GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter, bool pattern)
        {
            GdtFeature f = vf.Feature;
            GdtAppliedDatumCollection dats = new GdtAppliedDatumCollection();
            for (int n = 0; pri != null && n < pri.Count; n++)
                dats.Add(pri[n]);
            for (int n = 0; sec != null && n < sec.Count; n++)
                dats.Add(sec[n]);
            for (int n = 0; ter != null && n < ter.Count; n++)
                dats.Add(ter[n]);
            GeoTransform frt = vf.FeatureReferenceFrame;
            // The three frame axes are carried through the feature reference frame. Indices 0, 1
            // and 2 mean X, Y and Z here and in set and controls.
            GeoUnitVector[] axes = { new GeoUnitVector(1, 0, 0).Transform(frt), new GeoUnitVector(0, 1, 0).Transform(frt), new GeoUnitVector(0, 0, 1).Transform(frt) };
            // Directions start as set when vf already controls them, so a repeat call adds nothing
            // for those directions.
            bool[] set = { vf.XControlled, vf.YControlled, vf.ZControlled };
            GdtAnnotationCollection[] controls = { vf.XControls, vf.YControls, vf.ZControls };
            // Unlike the axis method, all three directions are sought, and one datum can fill
            // several of them in a single pass.
            for (int n = 0; (!set[0] || !set[1] || !set[2]) && n < dats.Count; n++)
            {
                // Same self and ValidateCompoundSubs filter as the axis method.
                if (f.Equals(dats[n].Datum.Feature) || !ValidateCompoundSubs(f, dats[n].Datum.Feature))
                    continue;
                GeoPoint O = new GeoPoint();
                GeoUnitVector V = new GeoUnitVector();
                GdtFeature.GdtDistanceBetweenOriginType type = dats[n].Datum.Feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, O, V);
                // Example: a datum line with V = (0,0,1) in an identity frame fits X and Y, whose
                // dots with V are 0, but not Z, whose dot is 1. It adds X and Y dimensions and
                // leaves Z for a later datum. A type other than Plane, Line or DBO_POINT_POINT
                // fits nothing.
                for (int k = 0; k < 3; k++)
                {
                    // A plane locates along its normal, a line square to itself, a point every way.
                    bool fits = type == GdtFeature.GdtDistanceBetweenOriginType.Plane ? Math.Abs(axes[k].Dot(V)) > cos1 :
                        type == GdtFeature.GdtDistanceBetweenOriginType.Line ? Math.Abs(axes[k].Dot(V)) < cosBig :
                        type == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_POINT;
                    if (set[k] || !fits)
                        continue;
                    set[k] = true;
                    GdtDistanceBetween pm = new GdtDistanceBetween();
                    pm.Feature = f;
                    pm.OriginFeature = dats[n].Datum.Feature;
                    pm.Dimension = GdtDistanceBetween.GdtDistanceDimension.Linear;
                    pm.Type = _rules.DistanceBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BlockTolerance :
                        GdtDimensionTolerance.GdtDimensionType.NonBlockTolerance;
                    pm.BlockToleranceDecimalPlaces = _rules.DistanceBetweenBlockToleranceDecimalPlaces;
                    pm.NormalTo = true;
                    pm.Direction = GdtDistanceBetween.GdtDistanceBetweenDirection.PointOnLine;
                    // Each dimension here runs along the frame axis, even for a line datum.
                    pm.SetDirectionVector(axes[k]);
                    pm.MinusTolerance = _rules.DistanceBetweenLower;
                    pm.PlusTolerance = _rules.DistanceBetweenUpper;
                    // Same pattern and epsilon rule as the axis method: a zero nominal is dropped
                    // unless this is a pattern.
                    if (pattern || pm.ComputeNominal() > epsilon)
                    {
                        ret.Add(pm);
                        controls[k].Add(pm);
                    }
                    else
                    {
                        pm.Feature = null;
                        pm.OriginFeature = null;
                    }
                }
            }
            // The controlled flags are raised only for directions that gained a dimension in the
            // controls, whether from this call or an earlier one.
            vf.XControlled |= vf.XControls.Count > 0;
            vf.YControlled |= vf.YControls.Count > 0;
            vf.ZControlled |= vf.ZControls.Count > 0;
            // Open directions go to the construct call as vectors and set ones as null, just as in
            // the axis method but with Z included.
            if (_rules.CreateConstructsForPlusMinus && (!set[0] || !set[1] || !set[2]))
                PlusMinusLocationIntersectPoint(ret, f, set[0] ? null : axes[0], set[1] ? null : axes[1], set[2] ? null : axes[2], dats, pattern);
            return ret;
        }

        /// <summary>
        /// True when the intersect line still needs a plus/minus location: when either of its
        /// planes is not yet located along its normal, angles between the planes do not fix it.
        /// </summary>
        private bool IsPlusMinusIntersectLineRequired(GdtIntersectLine line)
        {
            // Either plane accessor may return null, and a missing plane counts as not yet
            // located.
            GdtAppliedFeature[] planes = { line.GetPlaneFeature1(), line.GetPlaneFeature2() };
            foreach (GdtAppliedFeature plane in planes)
            {
                // The plane's verified record is looked up in _spv.SortedFeatures by its feature.
                // A missing record, or a record without Z control, means the line still needs a
                // dimension, and the first such plane ends the check.
                GdtVerifiedFeature pv = plane == null ? null : _spv.SortedFeatures[plane.Feature];
                if (pv == null || !pv.ZControlled)
                    return true;
            }
            // Reached only when both planes exist and are controlled in Z. PlusMinusLocationAxis
            // then returns without adding dimensions.
            return false;
        }
    }
}
