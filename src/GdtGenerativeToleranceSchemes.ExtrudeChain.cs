/*
 * Generates chained location dimensions for the planes, holes and intersect lines of one extrude
 * feature and returns the kept dimensions as an annotation collection. A working frame is built
 * from the datum reference frame and the extrude normal. Along each in-plane axis, the feature
 * nearest the datum origin is located from the given datums. The remaining features are then
 * chained outward in four passes (positive X, negative X, positive Y, negative Y), each new
 * dimension measured from the feature dimensioned before it. Holes and lines not running along the
 * frame's Z axis are located directly from the datums, and so is every collected feature when no X
 * or Y start is found. The code reads and changes _part and _spv.SortedFeatures, reads _do2d and
 * _2dAnnotationView, and compares against cos1, cos45 and epsilon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;

namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {

        /// <summary>
        /// Extrude supplies the normal and the sub-features, vf supplies the starting frame, and
        /// pri, sec and ter are the datums used for the two start dimensions and for every directly
        /// located feature. The returned collection holds only the dimensions kept. Each dimension
        /// produced by CreateLocation but not kept is passed to _part.RemoveAnnotation before the
        /// method returns.
        /// </summary>
        private GdtAnnotationCollection ComputeLocationExtrudeChainDimension(GdtVerifiedFeature vf, GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter, GdtExtrude Extrude)
        {
            GdtAnnotationCollection annotations = new GdtAnnotationCollection();
            // Unit axes are reused twice: first turned into datum-frame axes through nomDWL, later
            // reassigned to the final frame axes through FR.
            GeoUnitVector xVector = new GeoUnitVector(1.0, 0.0, 0.0);
            GeoUnitVector yVector = new GeoUnitVector(0.0, 1.0, 0.0);
            GeoUnitVector zVector = new GeoUnitVector(0.0, 0.0, 1.0);
            // FR.Transform is called below with FR's own origin and two new directions. FR then
            // supplies the X, Y and Z axes used for every parallel test and distance.
            GeoTransform FR = vf.FeatureReferenceFrame;
            // Verify with established datums.
            GdtPosition vNomFeature = new GdtPosition();
            // The nominal datum frame is solved from pri, sec and ter through a temporary
            // GdtPosition; only the returned transform nomDWL is used afterwards.
            vNomFeature.SetPrimaryDatums(pri);
            vNomFeature.SetSecondaryDatums(sec);
            vNomFeature.SetTertiaryDatums(ter);
            GeoTransform nomDWL = vNomFeature.VerifyNominalDatums();
            // The datum slots are replaced with empty collections before the position is released,
            // so the released object no longer references the caller's pri, sec and ter.
            vNomFeature.SetPrimaryDatums(new GdtAppliedDatumCollection());
            vNomFeature.SetSecondaryDatums(new GdtAppliedDatumCollection());
            vNomFeature.SetTertiaryDatums(new GdtAppliedDatumCollection());
            GdtPart.ReleaseGdtObject(vNomFeature);
            // The translation of the datum frame is the origin that every X and Y distance below
            // is measured from.
            GeoPoint originPoint = new GeoPoint(nomDWL.X, nomDWL.Y, nomDWL.Z);
            GeoUnitVector normalNormal = Extrude.GetNomNormal();
            // nomX and nomY are the datum frame's X and Y axes expressed in part coordinates.
            GeoUnitVector nomX = xVector.Transform(nomDWL);
            GeoUnitVector nomY = yVector.Transform(nomDWL);
            GeoUnitVector nomZ = zVector.Transform(nomDWL);
            // Absolute dot products are compared; the datum axis with the smaller value is closer
            // to perpendicular to the extrude normal.
            double dotX = Math.Abs(nomX.Dot(normalNormal));
            double dotY = Math.Abs(nomY.Dot(normalNormal));
            // Crossing the normal with the less aligned axis keeps the cross product well away
            // from zero length. Example: with normal (0,0,1), nomX (1,0,0) and nomY (0,1,0), dotX
            // = dotY = 0, so the else branch runs. It gives X2 = (0,0,1)×(0,1,0) = (-1,0,0) and Y2
            // = (-1,0,0)×(0,0,1) = (0,1,0).
            if (dotX < dotY)
            {
                // Y2 = (n × nomX) × n is nomX with its component along the normal taken out. X2 is
                // also perpendicular to the normal, so both directions handed to FR lie in the
                // extrude's cross-section plane.
                GeoUnitVector X2 = normalNormal.Cross(nomX);
                GeoUnitVector Y2 = X2.Cross(normalNormal);
                FR.Transform(new GeoPoint(FR.X, FR.Y, FR.Z), new GeoVector(Y2.I, Y2.J, Y2.K), new GeoVector(X2.I, X2.J, X2.K));
            }
            else
            {
                // Same construction from nomY, used when nomY is closer to perpendicular or the
                // two dot products are equal.
                GeoUnitVector X2 = normalNormal.Cross(nomY);
                GeoUnitVector Y2 = X2.Cross(normalNormal);
                FR.Transform(new GeoPoint(FR.X, FR.Y, FR.Z), new GeoVector(Y2.I, Y2.J, Y2.K), new GeoVector(X2.I, X2.J, X2.K));
            }
            GdtAppliedFeatureCollection subFeatures = Extrude.GetSubFeatures();
            GdtFeatureCollection subFeaturesCollected = new GdtFeatureCollection();
            // Planes, holes and intersect lines are collected here, including those that come from
            // expanded patterns.
            for (int i = 0; i < subFeatures.Count; i++)
            {
                // A pattern is expanded into its members, and only members that are planes,
                // intersect lines or cylinders are kept. Non-pattern sub-features of any other
                // kind are dropped by the else-if below.
                if (subFeatures[i].Feature is GdtPattern)
                {
                    // A fresh collection per pattern keeps members of one pattern from being
                    // filtered twice.
                    GdtFeatureCollection pfeat = new GdtFeatureCollection();
                    ExpandPattern(subFeatures[i].Feature as GdtPattern, pfeat);
                    for (int j = 0; j < pfeat.Count; j++)
                    {
                        if (pfeat[j] is GdtPlane || pfeat[j] is GdtIntersectLine || pfeat[j] is GdtCylinder)
                        {
                            subFeaturesCollected.Add(pfeat[j]);
                        }
                    }
                }
                else if (subFeatures[i].Feature is GdtPlane || subFeatures[i].Feature is GdtIntersectLine || subFeatures[i].Feature is GdtCylinder)
                    subFeaturesCollected.Add(subFeatures[i].Feature);
            }
            // add other intersection lines that depend on two planes in subfeatures
            foreach (GdtFeature part_feat in _part.Features)
            {
                // An intersect line from anywhere in the part joins the set when both of its
                // defining planes are already collected. The Contains check stops a line already
                // present from being added twice.
                if (part_feat is GdtIntersectLine)
                {
                    GdtIntersectLine part_int = part_feat as GdtIntersectLine;
                    GdtAppliedFeature p1, p2;
                    p1 = part_int.GetPlaneFeature1();
                    p2 = part_int.GetPlaneFeature2();
                    // Lines whose plane references carry no feature are skipped.
                    if (p1.Feature != null && p2.Feature != null)
                    {
                        if (subFeaturesCollected.Contains(p1.Feature) && subFeaturesCollected.Contains(p2.Feature) && !subFeaturesCollected.Contains(part_feat))
                        {
                            subFeaturesCollected.Add(part_feat);
                        }
                    }

                }
            }

            // remove any intersect lines or holes in Extrude that have been already controlled locational
            for (int i = subFeaturesCollected.Count - 1; i >= 0; i--)
            {
                // Walking backwards lets RemoveAt drop an entry without shifting entries not yet
                // visited. Lines and cylinders that already carry any X or Y control leave the
                // set. Planes are never tested, so they always stay.
                if (subFeaturesCollected[i] is GdtIntersectLine || subFeaturesCollected[i] is GdtCylinder)
                {
                    // This SortedFeatures lookup indexes by the feature itself, unlike the IndexOf
                    // lookups further down.
                    GdtVerifiedFeature vsub = _spv.SortedFeatures[subFeaturesCollected[i]];
                    if (vsub.XControls.Count > 0 || vsub.YControls.Count > 0)
                    {
                        subFeaturesCollected.RemoveAt(i);
                    }
                }
            }

            // In 2D mode the frame is reoriented to the first collected plane whose normal is
            // parallel, within cos1, to the view's X axis. If no plane matches, FR keeps the
            // orientation set above.
            if (_do2d)
            {
                // try to get to a 90 degree coordinate system to reference on
                GeoUnitVector x90 = new GeoUnitVector(1, 0, 0);
                GeoUnitVector y90 = new GeoUnitVector(0, 1, 0);
                GeoUnitVector z90 = new GeoUnitVector(0, 0, 1);
                // x90 and z90 become the view's X and Z directions in part coordinates.
                x90 = x90.Transform(_2dAnnotationView);
                y90.Transform(_2dAnnotationView);
                z90 = z90.Transform(_2dAnnotationView);
                // look for a plane
                for (int i = 0; i < subFeaturesCollected.Count; i++)
                {
                    if (subFeaturesCollected[i] is GdtPlane)
                    {
                        GeoPlane nomplane = (subFeaturesCollected[i] as GdtPlane).GetNomPlane();
                        GeoUnitVector nomplanevec = new GeoUnitVector(nomplane.I, nomplane.J, nomplane.K);
                        if (Math.Abs(nomplanevec.Dot(x90)) > cos1)
                        {
                            // t3 = z90 × n is perpendicular to both the view normal and the plane
                            // normal, and t1 = t3 × z90 is the plane normal with its view-normal
                            // part removed. Example: z90 = (0,0,1) and n = (1,0,0.1) give t3 =
                            // (0,1,0) and t1 = (1,0,0).
                            GeoVector t1 = new GeoVector(nomplane.I, nomplane.J, nomplane.K);
                            GeoVector t2 = new GeoVector(z90.I, z90.J, z90.K);
                            GeoVector t3 = t2.Cross(t1);
                            t1 = t3.Cross(t2);
                            FR.Transform(new GeoPoint(FR.X, FR.Y, FR.Z), t1, t3);
                            // Only the first matching plane is used.
                            break;
                        }
                    }
                }
            }

            // From here on, xVector, yVector and zVector are the final frame axes.
            xVector = xVector.Transform(FR);
            yVector = yVector.Transform(FR);
            zVector = zVector.Transform(FR);

            // find nearest feature in X and Y
            double mindistX = 1e100;
            // 1e100 means "none found yet"; any real distance is smaller.
            double mindistY = 1e100;
            GdtFeature nearestX = null;
            GdtFeature nearestY = null;
            // The axes are copied as GeoVector so they can be dotted with the origin-to-feature
            // vector; that dot is the signed distance along the axis.
            GeoVector switchVectorX = new GeoVector(xVector.I, xVector.J, xVector.K);
            GeoVector switchVectorY = new GeoVector(yVector.I, yVector.J, yVector.K);
            // toZLocations gathers cylinders and intersect lines whose axes are not parallel to
            // zVector. They are never chained and are later located from the given datums.
            GdtFeatureCollection toZLocations = new GdtFeatureCollection();
            for (int i = 0; i < subFeaturesCollected.Count; i++)
            {
                if (subFeaturesCollected[i] is GdtPlane)
                {
                    GdtPlane intFeature = subFeaturesCollected[i] as GdtPlane;
                    GeoPlane np = (subFeaturesCollected[i] as GdtPlane).GetNomPlane();
                    GeoUnitVector nvpf = new GeoUnitVector(np.I, np.J, np.K);
                    double testcos = nvpf.Dot(xVector);
                    double testcosY = nvpf.Dot(yVector);
                    // A plane is an X candidate when its normal is parallel to xVector within
                    // cos1, otherwise a Y candidate when parallel to yVector. A plane parallel to
                    // neither is never a start and is not queued in toZLocations either.
                    if (Math.Abs(testcos) > cos1)
                    {
                        // The distance runs from originPoint to the plane's nominal point along X.
                        // It is taken as absolute so the nearest plane on either side of the
                        // origin wins.
                        double dist = Math.Abs(switchVectorX.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z))));
                        // A later feature must be nearer by more than epsilon to replace the
                        // current one, so near-ties keep the earliest feature. Example: with
                        // mindistX = 5.0, a distance of 5.0 leaves nearestX unchanged, while 4.0
                        // replaces it.
                        if (dist < mindistX - epsilon)
                        {
                            mindistX = dist;
                            nearestX = intFeature;
                        }
                    }
                    else if (Math.Abs(testcosY) > cos1)
                    {
                        double dist = Math.Abs(switchVectorY.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z))));
                        if (dist < mindistY - epsilon)
                        {
                            mindistY = dist;
                            nearestY = intFeature;
                        }
                    }

                }
                else if (subFeaturesCollected[i] is GdtCylinder)
                {
                    GdtCylinder intFeature = subFeaturesCollected[i] as GdtCylinder;
                    GeoCylinder np = (subFeaturesCollected[i] as GdtCylinder).GetNomCylinder();
                    GeoUnitVector nvpf = new GeoUnitVector(np.I, np.J, np.K);
                    double testcosZ = nvpf.Dot(zVector);
                    // A cylinder whose axis runs along zVector shows as a point in the XY plane,
                    // so it competes for both the X and the Y start. The two tests are
                    // independent, so one cylinder can end up as both nearestX and nearestY.
                    if (Math.Abs(testcosZ) > cos1)
                    {
                        double dist = Math.Abs(switchVectorX.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z))));
                        if (dist < mindistX - epsilon)
                        {
                            mindistX = dist;
                            nearestX = intFeature;
                        }

                        dist = Math.Abs(switchVectorY.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z))));
                        if (dist < mindistY - epsilon)
                        {
                            mindistY = dist;
                            nearestY = intFeature;
                        }
                    }
                    else
                    {
                        // An off-axis cylinder is kept out of every chain.
                        toZLocations.Add(intFeature);
                    }
                }
                else if (subFeaturesCollected[i] is GdtIntersectLine)
                {
                    GdtIntersectLine intFeature = subFeaturesCollected[i] as GdtIntersectLine;
                    GeoLine np = (subFeaturesCollected[i] as GdtIntersectLine).GetNomLine();
                    GeoUnitVector nvpf = new GeoUnitVector(np.I, np.J, np.K);
                    double testcosZ = nvpf.Dot(zVector);
                    // Intersect lines follow the same rule as cylinders: along zVector they
                    // compete in X and Y, otherwise they wait for direct location.
                    if (Math.Abs(testcosZ) > cos1)
                    {
                        double dist = Math.Abs(switchVectorX.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z))));
                        if (dist < mindistX - epsilon)
                        {
                            mindistX = dist;
                            nearestX = intFeature;
                        }

                        dist = Math.Abs(switchVectorY.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z))));
                        if (dist < mindistY - epsilon)
                        {
                            mindistY = dist;
                            nearestY = intFeature;
                        }
                    }
                    else
                    {
                        toZLocations.Add(intFeature);
                    }
                }
            }
            // Chaining runs only when both an X and a Y start were found. Otherwise the else
            // branch near the end sends every collected feature to direct datum location.
            if (nearestX != null && nearestY != null)
            {
                GdtVerifiedFeature vnearestX = null;
                // nearestX is located from the caller's datums. If it is absent from
                // SortedFeatures, no start dimension is made, but the X chains below still anchor
                // on it.
                int sortedIndex = _spv.SortedFeatures.IndexOf(nearestX);
                if (sortedIndex >= 0)
                {
                    vnearestX = _spv.SortedFeatures[sortedIndex];
                    GdtAnnotationCollection anns1 = CreateLocation(vnearestX, pri, sec, ter, false);
                    GdtAnnotationCollection toRemove1 = new GdtAnnotationCollection();
                    foreach (GdtAnnotation ann1 in anns1)
                    {
                        int xOrY = 0;
                        GdtDistanceBetween dbetw = ann1 as GdtDistanceBetween;
                        GeoUnitVector tryvect = GdtSinglePartToleranceVerification.DistanceBetweenDirectionVector(dbetw);
                        // Of the dimensions CreateLocation returns, only one whose direction is
                        // within cos45 of xVector and whose nominal exceeds epsilon survives. A
                        // surviving dimension has its direction snapped to exactly xVector.
                        if (xOrY == 0 && Math.Abs(tryvect.Dot(xVector)) >= cos45
                            && dbetw.ComputeNominal() > epsilon) // do not make a zero location dimension
                        {
                            dbetw.SetDirectionVector(xVector);
                            annotations.Add(ann1);
                        }
                        else
                        {
                            // Rejected dimensions are gathered first and removed after the loop,
                            // so anns1 is not changed while it is being enumerated.
                            toRemove1.Add(dbetw);
                        }
                    }
                    // remove anything in toRemove
                    foreach (GdtAnnotation ann in toRemove1)
                    {
                        // For an intersect line or cylinder, a rejected dimension is also taken
                        // out of XControls and YControls. The matching controlled flag is cleared
                        // once its list is empty, so the feature no longer counts as located in
                        // that direction. For planes, only the part annotation is removed.
                        if (vnearestX.Feature is GdtIntersectLine || vnearestX.Feature is GdtCylinder)
                        {
                            if (vnearestX.XControls.Contains(ann))
                            {
                                vnearestX.XControls.Remove(ann);
                                if (vnearestX.XControls.Count == 0)
                                    vnearestX.XControlled = false;
                            }
                            if (vnearestX.YControls.Contains(ann))
                            {
                                vnearestX.YControls.Remove(ann);
                                if (vnearestX.YControls.Count == 0)
                                    vnearestX.YControlled = false;
                            }
                        }
                        _part.RemoveAnnotation(ann);
                    }
                }
                GdtVerifiedFeature vnearestY = null;
                sortedIndex = _spv.SortedFeatures.IndexOf(nearestY);
                // The Y start is handled the same way, with yVector as the kept and snapped
                // direction.
                if (sortedIndex >= 0)
                {
                    vnearestY = _spv.SortedFeatures[sortedIndex];
                    GdtAnnotationCollection anns1 = CreateLocation(vnearestY, pri, sec, ter, false);
                    GdtAnnotationCollection toRemove1 = new GdtAnnotationCollection();
                    foreach (GdtAnnotation ann1 in anns1)
                    {
                        int xOrY = 0;
                        GdtDistanceBetween dbetw = ann1 as GdtDistanceBetween;
                        GeoUnitVector tryvect = GdtSinglePartToleranceVerification.DistanceBetweenDirectionVector(dbetw);
                        if (xOrY == 0 && Math.Abs(tryvect.Dot(yVector)) >= cos45
                            && dbetw.ComputeNominal() > epsilon) // do not make a zero location dimension
                        {
                            dbetw.SetDirectionVector(yVector);
                            annotations.Add(ann1);
                        }
                        else
                        {
                            toRemove1.Add(dbetw);
                        }
                    }
                    // remove anything in toRemove
                    foreach (GdtAnnotation ann in toRemove1)
                    {
                        if (vnearestY.Feature is GdtIntersectLine || vnearestY.Feature is GdtCylinder)
                        {
                            if (vnearestY.XControls.Contains(ann))
                            {
                                vnearestY.XControls.Remove(ann);
                                if (vnearestY.XControls.Count == 0)
                                    vnearestY.XControlled = false;
                            }
                            if (vnearestY.YControls.Contains(ann))
                            {
                                vnearestY.YControls.Remove(ann);
                                if (vnearestY.YControls.Count == 0)
                                    vnearestY.YControlled = false;
                            }
                        }
                        _part.RemoveAnnotation(ann);
                    }
                }
                GeoUnitVector nzl = new GeoUnitVector(zVector.I, zVector.J, zVector.K);
                GeoUnitVector nxl = new GeoUnitVector(xVector.I, xVector.J, xVector.K);
                GeoUnitVector nyl = new GeoUnitVector(yVector.I, yVector.J, yVector.K);
                // These four lists run parallel to subFeaturesCollected, one entry per feature in
                // each, so index i always belongs to subFeaturesCollected[i]. A feature on the
                // positive side of originPoint goes into the plain list, and one on the negative
                // side goes into the Neg list as a positive magnitude; 1e100 marks "not in this
                // chain". Example: a plane at signed X distance -12 stores 1e100 in distToXPoints
                // and 12 in distToXNegPoints.
                ArrayList distToXPoints = new ArrayList();
                ArrayList distToXNegPoints = new ArrayList();
                ArrayList distToYPoints = new ArrayList();
                ArrayList distToYNegPoints = new ArrayList();

                // compute the distances from the x and y location planes to all other planes and intersect lines
                for (int i = 0; i < subFeaturesCollected.Count; i++)
                {
                    if (subFeaturesCollected[i] is GdtPlane)
                    {
                        GdtPlane intFeature = subFeaturesCollected[i] as GdtPlane;
                        GeoPlane np = (subFeaturesCollected[i] as GdtPlane).GetNomPlane();
                        GeoUnitVector nvpf = new GeoUnitVector(np.I, np.J, np.K);
                        double testcos = nvpf.Dot(nxl);
                        double testcosy = nvpf.Dot(nyl);
                        // A plane gets a real X distance only if its normal is parallel to X.
                        // Otherwise the 1e100 default, being non-negative, puts the sentinel in
                        // both X lists, and the Y half below works the same way.
                        double dist = 1e100;
                        if (Math.Abs(testcos) > cos1)
                        {
                            dist = switchVectorX.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z)));
                        }
                        // the nearest feature itself gets a huge distance so it is not used
                        if (subFeaturesCollected[i].Equals(nearestX))
                            dist = 1e100;

                        // Unlike the nearest search, the distance here is signed, so its sign
                        // picks the side of originPoint. A start feature forced to 1e100 therefore
                        // gets the sentinel on both sides.
                        if (dist >= 0)
                        {
                            distToXPoints.Add(dist);
                            distToXNegPoints.Add(1e100);
                        }
                        else
                        {
                            distToXPoints.Add(1e100);
                            distToXNegPoints.Add(-dist);
                        }

                        dist = 1e100;
                        if (Math.Abs(testcosy) > cos1)
                        {
                            dist = switchVectorY.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z)));
                        }
                        if (subFeaturesCollected[i].Equals(nearestY))
                            dist = 1e100;

                        if (dist >= 0)
                        {
                            distToYPoints.Add(dist);
                            distToYNegPoints.Add(1e100);
                        }
                        else
                        {
                            distToYPoints.Add(1e100);
                            distToYNegPoints.Add(-dist);
                        }
                    }
                    else if (subFeaturesCollected[i] is GdtCylinder)
                    {
                        GdtCylinder intFeature = subFeaturesCollected[i] as GdtCylinder;
                        GeoCylinder np = (subFeaturesCollected[i] as GdtCylinder).GetNomCylinder();
                        GeoUnitVector nvpf = new GeoUnitVector(np.I, np.J, np.K);
                        double testcosz = nvpf.Dot(nzl);
                        double distx = 1e100;
                        double disty = 1e100;
                        if (Math.Abs(testcosz) > cos1)
                        {
                            // Cylinders along zVector get signed X and Y distances. Off-axis ones
                            // keep 1e100 in all four lists and are left to the toZLocations pass.
                            distx = switchVectorX.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z)));
                            disty = switchVectorY.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z)));
                        }
                        // the nearest feature itself gets a huge distance so it is not used
                        if (subFeaturesCollected[i].Equals(nearestX))
                            distx = 1e100;

                        if (distx >= 0)
                        {
                            distToXPoints.Add(distx);
                            distToXNegPoints.Add(1e100);
                        }
                        else
                        {
                            distToXPoints.Add(1e100);
                            distToXNegPoints.Add(-distx);
                        }

                        if (subFeaturesCollected[i].Equals(nearestY))
                            disty = 1e100;

                        if (disty >= 0)
                        {
                            distToYPoints.Add(disty);
                            distToYNegPoints.Add(1e100);
                        }
                        else
                        {
                            distToYPoints.Add(1e100);
                            distToYNegPoints.Add(-disty);
                        }
                    }
                    else if (subFeaturesCollected[i] is GdtIntersectLine)
                    {
                        GdtIntersectLine intFeature = subFeaturesCollected[i] as GdtIntersectLine;
                        GeoLine np = (subFeaturesCollected[i] as GdtIntersectLine).GetNomLine();
                        GeoUnitVector nvpf = new GeoUnitVector(np.I, np.J, np.K);
                        double testcosz = nvpf.Dot(nzl);
                        double distx = 1e100;
                        double disty = 1e100;
                        if (Math.Abs(testcosz) > cos1)
                        {
                            // Intersect lines along zVector are treated exactly like aligned
                            // cylinders.
                            distx = switchVectorX.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z)));
                            disty = switchVectorY.Dot(new GeoVector(originPoint, new GeoPoint(np.X, np.Y, np.Z)));
                        }
                        // the nearest feature itself gets a huge distance so it is not used
                        if (subFeaturesCollected[i].Equals(nearestX))
                            distx = 1e100;

                        if (distx >= 0)
                        {
                            distToXPoints.Add(distx);
                            distToXNegPoints.Add(1e100);
                        }
                        else
                        {
                            distToXPoints.Add(1e100);
                            distToXNegPoints.Add(-distx);
                        }

                        if (subFeaturesCollected[i].Equals(nearestY))
                            disty = 1e100;

                        if (disty >= 0)
                        {
                            distToYPoints.Add(disty);
                            distToYNegPoints.Add(1e100);
                        }
                        else
                        {
                            distToYPoints.Add(1e100);
                            distToYNegPoints.Add(-disty);
                        }
                    }
                }

                // One datum object is reused for every chain step. Each outer pass points it at
                // the current anchor and wraps it in a fresh applied datum as the sole primary
                // datum.
                GdtAppliedDatumCollection subFeatDatums = new GdtAppliedDatumCollection();
                GdtDatum subFeatDatum = new GdtDatum();
                // nextX saves the X start so the negative X chain can restart from it after the
                // positive chain has moved nearestX forward.
                GdtFeature nextX = nearestX;

                // loop until positive X locations are done
                while (true)
                {
                    // The anchor is nearestX: the start feature on the first pass, afterwards the
                    // last feature dimensioned in this chain.
                    subFeatDatum.Feature = nearestX;
                    GdtAppliedDatum newappdatum = new GdtAppliedDatum(subFeatDatum);
                    subFeatDatums.Clear();
                    subFeatDatums.Add(newappdatum);
                    int nextInd = FindMinimumIndex(distToXPoints, subFeaturesCollected);
                    // ArrayList stores boxed doubles, hence the cast. A pass ends once the entry
                    // at the index returned by FindMinimumIndex holds the 1e100 sentinel, meaning
                    // no feature is left on this side.
                    if ((double)distToXPoints[nextInd] >= 1e100)
                        break;
                    // copy value to compare
                    double compXX = (double)distToXPoints[nextInd];
                    // The inner loop takes every feature whose distance lies within epsilon of
                    // compXX, all against the same anchor, since subFeatDatums is rebuilt only in
                    // the outer loop. Example: with positive distances 10, 10 and 25, both
                    // features at 10 are located from the start feature. The anchor then becomes
                    // whichever of them was last dimensioned, and the feature at 25 is located
                    // from it.
                    do
                    {
                        int sortedIndexS = _spv.SortedFeatures.IndexOf(subFeaturesCollected[nextInd]);
                        GdtVerifiedFeature vnextX = _spv.SortedFeatures[sortedIndexS];
                        GdtAnnotationCollection anns1 =
                            CreateLocation(vnextX, subFeatDatums, null, null, false);
                        GdtAnnotationCollection toRemove1 = new GdtAnnotationCollection();
                        foreach (GdtAnnotation ann1 in anns1)
                        {
                            GdtDistanceBetween dbetw = ann1 as GdtDistanceBetween;
                            GeoUnitVector tryvect = GdtSinglePartToleranceVerification.DistanceBetweenDirectionVector(dbetw);
                            // The Equals test stops a feature from being dimensioned from itself.
                            // The direction and nominal tests are the same as for the start
                            // dimensions.
                            if (!nearestX.Equals(subFeaturesCollected[nextInd]) 
                                && Math.Abs(tryvect.Dot(xVector)) >= cos45 
                                && dbetw.ComputeNominal() > epsilon)
                            {
                                dbetw.SetDirectionVector(xVector);
                                annotations.Add(ann1);
                                // When a dimension is kept, this feature becomes the next anchor,
                                // and SetIntersectDists is called with its index and the same
                                // distance list.
                                nearestX = subFeaturesCollected[nextInd];
                                SetIntersectDists(nextInd, distToXPoints, subFeaturesCollected);
                            }
                            else
                            {
                                toRemove1.Add(dbetw);
                            }
                        }
                        // remove anything in toRemove
                        foreach (GdtAnnotation ann in toRemove1)
                        {
                            if (vnextX.Feature is GdtIntersectLine || vnextX.Feature is GdtCylinder)
                            {
                                if (vnextX.XControls.Contains(ann))
                                {
                                    vnextX.XControls.Remove(ann);
                                    if (vnextX.XControls.Count == 0)
                                        vnextX.XControlled = false;
                                }
                                if (vnextX.YControls.Contains(ann))
                                {
                                    vnextX.YControls.Remove(ann);
                                    if (vnextX.YControls.Count == 0)
                                        vnextX.YControlled = false;
                                }
                            }
                            _part.RemoveAnnotation(ann);
                        }
                        // The processed entry is retired with 1e100 so it is never picked again.
                        // Because each inner step retires one entry, both loops must end.
                        distToXPoints[nextInd] = 1e100;
                        nextInd = FindMinimumIndex(distToXPoints, subFeaturesCollected);
                        // The inner loop stops when the next smallest value differs from compXX by
                        // epsilon or more. That includes the case where only sentinels remain,
                        // after which the outer loop stops too.
                        if (Math.Abs(compXX - (double)distToXPoints[nextInd]) >= epsilon)
                        {
                            break;
                        }
                    } while (true);
                }
                // nearestX is reset to the start feature so the negative chain grows from the same
                // place as the positive one.
                nearestX = nextX;

                // loop until negative X locations are done
                while (true)
                {
                    // The negative X chain mirrors the positive one on distToXNegPoints, whose
                    // magnitudes take the features on the far side of originPoint, nearest first.
                    subFeatDatum.Feature = nearestX;
                    GdtAppliedDatum newappdatum = new GdtAppliedDatum(subFeatDatum);
                    subFeatDatums.Clear();
                    subFeatDatums.Add(newappdatum);
                    int nextInd = FindMinimumIndex(distToXNegPoints, subFeaturesCollected);
                    if ((double)distToXNegPoints[nextInd] >= 1e100)
                        break;
                    // copy value to compare
                    double compXX = (double)distToXNegPoints[nextInd];
                    do
                    {
                        int sortedIndexS = _spv.SortedFeatures.IndexOf(subFeaturesCollected[nextInd]);
                        GdtVerifiedFeature vnextX = _spv.SortedFeatures[sortedIndexS];
                        GdtAnnotationCollection anns1 =
                            CreateLocation(vnextX, subFeatDatums, null, null, false);
                        GdtAnnotationCollection toRemove1 = new GdtAnnotationCollection();
                        foreach (GdtAnnotation ann1 in anns1)
                        {
                            GdtDistanceBetween dbetw = ann1 as GdtDistanceBetween;
                            GeoUnitVector tryvect = GdtSinglePartToleranceVerification.DistanceBetweenDirectionVector(dbetw);
                            if (!nearestX.Equals(subFeaturesCollected[nextInd]) 
                                && Math.Abs(tryvect.Dot(xVector)) >= cos45 
                                && dbetw.ComputeNominal() > epsilon)
                            {
                                dbetw.SetDirectionVector(xVector);
                                annotations.Add(ann1);
                                nearestX = subFeaturesCollected[nextInd];
                                SetIntersectDists(nextInd, distToXNegPoints, subFeaturesCollected);
                            }
                            else
                            {
                                toRemove1.Add(dbetw);
                            }
                        }
                        // remove anything in toRemove
                        foreach (GdtAnnotation ann in toRemove1)
                        {
                            if (vnextX.Feature is GdtIntersectLine || vnextX.Feature is GdtCylinder)
                            {
                                if (vnextX.XControls.Contains(ann))
                                {
                                    vnextX.XControls.Remove(ann);
                                    if (vnextX.XControls.Count == 0)
                                        vnextX.XControlled = false;
                                }
                                if (vnextX.YControls.Contains(ann))
                                {
                                    vnextX.YControls.Remove(ann);
                                    if (vnextX.YControls.Count == 0)
                                        vnextX.YControlled = false;
                                }
                            }
                            _part.RemoveAnnotation(ann);
                        }
                        distToXNegPoints[nextInd] = 1e100;
                        nextInd = FindMinimumIndex(distToXNegPoints, subFeaturesCollected);
                        // Tie handling here is identical to the positive chain, comparing against
                        // compXX.
                        if (Math.Abs(compXX - (double)distToXNegPoints[nextInd]) >= epsilon)
                        {
                            break;
                        }
                    } while (true);
                }

                // loop until positive Y locations are done
                GdtFeature nextY = nearestY;
                // nextY has saved the Y start for the negative Y chain. The Y chains use the same
                // anchor, retirement and tie rules as the X chains.
                while (true)
                {
                    subFeatDatum.Feature = nearestY;
                    GdtAppliedDatum newappdatum = new GdtAppliedDatum(subFeatDatum);
                    subFeatDatums.Clear();
                    subFeatDatums.Add(newappdatum);
                    int nextInd = FindMinimumIndex(distToYPoints, subFeaturesCollected);
                    if ((double)distToYPoints[nextInd] >= 1e100)
                        break;
                    // copy value to compare
                    double compYY = (double)distToYPoints[nextInd];
                    do
                    {
                        int sortedIndexS = _spv.SortedFeatures.IndexOf(subFeaturesCollected[nextInd]);
                        GdtVerifiedFeature vnextY = _spv.SortedFeatures[sortedIndexS];
                        GdtAnnotationCollection anns1 =
                            CreateLocation(vnextY, subFeatDatums, null, null, false);
                        // As in the X chain, only a dimension within 45° of yVector is kept and
                        // snapped onto it.
                        foreach (GdtAnnotation ann1 in anns1)
                        {
                            GdtDistanceBetween dbetw = ann1 as GdtDistanceBetween;
                            GeoUnitVector tryvect = GdtSinglePartToleranceVerification.DistanceBetweenDirectionVector(dbetw);
                            if (!nearestY.Equals(subFeaturesCollected[nextInd]) && Math.Abs(tryvect.Dot(yVector)) >= cos45 && dbetw.ComputeNominal() > epsilon)
                            {
                                dbetw.SetDirectionVector(yVector);
                                annotations.Add(ann1);
                                nearestY = subFeaturesCollected[nextInd];
                                SetIntersectDists(nextInd, distToYPoints, subFeaturesCollected);
                            }
                            else
                            {
                                // A rejected Y dimension is removed from the part inside the loop
                                // over anns1.
                                _part.RemoveAnnotation(ann1);
                            }
                        }
                        distToYPoints[nextInd] = 1e100;
                        nextInd = FindMinimumIndex(distToYPoints, subFeaturesCollected);
                        if (Math.Abs(compYY - (double)distToYPoints[nextInd]) >= epsilon)
                        {
                            break;
                        }
                    } while (true);
                }
                // nearestY is reset to the start feature before the negative Y chain.
                nearestY = nextY;

                // loop until negative Y locations are done
                while (true)
                {
                    subFeatDatum.Feature = nearestY;
                    GdtAppliedDatum newappdatum = new GdtAppliedDatum(subFeatDatum);
                    subFeatDatums.Clear();
                    subFeatDatums.Add(newappdatum);
                    // The negative Y chain walks distToYNegPoints outward from the Y start.
                    int nextInd = FindMinimumIndex(distToYNegPoints, subFeaturesCollected);
                    if ((double)distToYNegPoints[nextInd] >= 1e100)
                        break;
                    // copy value to compare
                    double compYY = (double)distToYNegPoints[nextInd];
                    do
                    {
                        // Features are looked up by IndexOf, as in the other three chains.
                        int sortedIndexS = _spv.SortedFeatures.IndexOf(subFeaturesCollected[nextInd]);
                        GdtVerifiedFeature vnextY = _spv.SortedFeatures[sortedIndexS];
                        GdtAnnotationCollection anns1 =
                            CreateLocation(vnextY, subFeatDatums, null, null, false);
                        foreach (GdtAnnotation ann1 in anns1)
                        {
                            GdtDistanceBetween dbetw = ann1 as GdtDistanceBetween;
                            GeoUnitVector tryvect = GdtSinglePartToleranceVerification.DistanceBetweenDirectionVector(dbetw);
                            if (!nearestY.Equals(subFeaturesCollected[nextInd]) && Math.Abs(tryvect.Dot(yVector)) >= cos45 && dbetw.ComputeNominal() > epsilon)
                            {
                                dbetw.SetDirectionVector(yVector);
                                annotations.Add(ann1);
                                nearestY = subFeaturesCollected[nextInd];
                                SetIntersectDists(nextInd, distToYNegPoints, subFeaturesCollected);
                            }
                            else
                            {
                                _part.RemoveAnnotation(ann1);
                            }
                        }
                        distToYNegPoints[nextInd] = 1e100;
                        nextInd = FindMinimumIndex(distToYNegPoints, subFeaturesCollected);
                        if (Math.Abs(compYY - (double)distToYNegPoints[nextInd]) >= epsilon)
                        {
                            break;
                        }
                    } while (true);
                }

                // The shared datum's feature is cleared before release, so the released datum no
                // longer points at a part feature.
                subFeatDatum.Feature = null;
                GdtPart.ReleaseGdtObject(subFeatDatum);
                // Every collected feature is then marked controlled in X, Y and Z. This includes
                // features queued in toZLocations and those that received no chain dimension, and
                // the flags are set before the direct location pass below runs.
                foreach (GdtFeature ff in subFeaturesCollected)
                {
                    GdtVerifiedFeature vtoZFeature = _spv.SortedFeatures[ff];
                    vtoZFeature.XControlled = true;
                    vtoZFeature.YControlled = true;
                    vtoZFeature.ZControlled = true;
                }
            }
            else // only do Z stuff
            {
                // With no X or Y start, the off-axis list from the nearest search is discarded.
                // Every collected feature, planes included, is located from the caller's datums
                // instead.
                toZLocations.Clear();
                foreach (GdtFeature ff in subFeaturesCollected)
                {
                    toZLocations.Add(ff);
                }
            }
            // everything else is located from the given datums
            for (int i = 0; i < toZLocations.Count; i++)
            {
                // handle locations
                int sortedIndex = _spv.SortedFeatures.IndexOf(toZLocations[i]);
                // Features missing from SortedFeatures are skipped.
                if (sortedIndex >= 0)
                {
                    GdtVerifiedFeature vreffeature = _spv.SortedFeatures[sortedIndex];
                    // Every annotation CreateLocation returns is appended to the end of the
                    // result, with none of the direction or nominal filtering used in the chains.
                    CreateLocation(vreffeature, pri, sec, ter, false).CopyTo(annotations, annotations.Count);
                }
            }
            // The result holds the start dimensions, then the chain dimensions in pass order, then
            // the directly located ones.
            return annotations;
        }
    }
}
