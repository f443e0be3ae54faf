/*
 * Builds the location tolerance annotations for one verified feature, measured against a given
 * primary, secondary and tertiary datum set. A single GdtPosition is created up front and loaded
 * with the datums. That position supplies the nominal degree-of-freedom flags and a reference
 * frame, and then the feature's runtime type picks a branch. Depending on the rules, a branch
 * hands the nominal geometry to PlusMinusLocationAxis, PlusMinusLocationPlane or
 * PlusMinusLocationPoint, fills in the position with a zone type, tolerance and optional MMC
 * modifier, or builds a GdtSurfaceProfile instead. Past the primary-datum check, each path that
 * does not return the up-front position clears its datums and releases it through
 * GdtPart.ReleaseGdtObject. Patterns recurse on their first sub-feature and relabel the result.
 */
using MidaVex.Geometry;
using MidaVex.GdtAnalysisSupport;
using MidaVex.GdtAnalysis;
using System;

namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {
        /// <summary>
        /// Returns null when this method itself produces nothing: a missing primary datum on a
        /// feature that is not self-locating, an axis or normal caught by the reference-direction
        /// tests, an intersect circle, an extrude-bottom plane under ApplySize, an unmatched type,
        /// or a pattern whose sub-feature yields nothing. A compound hole with no cylinder
        /// sub-feature gets an empty collection rather than null. fosValue sizes the axis, slot,
        /// sphere and extrude zones; nonFosValue sizes points, lines, planes and the general
        /// profiles.
        /// </summary>
        private GdtAnnotationCollection CreateDatumLocation(
          GdtVerifiedFeature vf, GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter,
          double fosValue, double nonFosValue, bool selfLocating)
        {
            // The branch below is chosen by this feature's runtime type. vf itself is only
            // forwarded to the plus/minus helpers.
            var objFeature = vf.Feature;
            // This one position object is the candidate annotation for most branches. Every exit
            // after the primary check either returns it inside a collection, or empties its three
            // datum sets and releases it. A new exit path needs the same handling.
            var position = new GdtPosition();

            // A self-locating feature may have no primary datum; any other feature needs at least
            // one. Example: pri.Count of 0 with selfLocating false returns null here, before
            // anything is loaded onto the position.
            if (!selfLocating && pri.Count < 1)
            {
                // missing primary
                return null;
            }

            // The three datum sets are loaded before NominalDOFs and VerifyNominalDatums are
            // called on this same position. The same pri, sec and ter collections are later reused
            // by the second closed-slot position and by every surface profile.
            position.SetPrimaryDatums(pri);
            position.SetSecondaryDatums(sec);
            position.SetTertiaryDatums(ter);

            // check whether datum precedence is all positions
            var xPos = false;
            // The six flags all start false and are filled by NominalDOFs. Only xPos and yPos are
            // read afterwards, and only as a pair that must both be true before any
            // reference-direction test runs.
            var yPos = false;
            var zPos = false;
            var iPos = false;
            var jPos = false;
            var kPos = false;

            // Writes the degree-of-freedom results for the loaded datums into the six flags by
            // reference.
            position.NominalDOFs(ref xPos, ref yPos, ref zPos, ref iPos, ref jPos, ref kPos);

            // refFrame may be null. The type branches still run in that case, and the plane helper
            // receives refFrame either way.
            var refFrame = position.VerifyNominalDatums();

            var refLine = new GeoLine();
            // refVector is reassigned only when a frame exists. The later dot-product tests read
            // it in both cases.
            GeoUnitVector refVector = new GeoUnitVector();

            if (refFrame != null)
            {
                // The reference direction is the frame's local Z axis: the unit vector (0,0,1)
                // carried through refFrame. Every congruence and perpendicularity test below
                // compares a feature direction against this vector.
                refVector = new GeoUnitVector(0, 0, 1).Transform(refFrame);

                // The reference line passes through the frame origin (X, Y, Z) along refVector.
                refLine.XYZIJK(refFrame.X, refFrame.Y, refFrame.Z, refVector.I, refVector.J, refVector.K);
            }

            // The type tests run in order and the first match wins, so an object that would pass
            // several tests takes the earliest branch. For instance, GdtPoint is tested before
            // GdtSimplePoint, and GdtLine before GdtSimpleLine.
            if (objFeature is GdtSimpleCone)
            {
                var collection = new GdtAnnotationCollection();

                // The nominal cone supplies both origin and axis. The plus/minus helper receives
                // both, while the tolerance path reads only the axis.
                var cone = (objFeature as GdtSimpleCone).GetNomCone();

                var coneOrigin = new GeoPoint(cone.X, cone.Y, cone.Z);
                var coneAxis = new GeoUnitVector(cone.I, cone.J, cone.K);

                // In plus/minus mode the up-front position is discarded, and the helper writes its
                // annotations into the fresh collection instead.
                if (_rules.PlusMinusForLocation)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    // Every helper call in this method passes false as its last argument.
                    return PlusMinusLocationAxis(collection, vf, coneOrigin, coneAxis, pri, sec, ter, false);
                }
                else
                {
                    // The congruence test applies only when the feature is not self-locating and
                    // NominalDOFs reported both xPos and yPos. Math.Abs makes opposite directions
                    // count as well: an axis of (0,0,-1) against refVector (0,0,1) gives a dot
                    // product of -1, magnitude 1, which exceeds any cos1 below 1.
                    if (!selfLocating)
                    {
                        if (xPos)
                        {
                            if (yPos)
                            {
                                // cos1 is read from class scope. An absolute dot product above it
                                // means the feature axis matches the reference direction, and the
                                // feature is left without a location tolerance.
                                if (Math.Abs(refVector.Dot(coneAxis)) > cos1)
                                {
                                    // congruent axes, don't apply tolerance
                                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                    GdtPart.ReleaseGdtObject(position);
                                    return null;
                                }
                            }
                        }
                    }

                    // Axis-type features get a cylindrical zone sized by fosValue and tied to the
                    // feature itself.
                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                    position.Feature = objFeature;

                    // Modifiers

                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        // MMC is set only when all three conditions hold: CanHaveMMC accepts the
                        // feature, TolFeatureAtMMC is on, and ApplySize is on. If any one is off,
                        // the zone has no modifier.
                        position.Modifier = GdtMCM.MMC;
                    }
                    // The position is returned inside the collection, so it is not released on
                    // this path.
                    collection.Add(position);
                }

                return collection;
            }
            else if (objFeature is GdtSimpleCylinder)
            {
                var collection = new GdtAnnotationCollection();

                // The cylinder follows the same flow as the cone, using the nominal cylinder's
                // origin and axis.
                var cylinder = (objFeature as GdtSimpleCylinder).GetNomCylinder();

                var cylOrigin = new GeoPoint(cylinder.X, cylinder.Y, cylinder.Z);
                var cylAxis = new GeoUnitVector(cylinder.I, cylinder.J, cylinder.K);

                if (_rules.PlusMinusForLocation)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationAxis(collection, vf, cylOrigin, cylAxis, pri, sec, ter, false);
                }
                else
                {
                    if (!selfLocating)
                    {
                        if (xPos)
                        {
                            if (yPos)
                            {
                                // Example: a cylinder axis of (1,0,0) against refVector (0,0,1)
                                // gives a dot product of 0. That is below cos1 whenever cos1 is
                                // positive, so the position is kept and tolerated.
                                if (Math.Abs(refVector.Dot(cylAxis)) > cos1)
                                {
                                    // congruent axes, don't apply tolerance
                                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                    GdtPart.ReleaseGdtObject(position);
                                    return null;
                                }
                            }
                        }
                    }

                    // Same cylindrical zone, fosValue and MMC rule as the cone.
                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    collection.Add(position);
                }

                return collection;
            }
            else if (objFeature is GdtSimpleCircle)
            {
                // The intersect-circle test sits inside the circle branch, so it is reached only
                // when the object also passed the GdtSimpleCircle test. Such a circle gets no
                // location annotation in either plus/minus or tolerance mode.
                if (objFeature is GdtIntersectCircle)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);
                    return null;
                }

                var collection = new GdtAnnotationCollection();

                // Other circles follow the cylinder flow, with the circle's center as origin and
                // its IJK as axis.
                var circle = (objFeature as GdtSimpleCircle).GetNomCircle();

                var circleOrigin = new GeoPoint(circle.X, circle.Y, circle.Z);
                var circleAxis = new GeoUnitVector(circle.I, circle.J, circle.K);

                if (_rules.PlusMinusForLocation)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationAxis(collection, vf, circleOrigin, circleAxis, pri, sec, ter, false);
                }
                else
                {
                    if (!selfLocating)
                    {
                        if (xPos)
                        {
                            if (yPos)
                            {
                                // The circle's IJK is compared with refVector through the same
                                // cos1 gate as the cylinder.
                                if (Math.Abs(refVector.Dot(circleAxis)) > cos1)
                                {
                                    // congruent axes, don't apply tolerance
                                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                    GdtPart.ReleaseGdtObject(position);
                                    return null;
                                }
                            }
                        }
                    }

                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    collection.Add(position);
                }

                return collection;
            }
            else if (objFeature is GdtSimpleClosedSlot)
            {
                var collection = new GdtAnnotationCollection();

                // In tolerance mode, closed slots split three ways: GdtClosedSlot3D,
                // GdtCompoundClosedSlot3D, and any other closed slot, which gets a single
                // cylindrical zone. In plus/minus mode all of them go to the axis helper.
                var slot = (objFeature as GdtSimpleClosedSlot).GetNomClosedSlot();

                // slotAxis is the slot's nominal IJK direction. It is used for the plus/minus
                // helper and for the congruence test.
                var slotAxis = new GeoUnitVector(slot.I, slot.J, slot.K);

                if (_rules.PlusMinusForLocation)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    // The slot's nominal point serves as the axis origin passed to the helper.
                    var line = new GeoPoint(slot.X, slot.Y, slot.Z);

                    return PlusMinusLocationAxis(collection, vf, line, slotAxis, pri, sec, ter, false);
                }
                else
                {
                    // A 3D closed slot gets planar zones instead of the cylindrical zone used by
                    // other closed slots.
                    if (objFeature is GdtClosedSlot3D)
                    {
                        if (!selfLocating)
                        {
                            if (xPos)
                            {
                                if (yPos)
                                {
                                    // Same cos1 congruence gate as the round features, applied to
                                    // the slot's IJK direction.
                                    if (Math.Abs(refVector.Dot(slotAxis)) > cos1)
                                    {
                                        // congruent axes, don't apply tolerance
                                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                        GdtPart.ReleaseGdtObject(position);
                                        return null;
                                    }
                                }
                            }
                        }

                        // Under TwoPositionsForClosedSlots the slot is located by two planar
                        // positions. The first zone direction is the cross of the centerline and
                        // the longitude; for a standard cross product, centerline (0,0,1) and
                        // longitude (1,0,0) give (0,1,0), which is perpendicular to the longitude
                        // that the second position uses.
                        if (_rules.TwoPositionsForClosedSlots)
                        {
                            var axisCenterline = new GeoVector(slot.I, slot.J, slot.K);
                            var axisLongitude = new GeoVector(slot.LongitudeI, slot.LongitudeJ, slot.LongitudeK);

                            var planarZoneAxis = axisCenterline.Cross(axisLongitude);

                            // The first position keeps the datums loaded at the top, along with
                            // the fosValue tolerance.
                            position.Tolerance = fosValue;
                            position.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                            position.Feature = objFeature;
                            position.SetPlanarZoneVector(planarZoneAxis);

                            // Modifiers
                            if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                            {
                                position.Modifier = GdtMCM.MMC;
                            }
                            collection.Add(position);

                            // The second position is a separate object with the same datums,
                            // tolerance, zone type and MMC rule. Both positions end up in the
                            // returned collection, so neither is released.
                            var position2 = new GdtPosition();
                            position2.SetPrimaryDatums(pri);
                            position2.SetSecondaryDatums(sec);
                            position2.SetTertiaryDatums(ter);
                            position2.Tolerance = fosValue;
                            position2.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                            position2.Feature = objFeature;
                            position2.SetPlanarZoneVector(axisLongitude);

                            // Modifiers
                            if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                            {
                                position2.Modifier = GdtMCM.MMC;
                            }
                            collection.Add(position2);
                        }
                        else
                        {
                            // Without the two-position rule, a single Planar_LoDOF zone is used,
                            // and no zone vector is set here.
                            position.Tolerance = fosValue;
                            position.ZoneType = GdtPosition.GdtPositionZoneType.Planar_LoDOF;
                            position.Feature = objFeature;

                            // Modifiers
                            if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                            {
                                position.Modifier = GdtMCM.MMC;
                            }
                            collection.Add(position);
                        }
                    }
                    else if (objFeature is GdtCompoundClosedSlot3D)
                    {
                        // A compound 3D closed slot repeats the GdtClosedSlot3D handling step for
                        // step: the same congruence gate, then the same choice between two planar
                        // positions and one Planar_LoDOF zone.
                        if (!selfLocating)
                        {
                            if (xPos)
                            {
                                if (yPos)
                                {
                                    if (Math.Abs(refVector.Dot(slotAxis)) > cos1)
                                    {
                                        // congruent axes, don't apply tolerance
                                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                        GdtPart.ReleaseGdtObject(position);
                                        return null;
                                    }
                                }
                            }
                        }

                        if (_rules.TwoPositionsForClosedSlots)
                        {
                            var axisCenterline = new GeoVector(slot.I, slot.J, slot.K);
                            var axisLongitude = new GeoVector(slot.LongitudeI, slot.LongitudeJ, slot.LongitudeK);

                            // The zone direction is the cross of centerline and longitude, exactly
                            // as for GdtClosedSlot3D.
                            var planarZoneAxis = axisCenterline.Cross(axisLongitude);

                            position.Tolerance = fosValue;
                            position.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                            position.Feature = objFeature;
                            position.SetPlanarZoneVector(planarZoneAxis);

                            // Modifiers
                            if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                            {
                                position.Modifier = GdtMCM.MMC;
                            }
                            collection.Add(position);

                            // The second position again uses the longitude as its zone direction
                            // and shares the datums, tolerance and MMC rule with the first.
                            var position2 = new GdtPosition();
                            position2.SetPrimaryDatums(pri);
                            position2.SetSecondaryDatums(sec);
                            position2.SetTertiaryDatums(ter);
                            position2.Tolerance = fosValue;
                            position2.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                            position2.Feature = objFeature;
                            position2.SetPlanarZoneVector(axisLongitude);

                            // Modifiers
                            if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                            {
                                position2.Modifier = GdtMCM.MMC;
                            }
                            collection.Add(position2);
                        }
                        else
                        {
                            // The single-zone fallback matches the GdtClosedSlot3D case.
                            position.Tolerance = fosValue;
                            position.ZoneType = GdtPosition.GdtPositionZoneType.Planar_LoDOF;
                            position.Feature = objFeature;

                            // Modifiers
                            if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                            {
                                position.Modifier = GdtMCM.MMC;
                            }
                            collection.Add(position);
                        }
                    }
                    else
                    {
                        // Any other closed slot gets a cylindrical zone, after the same congruence
                        // gate as the round features.
                        if (!selfLocating)
                        {
                            if (xPos)
                            {
                                if (yPos)
                                {
                                    if (Math.Abs(refVector.Dot(slotAxis)) > cos1)
                                    {
                                        // congruent axes, don't apply tolerance
                                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                        GdtPart.ReleaseGdtObject(position);
                                        return null;
                                    }
                                }
                            }
                        }

                        // This is the same cylindrical zone with fosValue that the cylinder gets.
                        position.Tolerance = fosValue;
                        position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                        position.Feature = objFeature;

                        // Modifiers
                        if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                        {
                            position.Modifier = GdtMCM.MMC;
                        }
                        collection.Add(position);
                    }
                }

                return collection;
            }
            else if (objFeature is GdtSimpleNotch)
            {
                var collection = new GdtAnnotationCollection();

                // A notch is treated as a planar feature. Its direction is the cross of the
                // nominal centerline and longitude.
                var notch = (objFeature as GdtSimpleNotch).GetNomNotch();

                var axisCenterline = new GeoVector(notch.I, notch.J, notch.K);
                var axisLongitude = new GeoVector(notch.LongitudeI, notch.LongitudeJ, notch.LongitudeK);

                // The cross result is written back into axisCenterline. This is why the later
                // SetPlanarZoneVector call receives the crossed vector rather than the original
                // centerline.
                axisCenterline = axisCenterline.Cross(axisLongitude);

                // notchAxis holds the same crossed direction as a unit vector. It is used for the
                // plus/minus helper and the congruence test.
                var notchAxis = new GeoUnitVector(axisCenterline.I, axisCenterline.J, axisCenterline.K);

                if (_rules.PlusMinusForLocation)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);
                    _ = new GeoPoint(notch.X, notch.Y, notch.Z);

                    // Unlike the closed slots, a notch goes to the plane helper, which also
                    // receives refFrame.
                    return PlusMinusLocationPlane(collection, vf, notchAxis, pri, sec, ter, false, refFrame);
                }
                else
                {
                    if (!selfLocating)
                    {
                        if (xPos)
                        {
                            if (yPos)
                            {
                                // Unlike the open slot, compound width and wedge below, the notch
                                // test uses the cos1 congruence threshold on its crossed direction
                                // rather than the cos89 perpendicularity threshold.
                                if (Math.Abs(refVector.Dot(notchAxis)) > cos1)
                                {
                                    // congruent axes, don't apply tolerance
                                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                    GdtPart.ReleaseGdtObject(position);
                                    return null;
                                }
                            }
                        }
                    }

                    // Planar zone sized by fosValue and directed along the crossed vector.
                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                    position.SetPlanarZoneVector(axisCenterline);
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    collection.Add(position);
                }

                return collection;
            }
            else if (objFeature is GdtSimpleEllipse)
            {
                var collection = new GdtAnnotationCollection();

                // An ellipse takes the cylinder path: the nominal ellipse's center and IJK become
                // origin and axis.
                var ellipse = (objFeature as GdtSimpleEllipse).GetNomEllipse();

                var ellipseOrigin = new GeoPoint(ellipse.X, ellipse.Y, ellipse.Z);
                var axisCenterline = new GeoUnitVector(ellipse.I, ellipse.J, ellipse.K);


                if (_rules.PlusMinusForLocation)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationAxis(collection, vf, ellipseOrigin, axisCenterline, pri, sec, ter, false);
                }
                else
                {
                    if (!selfLocating)
                    {
                        if (xPos)
                        {
                            if (yPos)
                            {
                                // The ellipse's IJK is compared with refVector through the same
                                // cos1 gate as the cylinder.
                                if (Math.Abs(refVector.Dot(axisCenterline)) > cos1)
                                {
                                    // congruent axes, don't apply tolerance
                                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                    GdtPart.ReleaseGdtObject(position);
                                    return null;
                                }
                            }
                        }
                    }

                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    collection.Add(position);
                }

                return collection;
            }
            else if (objFeature is GdtPoint)
            {
                // In plus/minus mode a GdtPoint is read through GdtSimplePoint to get a nominal
                // vector. The plane helper then treats that vector as a plane normal.
                if (_rules.PlusMinusForLocation)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    var pointVector = (objFeature as GdtSimplePoint).GetNomVector();

                    var PlusMinusCollection = new GdtAnnotationCollection();

                    return PlusMinusLocationPlane(PlusMinusCollection, vf, pointVector, pri, sec, ter, false, refFrame);
                }
                else
                {
                    // Point branches use nonFosValue for a rectangular zone, and no
                    // reference-direction test applies to them.
                    position.Tolerance = nonFosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Rectangular;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    // The collection holds the position as its only element.
                    return new GdtAnnotationCollection { position };
                }
            }
            else if (objFeature is GdtSimplePoint)
            {
                if (_rules.PlusMinusForLocation)
                {
                    // In plus/minus mode a simple point goes to the point helper with its nominal
                    // point, not a vector.
                    var point = (objFeature as GdtSimplePoint).GetNomPoint();

                    var PlusMinusCollection = new GdtAnnotationCollection();

                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationPoint(PlusMinusCollection, vf, point, pri, sec, ter, false);
                }
                else
                {
                    position.Tolerance = nonFosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Rectangular;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    return new GdtAnnotationCollection { position };
                }
            }
            else if (objFeature is GdtSimpleSphere)
            {
                // A sphere is located by its center only; no axis is read.
                var sphere = (objFeature as GdtSimpleSphere).GetNomSphere();

                var sphereOrigin = new GeoPoint(sphere.X, sphere.Y, sphere.Z);

                if (_rules.PlusMinusForLocation)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    var PlusMinusCollection = new GdtAnnotationCollection();

                    return PlusMinusLocationPoint(PlusMinusCollection, vf, sphereOrigin, pri, sec, ter, false);
                }
                else
                {
                    // Unlike the point branches, the sphere's rectangular zone takes fosValue.
                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Rectangular;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    return new GdtAnnotationCollection { position };
                }
            }
            else if (objFeature is GdtLine) // 2D line
            {
                // In plus/minus mode, a 2D line's nominal normal is handed to the plane helper as
                // a plane normal.
                if (_rules.PlusMinusForLocation)
                {
                    var normal = (objFeature as GdtLine).GetNomNormal();

                    var PlusMinusCollection = new GdtAnnotationCollection();

                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationPlane(PlusMinusCollection, vf, normal, pri, sec, ter, false, refFrame);
                }
                else
                {
                    var normalLine = (objFeature as GdtLine).GetNomNormal();

                    var collection = new GdtAnnotationCollection();

                    // Under the ASME standard the line gets a planar position along its normal,
                    // sized by nonFosValue, with no MMC check. Under any other standard the
                    // position is discarded and a surface profile with the same datums takes its
                    // place.
                    if (Standard == GdtObject.GdtStandard.ASME)
                    {
                        position.Tolerance = nonFosValue;
                        position.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                        position.Feature = objFeature;
                        position.SetPlanarZoneVector(new GeoVector(normalLine.I, normalLine.J, normalLine.K));

                        collection.Add(position);
                    }
                    else
                    {
                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(position);

                        var contour = new GdtSurfaceProfile();
                        contour.Feature = objFeature;
                        contour.Tolerance = nonFosValue;
                        // The outer value is half the total tolerance. Example: a nonFosValue of
                        // 0.2 gives an OuterToleranceValue of 0.1.
                        contour.OuterToleranceValue = contour.Tolerance / 2;
                        contour.SetPrimaryDatums(pri);
                        contour.SetSecondaryDatums(sec);
                        contour.SetTertiaryDatums(ter);

                        collection.Add(contour);
                    }

                    return collection;
                }
            }
            else if (objFeature is GdtSimpleLine) // simple 2D line
            {
                // A GdtSimpleLine always goes to the axis helper whatever PlusMinusForLocation
                // says, and the position is released first.
                var axisCollection = new GdtAnnotationCollection();

                var simpleLine = (objFeature as GdtSimpleLine).GetNomLine();

                var lineOrigin = new GeoPoint(simpleLine.X, simpleLine.Y, simpleLine.Z);
                var lineAxis = new GeoUnitVector(simpleLine.I, simpleLine.J, simpleLine.K);

                position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                GdtPart.ReleaseGdtObject(position);

                return PlusMinusLocationAxis(axisCollection, vf, lineOrigin, lineAxis, pri, sec, ter, false);
            }
            else if (objFeature is GdtSimplePlane)
            {
                // This check reads the Rules property, where other branches read the _rules field.
                // With ApplySize on, a plane that IsExtrudeBottom accepts gets no location
                // annotation, in either mode, because the check runs before the plus/minus split.
                if (Rules.ApplySize)
                {
                    // prism bottom planes that are size features
                    if (IsExtrudeBottom(objFeature))
                    {
                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(position);

                        return null;
                    }
                }

                if (_rules.PlusMinusForLocation)
                {
                    // The plane's IJK is used as its normal. The plus/minus helper receives it
                    // together with refFrame.
                    var plane = (objFeature as GdtSimplePlane).GetNomPlane();

                    var planeNormal = new GeoUnitVector(plane.I, plane.J, plane.K);

                    var PlusMinusCollection = new GdtAnnotationCollection();

                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationPlane(PlusMinusCollection, vf, planeNormal, pri, sec, ter, false, refFrame);
                }
                else
                {
                    var plane = (objFeature as GdtSimplePlane).GetNomPlane();

                    var planeNormal = new GeoUnitVector(plane.I, plane.J, plane.K);

                    var collection = new GdtAnnotationCollection();

                    // Same ASME split as the 2D line: a planar position along the normal under
                    // ASME, otherwise a surface profile with half the tolerance as its outer
                    // value.
                    if (Standard == GdtObject.GdtStandard.ASME)
                    {
                        position.Tolerance = nonFosValue;
                        position.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                        position.Feature = objFeature;
                        position.SetPlanarZoneVector(new GeoVector(planeNormal.I, planeNormal.J, planeNormal.K));

                        collection.Add(position);
                    }
                    else
                    {
                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(position);

                        var contour = new GdtSurfaceProfile();
                        contour.Feature = objFeature;
                        contour.Tolerance = nonFosValue;
                        contour.OuterToleranceValue = contour.Tolerance / 2;
                        contour.SetPrimaryDatums(pri);
                        contour.SetSecondaryDatums(sec);
                        contour.SetTertiaryDatums(ter);

                        collection.Add(contour);
                    }

                    return collection;
                }
            }
            else if (objFeature is GdtOpenSlot)
            {
                // Open slots, compound widths and compound wedges share one pattern. Plus/minus
                // mode sends the nominal IJK to the plane helper as a normal; tolerance mode
                // builds a planar position with fosValue and possible MMC.
                if (_rules.PlusMinusForLocation)
                {
                    var slot = (objFeature as GdtOpenSlot).GetNomOpenSlot();

                    var slotNormal = new GeoUnitVector(slot.I, slot.J, slot.K);

                    var PlusMinusCollection = new GdtAnnotationCollection();

                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationPlane(PlusMinusCollection, vf, slotNormal, pri, sec, ter, false, refFrame);
                }
                else
                {
                    var slot = (objFeature as GdtOpenSlot).GetNomOpenSlot();

                    var slotNormal = new GeoUnitVector(slot.I, slot.J, slot.K);

                    if (!selfLocating)
                    {
                        if (xPos)
                        {
                            if (yPos)
                            {
                                // This is a perpendicularity test, not a congruence test: the
                                // position is dropped when the absolute dot product falls below
                                // cos89. Example: a normal of (1,0,0) against refVector (0,0,1)
                                // gives 0, which is below cos89 whenever cos89 is positive, so no
                                // tolerance is applied.
                                if (Math.Abs(refVector.Dot(slotNormal)) < cos89)
                                {
                                    // perpendicular normals, don't apply tolerance
                                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                    GdtPart.ReleaseGdtObject(position);
                                    return null;
                                }
                            }
                        }
                    }

                    // No planar zone vector is set on this position, unlike the notch, line and
                    // plane branches.
                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    return new GdtAnnotationCollection { position };
                }
            }
            else if (objFeature is GdtCompoundWidth)
            {
                if (_rules.PlusMinusForLocation)
                {
                    // The compound width's nominal IJK is read as its normal.
                    var tabRect = (objFeature as GdtCompoundWidth).GetNomCompoundWidth();

                    var slotNormal = new GeoUnitVector(tabRect.I, tabRect.J, tabRect.K);

                    var PlusMinusCollection = new GdtAnnotationCollection();

                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationPlane(PlusMinusCollection, vf, slotNormal, pri, sec, ter, false, refFrame);
                }
                else
                {
                    var tabRect = (objFeature as GdtCompoundWidth).GetNomCompoundWidth();

                    var slotNormal = new GeoUnitVector(tabRect.I, tabRect.J, tabRect.K);

                    if (!selfLocating)
                    {
                        if (xPos)
                        {
                            if (yPos)
                            {
                                // Same cos89 perpendicularity gate as the open slot.
                                if (Math.Abs(refVector.Dot(slotNormal)) < cos89)
                                {
                                    // perpendicular normals, don't apply tolerance
                                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                    GdtPart.ReleaseGdtObject(position);
                                    return null;
                                }
                            }
                        }
                    }

                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    return new GdtAnnotationCollection { position };
                }
            }
            else if (objFeature is GdtCompoundWedge)
            {
                // The wedge's nominal direction is read before the mode split because both paths
                // need it.
                var wedge = (objFeature as GdtCompoundWedge).GetNomCompoundWedge();

                var slotNormal = new GeoUnitVector(wedge.I, wedge.J, wedge.K);

                if (_rules.PlusMinusForLocation)
                {
                    var PlusMinusCollection = new GdtAnnotationCollection();

                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);

                    return PlusMinusLocationPlane(PlusMinusCollection, vf, slotNormal, pri, sec, ter, false, refFrame);
                }
                else
                {
                    if (!selfLocating)
                    {
                        if (xPos)
                        {
                            if (yPos)
                            {
                                // Same cos89 perpendicularity gate as the open slot and compound
                                // width.
                                if (Math.Abs(refVector.Dot(slotNormal)) < cos89)
                                {
                                    // perpendicular normals, don't apply tolerance
                                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                    GdtPart.ReleaseGdtObject(position);
                                    return null;
                                }
                            }
                        }
                    }

                    position.Tolerance = fosValue;
                    position.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
                    position.Feature = objFeature;

                    // Modifiers
                    if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                    {
                        position.Modifier = GdtMCM.MMC;
                    }
                    return new GdtAnnotationCollection { position };
                }
            }
            else if (objFeature is GdtSurfaceOfRevolution)
            {
                // This branch ignores PlusMinusForLocation and always returns a single surface
                // profile built from nonFosValue and the caller's datums.
                var axis = (objFeature as GdtSurfaceOfRevolution).GetNomAxis();

                var axisOrigin = new GeoPoint(axis.X, axis.Y, axis.Z);
                var axisNormal = new GeoUnitVector(axis.I, axis.J, axis.K);

                var contour = new GdtSurfaceProfile();
                contour.Feature = objFeature;
                contour.Tolerance = nonFosValue;
                contour.OuterToleranceValue = contour.Tolerance / 2;
                contour.SetPrimaryDatums(pri);
                contour.SetSecondaryDatums(sec);
                contour.SetTertiaryDatums(ter);

                var axisCollection = new GdtAnnotationCollection();
                axisCollection.Add(contour);

                position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                GdtPart.ReleaseGdtObject(position);

                return axisCollection;
            }
            else if ((objFeature is GdtSurface) || (objFeature is GdtCurve)) // tabulated & general
            {
                // Tabulated and general surfaces and curves get the same profile as a surface of
                // revolution, also regardless of PlusMinusForLocation.
                var contour = new GdtSurfaceProfile();
                contour.Feature = objFeature;
                contour.Tolerance = nonFosValue;
                contour.OuterToleranceValue = contour.Tolerance / 2;
                contour.SetPrimaryDatums(pri);
                contour.SetSecondaryDatums(sec);
                contour.SetTertiaryDatums(ter);

                var axisCollection = new GdtAnnotationCollection();
                axisCollection.Add(contour);

                position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                GdtPart.ReleaseGdtObject(position);

                return axisCollection;
            }
            else if (objFeature is GdtExtrude && !_rules.PlusMinusForLocation) // plus/minus doesn't apply to non-size datums in location
            {
                // An extrude reaches this profile only in tolerance mode. In plus/minus mode this
                // test fails and control moves on to the compound hole and pattern tests, then to
                // the final release and null. Unlike the other profiles, this one uses fosValue.
                var contour = new GdtSurfaceProfile();
                contour.Feature = objFeature;
                contour.Tolerance = fosValue;
                contour.OuterToleranceValue = contour.Tolerance / 2;
                contour.SetPrimaryDatums(pri);
                contour.SetSecondaryDatums(sec);
                contour.SetTertiaryDatums(ter);

                var axisCollection = new GdtAnnotationCollection();
                axisCollection.Add(contour);

                position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                GdtPart.ReleaseGdtObject(position);

                return axisCollection;
            }
            else if (objFeature is GdtCompoundHole)
            {
                // Sub-features that are not GdtCylinder are skipped when choosing the cylinder.
                var cylinders = (objFeature as GdtCompoundHole).GetSubFeatures();

                var collection = new GdtAnnotationCollection();

                // O-ring groove — locate only on the smallest radius cylinder
                var minCylRadius = 1e100;
                // minCylRadius starts at 1e100 as a value above any expected radius. Example:
                // radii 5, 3 and 4 select the radius-3 cylinder. On a tie, the strict less-than
                // keeps the earlier cylinder.
                GdtCylinder cylOuter = null;
                for (var i = 0; i < cylinders.Count; i++)
                {
                    var subFeature = cylinders[i].Feature;
                    if (subFeature is GdtCylinder)
                    {
                        var cylinder = subFeature as GdtCylinder;
                        var nomOuterDia = cylinder.GetNomCylinder();
                        if (nomOuterDia.R < minCylRadius)
                        {
                            minCylRadius = nomOuterDia.R;
                            cylOuter = cylinder;
                        }
                    }
                }

                // In plus/minus mode the chosen cylinder's origin and axis go to the axis helper.
                // If no cylinder was found, nothing returns here and the check after the if-else
                // releases the position.
                if (_rules.PlusMinusForLocation)
                {
                    if (cylOuter != null)
                    {
                        var nomCyl = cylOuter.GetNomCylinder();
                        var cylOrigin = new GeoPoint(nomCyl.X, nomCyl.Y, nomCyl.Z);
                        var cylAxis = new GeoUnitVector(nomCyl.I, nomCyl.J, nomCyl.K);

                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(position);

                        // collection is still empty at this point and is handed to the helper to
                        // fill.
                        return PlusMinusLocationAxis(collection, vf, cylOrigin, cylAxis, pri, sec, ter, false);
                    }
                }
                else
                {
                    if (cylOuter != null)
                    {
                        var nomCyl = cylOuter.GetNomCylinder();
                        _ = new GeoPoint(nomCyl.X, nomCyl.Y, nomCyl.Z);
                        var cylAxis = new GeoUnitVector(nomCyl.I, nomCyl.J, nomCyl.K);

                        if (!selfLocating)
                        {
                            if (xPos)
                            {
                                if (yPos)
                                {
                                    // The congruence gate checks only the chosen cylinder's axis.
                                    if (Math.Abs(refVector.Dot(cylAxis)) > cos1)
                                    {
                                        // congruent axes, don't apply tolerance
                                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                        GdtPart.ReleaseGdtObject(position);
                                        return null;
                                    }
                                }
                            }
                        }

                        // The cylindrical zone is attached to the compound hole itself, not to the
                        // chosen cylinder.
                        position.Tolerance = fosValue;
                        position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                        position.Feature = objFeature;

                        // Modifiers
                        if (CanHaveMMC(objFeature) && _rules.TolFeatureAtMMC && _rules.ApplySize)
                        {
                            position.Modifier = GdtMCM.MMC;
                        }
                        collection.Add(position);
                    }
                }

                // With no cylinder the position is released, as at every other exit.
                if (cylOuter == null)
                {
                    position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(position);
                }
                // When no cylinder was found this collection is empty, not null.
                return collection;
            }
            else if (objFeature is GdtPattern)
            {
                // A pattern is located through its first sub-feature: the matching verified
                // feature is looked up and this method runs on it again.
                var polyFeature = objFeature as GdtPattern;
                var polyFeatures = polyFeature.GetSubFeatures();

                if (polyFeatures != null && polyFeatures.Count > 0)
                {

                    var vfFeat = new GdtVerifiedFeature();
                    var found = false;
                    // The search stops at the first entry whose Feature equals the first
                    // sub-feature's. If none matches, vfFeat remains the freshly constructed
                    // GdtVerifiedFeature and is still passed to the recursive call.
                    for (var i = 0; !found && i < _spv.SortedFeatures.Count; i++)
                    {
                        if (polyFeatures[0].Feature.Equals(_spv.SortedFeatures[i].Feature))
                        {
                            vfFeat = _spv.SortedFeatures[i];
                            found = true;
                        }
                    }

                    // The recursive call creates and releases its own position. This frame's
                    // position is released separately, below or at the final exit.
                    var collection = CreateDatumLocation(vfFeat, pri, sec, ter, fosValue, nonFosValue, selfLocating);

                    if (collection != null)
                    {
                        // Each annotation from the sub-feature is reassigned to the pattern, so
                        // the result refers to the pattern as a whole. The backward loop order
                        // does not change the outcome.
                        for (var i = collection.Count - 1; i >= 0; i--)
                        {
                            collection[i].Feature = polyFeature; // switch back to outer feature
                        }

                        position.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        position.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        position.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(position);

                        return collection;
                    }
                }
            }

            // Reached by any type that matches no branch, by an extrude in plus/minus mode, by a
            // pattern with no sub-features, and by a pattern whose recursive call returned null.
            position.SetPrimaryDatums(new GdtAppliedDatumCollection());
            position.SetSecondaryDatums(new GdtAppliedDatumCollection());
            position.SetTertiaryDatums(new GdtAppliedDatumCollection());
            GdtPart.ReleaseGdtObject(position);

            return null;
        }
    }
}
