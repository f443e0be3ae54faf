/*
 * Builds composite distance-between location annotations for features that belong to a pattern,
 * plus helpers about extrudes and constraint chains. CreateLocationCompositeDistanceBetween picks
 * a route by the feature's concrete type and reads its nominal geometry. It then asks
 * PlusMinusLocationAxis, PlusMinusLocationPlane or PlusMinusLocationPoint for plain
 * distance-between annotations, and ConvertDistB2Composite rewraps each one with pattern-level and
 * feature-level tolerances taken from _rules. A null result means no annotation is made for that
 * feature. IsExtrudeBottom filters out blind extrude bottoms, and SetIntersectDists edits a
 * distance list that runs in step with a feature chain.
 */
using System;
using System.Collections;
using System.Linq;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
using MidaVex.Geometry;

namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {
        /// <summary>
        /// Works only when chain[index] is a GdtPlane; for any other feature, dists is left as it
        /// was. dists is indexed by chain position, so it must hold at least chain.Count entries,
        /// or the assignment below throws ArgumentOutOfRangeException.
        /// </summary>
        private void SetIntersectDists(int index, ArrayList dists, GdtFeatureCollection chain)
        {
            //mark intersect distances
            if (chain[index] is GdtPlane)
            {
                //search applied features
                GdtObjectCollection objs = (chain[index] as GdtPlane).GetAppliedFeatures();
                // Every applied feature is checked, so a plane with several intersect lines in the
                // chain marks every one of them, not just the first.
                for (int k = 0; k < objs.Count; k++)
                {
                    //if we have an intersection and it's in the DOF locking features
                    //we haven't tpaken care of
                    if (objs[k] is GdtIntersectLine && chain.Contains(objs[k] as GdtFeature))
                    {
                        //get index in chain and set distance to turn profile off in
                        //hill climber
                        int index2 = chain.IndexOf(objs[k] as GdtFeature);
                        // 1e100 is stored as a boxed double in the ArrayList, and it overwrites
                        // whatever value was at that position.
                        dists[index2] = 1e100;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing applies: an intersect circle, a blind extrude bottom under
        /// ApplySize, a compound hole with no cylinder, an unmatched type, or PlusMinusForLocation
        /// turned off for the types that test it. GdtLine, GdtSimpleLine and GdtSimplePlane are
        /// annotated whatever PlusMinusForLocation says. The else-if order matters, because a
        /// feature that matches several type tests only takes the first one.
        /// </summary>
        private GdtAnnotationCollection CreateLocationCompositeDistanceBetween(
                GdtVerifiedFeature vf,
                GdtAppliedDatumCollection pri,
                GdtAppliedDatumCollection sec,
                GdtAppliedDatumCollection ter, GdtPattern pat, GeoTransform nomtrf)
        {
            // aline and avec are only default-constructed here. The rotation tests below compare
            // the nominal point and axis against these values, not against data read from the
            // part.
            GdtFeature feat = vf.Feature;
            GeoLine aline = new GeoLine();
            GeoUnitVector avec = new GeoUnitVector();
            if (feat is GdtSimpleCone)
            {

                GeoCone cone = (feat as GdtSimpleCone).GetNomCone();
                GeoPoint nompoint = new GeoPoint(cone.X, cone.Y, cone.Z);
                GeoUnitVector nomvec = new GeoUnitVector(cone.I, cone.J, cone.K);
                // The rotation case needs four things: _partRotatedAboutAxis set, a concrete
                // GdtCone, the nominal apex point within 0.00001 of aline, and the axis within
                // cos1 of avec. The axis test uses the absolute dot product, so opposite
                // directions count as aligned.
                if (_partRotatedAboutAxis && feat is GdtCone &&
                    aline.Distance(nompoint) < .00001 && Math.Abs(avec.Dot(nomvec)) > cos1)
                {
                    GdtAnnotationCollection annos
                        = new GdtAnnotationCollection();
                    if (_rules.PlusMinusForLocation)
                    {
                        annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                            pri, sec, ter, true);
                        // The plain distance-between annotations from the axis helper are replaced
                        // by their composite forms, and those are tied to pat.
                        annos = ConvertDistB2Composite(annos, pat);
                        return (annos);
                    }
                }
                else
                {
                    GdtAnnotationCollection annos
                        = new GdtAnnotationCollection();
                    if (_rules.PlusMinusForLocation)
                    {
                        annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                            pri, sec, ter, true);
                        annos = ConvertDistB2Composite(annos, pat);
                        return (annos);
                    }

                }
            }
            else if (feat is GdtSimpleCylinder)
            {
                GeoCylinder cylinder = (feat as GdtSimpleCylinder).GetNomCylinder();
                GeoPoint nompoint = new GeoPoint(cylinder.X, cylinder.Y, cylinder.Z);
                GeoUnitVector nomvec = new GeoUnitVector(cylinder.I, cylinder.J, cylinder.K);

                // This is the same rotation test as for cones, but it needs a concrete GdtCylinder
                // and uses the cylinder's nominal centre point and axis.
                if (_partRotatedAboutAxis && feat is GdtCylinder &&
                    aline.Distance(nompoint) < .00001 && Math.Abs(avec.Dot(nomvec)) > cos1)
                {
                    GdtAnnotationCollection annos
                        = new GdtAnnotationCollection();
                    if (_rules.PlusMinusForLocation)
                    {
                        annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                            pri, sec, ter, true);
                        annos = ConvertDistB2Composite(annos, pat);
                        return (annos);
                    }
                }
                else
                {
                    GdtAnnotationCollection annos
                        = new GdtAnnotationCollection();
                    if (_rules.PlusMinusForLocation)
                    {
                        annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                            pri, sec, ter, true);
                        annos = ConvertDistB2Composite(annos, pat);
                        return (annos);
                    }
                }
            }
            else if (feat is GdtSimpleCircle)
            {
                // Intersect circles are tested inside the GdtSimpleCircle branch, so they get no
                // annotation even though they match this branch.
                if (feat is GdtIntersectCircle)
                    return null;
                GeoCircle circle = (feat as GdtSimpleCircle).GetNomCircle();
                GeoPoint nompoint = new GeoPoint(circle.X, circle.Y, circle.Z);
                GeoUnitVector nomvec = new GeoUnitVector(circle.I, circle.J, circle.K);

                // Same rotation test again, on the circle's centre and normal, and it needs a
                // concrete GdtCircle.
                if (_partRotatedAboutAxis && feat is GdtCircle &&
                    aline.Distance(nompoint) < .00001 && Math.Abs(avec.Dot(nomvec)) > cos1)
                {
                    GdtAnnotationCollection annos
                        = new GdtAnnotationCollection();
                    if (_rules.PlusMinusForLocation)
                    {
                        annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                            pri, sec, ter, true);
                        annos = ConvertDistB2Composite(annos, pat);
                        return (annos);
                    }
                }
                else
                {
                    GdtAnnotationCollection annos
                        = new GdtAnnotationCollection();
                    if (_rules.PlusMinusForLocation)
                    {
                        annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                            pri, sec, ter, true);
                        annos = ConvertDistB2Composite(annos, pat);
                        return (annos);
                    }
                }
            }
            else if (feat is GdtSimpleClosedSlot)
            {
                GdtAnnotationCollection annos
                    = new GdtAnnotationCollection();
                // A closed slot is located by its axis: its nominal centre and I,J,K direction go
                // to the axis helper.
                GeoClosedSlot slot = (feat as GdtSimpleClosedSlot).GetNomClosedSlot();
                GeoUnitVector nomvec = new GeoUnitVector(slot.I, slot.J, slot.K);
                if (_rules.PlusMinusForLocation)
                {
                    GeoPoint nompoint = new GeoPoint(slot.X, slot.Y, slot.Z);
                    annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                        pri, sec, ter, true);
                    annos = ConvertDistB2Composite(annos, pat);
                    return (annos);
                }
            }
            else if (feat is GdtSimpleNotch)
            {
                GdtAnnotationCollection annos
                    = new GdtAnnotationCollection();
                GeoNotch notch = (feat as GdtSimpleNotch).GetNomNotch();
                GeoVector vec1 = new GeoVector(notch.I, notch.J, notch.K);
                GeoVector vec2 = new GeoVector(notch.LongitudeI, notch.LongitudeJ, notch.LongitudeK);
                // The notch is located as a plane whose normal is the cross product of its I,J,K
                // direction and its longitude direction. For example, direction (0,0,1) crossed
                // with longitude (1,0,0) gives (0,1,0).
                vec1 = (vec1.Cross(vec2));
                GeoUnitVector nomvec = new GeoUnitVector(vec1.I, vec1.J, vec1.K);
                if (_rules.PlusMinusForLocation)
                {
                    GeoPoint nompoint = new GeoPoint(notch.X, notch.Y, notch.Z);
                    annos = PlusMinusLocationPlane(annos, vf, nomvec,
                        pri, sec, ter, true, nomtrf);
                    annos = ConvertDistB2Composite(annos, pat);
                    return (annos);

                }


            }
            else if (feat is GdtSimpleEllipse)
            {
                GdtAnnotationCollection annos
                    = new GdtAnnotationCollection();
                GeoEllipse ellipse = (feat as GdtSimpleEllipse).GetNomEllipse();
                GeoPoint nompoint = new GeoPoint(ellipse.X, ellipse.Y, ellipse.Z);
                GeoUnitVector nomvec = new GeoUnitVector(ellipse.I, ellipse.J, ellipse.K);

                if (_rules.PlusMinusForLocation)
                {
                    annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                        pri, sec, ter, true);
                    annos = ConvertDistB2Composite(annos, pat);
                    return (annos);
                }
            }
            else if (feat is GdtPoint)
            {
                if (_rules.PlusMinusForLocation)
                {
                    // GdtPoint is tested before GdtSimplePoint, so such a point is dimensioned as
                    // a plane along its nominal vector using nomtrf, not by its point location.
                    GeoUnitVector nomvec = (feat as GdtSimplePoint).GetNomVector();
                    GdtAnnotationCollection annos = new GdtAnnotationCollection();
                    annos = PlusMinusLocationPlane(annos,
                        vf, nomvec, pri, sec, ter, true, nomtrf);
                    annos = ConvertDistB2Composite(annos, pat);
                    return (annos);
                }
            }
            else if (feat is GdtSimplePoint)
            {
                if (_rules.PlusMinusForLocation)
                {
                    GeoPoint nompoint = (feat as GdtSimplePoint).GetNomPoint();

                    GdtAnnotationCollection annos = new GdtAnnotationCollection();
                    annos = PlusMinusLocationPoint(annos,
                        vf, nompoint, pri, sec, ter, true);
                    annos = ConvertDistB2Composite(annos, pat);
                    return (annos);
                }
            }
            else if (feat is GdtSimpleSphere)
            {
                GeoSphere sphere = (feat as GdtSimpleSphere).GetNomSphere();
                GeoPoint nompoint = new GeoPoint(sphere.X, sphere.Y, sphere.Z);
                // Spheres skip the axis-direction test. Only the centre's distance from aline
                // decides the branch.
                if (_partRotatedAboutAxis && feat is GdtSphere &&
                    aline.Distance(nompoint) < .00001)
                {

                    if (_rules.PlusMinusForLocation)
                    {
                        GdtAnnotationCollection annos = new GdtAnnotationCollection();
                        annos = PlusMinusLocationPoint(annos,
                            vf, nompoint, pri, sec, ter, true);
                        annos = ConvertDistB2Composite(annos, pat);
                        return (annos);
                    }
                }
                else
                {
                    if (_rules.PlusMinusForLocation)
                    {
                        GdtAnnotationCollection annos = new GdtAnnotationCollection();
                        annos = PlusMinusLocationPoint(annos,
                            vf, nompoint, pri, sec, ter, true);
                        annos = ConvertDistB2Composite(annos, pat);
                        return (annos);
                    }
                }
            }
            else if (feat is GdtLine)
            {
                // GdtLine is tested before GdtSimpleLine, so it is located as a plane by its
                // nominal normal. No PlusMinusForLocation check is made here.
                GeoUnitVector normal = (feat as GdtLine).GetNomNormal();
                GdtAnnotationCollection annos = new GdtAnnotationCollection();

                annos = PlusMinusLocationPlane(annos,
                    vf, normal,
                    pri, sec, ter, true, nomtrf);
                annos = ConvertDistB2Composite(annos, pat);
                return (annos);
            }
            else if (feat is GdtSimpleLine)
            {
                GdtAnnotationCollection annos = new GdtAnnotationCollection();
                GeoLine line = (feat as GdtSimpleLine).GetNomLine();
                GeoPoint nompoint = new GeoPoint(line.X, line.Y, line.Z);
                GeoUnitVector nomvec = new GeoUnitVector(line.I, line.J, line.K);

                // A plain GdtSimpleLine is treated as an axis, through its nominal point and
                // direction.
                annos = PlusMinusLocationAxis(annos, vf, nompoint, nomvec,
                    pri, sec, ter, true);
                annos = ConvertDistB2Composite(annos, pat);
                return (annos);
            }
            else if (feat is GdtSimplePlane)
            {
                // When size is applied, the bottom face of a blind extrude gets no location
                // annotation at all.
                if (Rules.ApplySize && IsExtrudeBottom(feat))
                    return null;
                GeoPlane plane = (feat as GdtSimplePlane).GetNomPlane();
                GeoUnitVector nomvec = new GeoUnitVector(plane.I, plane.J, plane.K);
                GdtAnnotationCollection annos = new GdtAnnotationCollection();

                annos = PlusMinusLocationPlane(annos,
                    vf, nomvec, pri, sec, ter, true, nomtrf);
                annos = ConvertDistB2Composite(annos, pat);
                return (annos);
            }
            else if (feat is GdtOpenSlot)
            {
                if (_rules.PlusMinusForLocation)
                {
                    GeoOpenSlot slot = (feat as GdtOpenSlot).GetNomOpenSlot();

                    GeoUnitVector nomvec = new GeoUnitVector(slot.I, slot.J, slot.K);
                    GdtAnnotationCollection annos = new GdtAnnotationCollection();

                    annos = PlusMinusLocationPlane(annos,
                        vf, nomvec, pri, sec, ter, true, nomtrf);
                    annos = ConvertDistB2Composite(annos, pat);

                    return (annos);
                }
            }
            else if (feat is GdtCompoundWidth)
            {
                if (_rules.PlusMinusForLocation)
                {
                    GeoOpenSlot slot = (feat as GdtCompoundWidth).GetNomCompoundWidth();

                    GeoUnitVector nomvec = new GeoUnitVector(slot.I, slot.J, slot.K);
                    GdtAnnotationCollection annos = new GdtAnnotationCollection();

                    annos = PlusMinusLocationPlane(annos,
                        vf, nomvec, pri, sec, ter, true, nomtrf);
                    annos = ConvertDistB2Composite(annos, pat);
                    return (annos);
                }
            }
            else if (feat is GdtCompoundWedge)
            {
                if (_rules.PlusMinusForLocation)
                {
                    GeoWedge slot = (feat as GdtCompoundWedge).GetNomCompoundWedge();

                    GeoUnitVector nomvec = new GeoUnitVector(slot.I, slot.J, slot.K);
                    GdtAnnotationCollection annos = new GdtAnnotationCollection();

                    annos = PlusMinusLocationPlane(annos,
                        vf, nomvec, pri, sec, ter, true, nomtrf);
                    annos = ConvertDistB2Composite(annos, pat);
                    return (annos);
                }
            }
            else if (feat is GdtCompoundHole)
            {
                // The hole is located by its narrowest cylinder. Sub-features that are not
                // GdtCylinder are ignored, and on equal radii the strict < keeps the first one
                // found. For example, radii 5, 3, 3 pick the first radius-3 cylinder.
                GdtAppliedFeatureCollection subfeats = ((GdtCompoundHole)feat).GetSubFeatures();
                GdtAnnotationCollection newannos = new GdtAnnotationCollection();
                double smallestRad = 1e100;
                GdtCylinder smallestCyl = null;
                for (int k = 0; k < subfeats.Count; k++)
                {
                    if (subfeats[k].Feature is GdtCylinder)
                    {
                        GdtCylinder cyl = subfeats[k].Feature as GdtCylinder;
                        GeoCylinder geocyl = cyl.GetNomCylinder();
                        if (geocyl.R < smallestRad)
                        {
                            smallestRad = geocyl.R;
                            smallestCyl = cyl;
                        }
                    }
                }
                // If the hole has no cylinder sub-feature, smallestCyl stays null and control
                // falls through to the final null return.
                if (_rules.PlusMinusForLocation && smallestCyl != null)
                {

                    GeoCylinder nomcyl = smallestCyl.GetNomCylinder();
                    GeoPoint nompoint = new GeoPoint(nomcyl.X, nomcyl.Y, nomcyl.Z);
                    GeoUnitVector nomvec = new GeoUnitVector(nomcyl.I, nomcyl.J, nomcyl.K);

                    newannos = PlusMinusLocationAxis(newannos, vf, nompoint, nomvec,
                        pri, sec, ter, true);
                    // A pattern with one sub-feature or none returns the plain distance-between
                    // annotations, unconverted.
                    if (pat.GetSubFeatures().Count > 1)
                        newannos = ConvertDistB2Composite(newannos, pat);
                    return (newannos);
                }
            }
            return null;
        }

        /// <summary>
        /// Every element of annos is cast to GdtDistanceBetween by the foreach. The result holds at
        /// most one composite per input annotation. The inputs are detached from their features and
        /// origins, and only the new list should be used afterwards.
        /// </summary>
        private GdtAnnotationCollection ConvertDistB2Composite(GdtAnnotationCollection annos,
            GdtPattern pat)
        {
            GdtAnnotationCollection converted = new GdtAnnotationCollection();
            foreach (GdtDistanceBetween dist in annos)
            {
                dist.Feature = pat;
                // max and miny start at 1e100 as "nothing found yet" values. max2 starts at 0 and
                // grows to the largest separation seen along the direction.
                double max = 1e100;
                double max2 = 0;
                double miny = 1e100;
                GeoUnitVector dirvec = dist.GetDirectionVector();
                // When there is no direction, the X axis is used for the origin search only. The
                // composite still copies the original, possibly null, direction.
                if (dirvec == null)
                {
                    dirvec = new GeoUnitVector(1, 0, 0);
                }
                // v1 measures separation along the dimension direction. v2 measures it along one
                // perpendicular and is used only to break ties.
                GeoUnitVector perpvec = dirvec.PerpVector();
                GeoVector v1 = new GeoVector(dirvec.I, dirvec.J, dirvec.K);
                GeoVector v2 = new GeoVector(perpvec.I, perpvec.J, perpvec.K);
                GeoPoint nom = new GeoPoint();
                GeoUnitVector normvec = new GeoUnitVector();
                dist.OriginFeature.DistanceBetweenOriginData(0, nom, normvec);
                GdtCompositeDistanceBetween comdist = new GdtCompositeDistanceBetween();
                comdist.Feature = pat;
                // The pattern-level fields come from the PatternLocating rules. The IntraFeature
                // fields come from the FeatureLocating rules, and each is set to BLOCK or RFS by
                // its own flag.
                comdist.BlockToleranceDecimalPlaces = _rules.PatternLocatingBlockToleranceDecimalPlaces;
                comdist.BlockToleranceDecimalPlacesIntraFeature =
                    _rules.FeatureLocatingToleranceDecimalPlaces;
                comdist.Type = _rules.PatternLocatingBlockTolerance ?
                    GdtDimensionTolerance.GdtDimensionType.BLOCK :
                    GdtDimensionTolerance.GdtDimensionType.RFS;
                comdist.TypeIntraFeature = _rules.FeatureLocatingBlockTolerance ?
                    GdtDimensionTolerance.GdtDimensionType.BLOCK :
                    GdtDimensionTolerance.GdtDimensionType.RFS;

                comdist.ComputeAnswerBy = dist.ComputeAnswerBy;
                comdist.Dimension = dist.Dimension;
                comdist.Direction = dist.Direction;
                comdist.SetDirectionVector(dist.GetDirectionVector());
                comdist.FeatureFosUsage = dist.FeatureFosUsage;
                comdist.FeatureFosUsageIntraFeature = dist.FeatureFosUsage;
                comdist.IsFreeState = dist.IsFreeState;
                comdist.IsStatistical = dist.IsStatistical;
                comdist.IsSuppressed = dist.IsSuppressed;
                comdist.IsToBeInspected = dist.IsToBeInspected;
                // The plus and minus tolerances come from _rules at both levels, not from the
                // source annotation. The dimension, direction and usage flags are copied from the
                // source.
                comdist.MinusTolerance = _rules.PatternLocatingLower;
                comdist.MinusToleranceIntraFeature = _rules.FeatureLocatingLower;
                comdist.NormalTo = dist.NormalTo;
                comdist.OriginFeature = dist.OriginFeature;
                comdist.OriginFeatureFosUsage = dist.OriginFeatureFosUsage;
                comdist.OriginFeatureFosUsageIntraFeature = dist.OriginFeatureFosUsage;
                comdist.PlusTolerance = _rules.PatternLocatingUpper;
                comdist.PlusToleranceIntraFeature = _rules.FeatureLocatingUpper;
                GdtFeature bestfeat = null;
                dist.OriginFeature.DistanceBetweenOriginData(0, nom, normvec);
                // This search picks the pattern member that is nearest to the origin point along
                // the dimension direction. For example, along (1,0,0) from (0,0,0), members at x =
                // 10, 10.0005 and 20 give val = 10, 10.0005 and 20, so the first member becomes
                // best.
                foreach (GdtAppliedFeature apfeat in pat.GetSubFeatures())
                {
                    GeoPoint p2 = new GeoPoint();
                    GeoUnitVector dummyvec = new GeoUnitVector();
                    apfeat.Feature.DistanceBetweenOriginData(0, p2, dummyvec);
                    GeoVector v = new GeoVector(nom, p2);
                    double val = Math.Abs(v1.Dot(v));
                    double val2 = Math.Abs(v2.Dot(v));
                    // A value more than 0.001 below the current best starts a new best. A value
                    // within ±0.001 of it replaces the best only when its perpendicular offset is
                    // smaller. The tie branch does not move max, so the tie window stays anchored
                    // where it is.
                    if (val < max - .001)
                    {
                        max = val;
                        miny = val2;
                        bestfeat = apfeat.Feature;

                    }
                    else if (val < max + .001 && val2 < miny)
                    {
                        miny = val2;
                        bestfeat = apfeat.Feature;
                    }
                    // This tracks the widest spread of members along the direction. In the example
                    // above it ends at 20.
                    if (val > max2)
                    {
                        max2 = val;
                    }
                }
                // With CompositeDistBDetermineOrigin set, the feature-level origin is the member
                // found by the search. Otherwise the feature-level origin is the same as the
                // pattern-level one.
                if (_rules.CompositeDistBDetermineOrigin)
                    comdist.OriginFeatureIntraFeature = bestfeat;
                else
                    comdist.OriginFeatureIntraFeature = dist.OriginFeature;
                // The source annotation is unlinked from the pattern and from its origin, because
                // the composite now holds those references.
                dist.OriginFeature = null;
                dist.Feature = null;
                // If every member lies within epsilon of the origin along the direction, the
                // composite would measure nothing. It is dropped, and all three of its feature
                // references are cleared.
                if (max2 > epsilon)
                {
                    converted.Add(comdist);
                }
                else
                {
                    comdist.Feature = null;
                    comdist.OriginFeature = null;
                    comdist.OriginFeatureIntraFeature = null;
                }

            }
            return converted;
        }

        /// <summary>
        /// Returns true only when feat is the bottom feature of a blind extrude that is applied to
        /// it. The loop stops at the first match.
        /// </summary>
        private bool IsExtrudeBottom(GdtFeature feat)
        {
            GdtObjectCollection objs = feat.GetAppliedFeatures();
            bool retVal = false;
            for (int k = 0; retVal == false && k < objs.Count; k++)
            {
                if (objs[k] is GdtExtrude)
                {
                    GdtExtrude extr = objs[k] as GdtExtrude;
                    // A through extrude is skipped even when feat is its bottom feature.
                    if (extr.IsBlind && feat.Equals(extr.GetBottomFeature()))
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns true when feat is listed among the sub-features of an extrude applied to it, or
        /// when a pattern applied to it is itself in an extrude, checked recursively.
        /// </summary>
        private bool IsInExtrude(GdtFeature feat)
        {
            GdtObjectCollection objs = feat.GetAppliedFeatures();
            bool retVal = false;
            for (int k = 0; retVal == false && k < objs.Count; k++)
            {
                if (objs[k] is GdtExtrude)
                {
            
                    // The inner loop keeps scanning after a match. The outer loop condition then
                    // ends the search.
                    GdtAppliedFeatureCollection subfeats = (objs[k] as GdtExtrude).GetSubFeatures();
                    for (int j = 0; j < subfeats.Count; j++)
                    {
                        if (subfeats[j].Feature.Equals(feat))
                            retVal = true;
                    }
                }
                else if (objs[k] is GdtPattern)
                {
                    // The recursive result overwrites retVal, and it ends the outer loop as soon
                    // as it is true.
                    retVal = IsInExtrude(objs[k] as GdtFeature);
                }
            }
            return retVal;
        }
    }

}
