/*
 * Builds location annotations for one verified feature from primary, secondary and tertiary datum
 * collections. A working GdtPosition takes the datums and fills six flags through NominalDOFs.
 * VerifyNominalDatums gives a datum transform, and that transform's Z axis becomes a reference
 * line. The method then branches on the feature's runtime type, and according to Rules,
 * _partRotatedAboutAxis and that line each branch yields a position tolerance, a circular runout,
 * a surface profile, a plus/minus helper's result or null. Pattern features look up members in
 * _spv.SortedFeatures and recurse. Once the datums are attached, exits that do not return the
 * working position empty its datums and release it.
 */
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
using MidaVex.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {
        /// <summary>
        /// Returns a new annotation collection, or null when no location applies. The pattern
        /// branch near the end passes true when it locates a member on behalf of its pattern; then
        /// RemoveExcessDatums and the xy/xz early-null tests are skipped, and the outer call trims
        /// datums after re-targeting. pri must not be null, because its Count is read before any
        /// null guard.
        /// </summary>
        private GdtAnnotationCollection CreateLocation(GdtVerifiedFeature vf, GdtAppliedDatumCollection pri, GdtAppliedDatumCollection sec, GdtAppliedDatumCollection ter, bool pattern)
        {
            // The else-if chain below tests feat's runtime type in a fixed order, so a feature
            // matching an earlier test never reaches a later one; for example anything that passes
            // "is GdtPoint" is handled there and never by the GdtSimplePoint branch.
            GdtFeature feat = vf.Feature;

            // The working position is created before any check so that position branches can fill
            // and return it; branches returning something else must release it themselves.
            GdtPosition gdtPosition = new GdtPosition();
            // An empty primary collection ends the method at once with null, before any datum is
            // attached to the new position.
            if (pri.Count < 1)
            {
                return null;
            }
            // The datums are attached before NominalDOFs and VerifyNominalDatums because both are
            // then called on this same position.
            gdtPosition.SetPrimaryDatums(pri);
            gdtPosition.SetSecondaryDatums(sec);
            gdtPosition.SetTertiaryDatums(ter);
            bool xy = false;
            bool xz = false;
            bool yx = false;
            bool yz = false;
            bool zx = false;
            bool zy = false;
            // C# requires ref arguments to be definitely assigned, hence the false initial values;
            // the early-null tests below read xy together with xz.
            gdtPosition.NominalDOFs(ref xy, ref xz, ref yx, ref yz, ref zx, ref zy);

            // When the transform is null, zhat and line stay as freshly constructed objects, and
            // every coaxial test below then measures against those.
            var xform = gdtPosition.VerifyNominalDatums();
            GeoLine line = new GeoLine();
            GeoUnitVector zhat = new GeoUnitVector();
            if (xform != null)
            {
                // zhat is the unit Z direction carried into the datum frame, and line runs through
                // the transform's X, Y, Z along zhat. If the transform leaves (0,0,1) unchanged
                // and has X, Y, Z of 10, 0, 0, line passes through (10,0,0) along (0,0,1).
                zhat = new GeoUnitVector(0, 0, 1).Transform(xform);
                line.XYZIJK(xform.X, xform.Y, xform.Z, zhat.I, zhat.J, zhat.K);
            }

            // Cone: the nominal cone supplies a point pt and an axis vec, which decide between a
            // runout for a cone coaxial with the datum line and an ordinary cylindrical-zone
            // position.
            if (feat is GdtSimpleCone)
            {
                GeoCone con = (feat as GdtSimpleCone).GetNomCone();
                GeoPoint pt = new GeoPoint(con.X, con.Y, con.Z);
                GeoUnitVector vec = new GeoUnitVector(con.I, con.J, con.K);
                // All four must hold: the part is flagged as rotated about an axis, feat is a
                // GdtCone, pt lies within 1e-05 of the datum line, and the axes agree within cos1.
                // Because of Math.Abs, vec (0,0,-1) against zhat (0,0,1) scores 1, exactly like a
                // same-direction axis.
                if (_partRotatedAboutAxis &&
                    (feat as GdtCone) != null && 
                    line.Distance(pt) < 1e-05 && 
                    Math.Abs(zhat.Dot(vec)) > cos1)
                {
                    GdtAnnotationCollection fcCone = new GdtAnnotationCollection();
                    // Under plus/minus rules the coaxial cone gets dimensions from
                    // PlusMinusLocationAxis instead of a runout; the working position is not part
                    // of that result, so it is emptied and released first.
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return PlusMinusLocationAxis(fcCone, vf, pt, vec, pri, sec, ter, pattern);
                    }
                    else
                    {
                        // The runout gets fresh collections that repeat each datum of pri, sec and
                        // ter with GdtMCM.msNone, so whatever modifier an applied datum carried is
                        // replaced. Example: primary A at msMaximum becomes A at msNone, while pri
                        // itself still holds the original entry.
                        var primDats = new GdtAppliedDatumCollection();
                        var secDats = new GdtAppliedDatumCollection();
                        var terDats = new GdtAppliedDatumCollection();
                        for (int i = 0; pri != null && i < pri.Count; i++)
                        {
                            primDats.Add(new GdtAppliedDatum(pri[i].Datum, GdtMCM.msNone));
                        }
                        for (int i = 0; sec != null && i < sec.Count; i++)
                        {
                            secDats.Add(new GdtAppliedDatum(sec[i].Datum, GdtMCM.msNone));
                        }
                        for (int i = 0; ter != null && i < ter.Count; i++)
                        {
                            terDats.Add(new GdtAppliedDatum(ter[i].Datum, GdtMCM.msNone));
                        }
                        // The runout takes Rules.RunoutTolerance rather than the position
                        // tolerance and is attached to the cone feature itself.
                        var ro = new GdtCircularRunout();
                        ro.Tolerance = Rules.RunoutTolerance;
                        ro.SetPrimaryDatums(primDats);
                        ro.SetSecondaryDatums(secDats);
                        ro.SetTertiaryDatums(terDats);
                        ro.Feature = feat;
                        // Datums are trimmed only in a non-pattern call; in a pattern call the
                        // outer pattern branch decides trimming after re-targeting.
                        if (!pattern)
                        {
                            RemoveExcessDatums(ro);
                        }
                        fcCone.Add(ro);

                        // The working position played no part in the runout, so it is emptied and
                        // released before the runout is returned alone.
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return fcCone;
                    }
                }
                else
                {
                    // Cones off the datum line, or any cone when _partRotatedAboutAxis is false:
                    // plus/minus delegates to PlusMinusLocationAxis, otherwise the working
                    // position becomes a cylindrical-zone position.
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
                    }

                    // Outside pattern calls, when NominalDOFs set both xy and xz and the cone axis
                    // is within cos1 of zhat, no location is produced; the working position is
                    // released and null returned.
                    if (!pattern)
                    {
                        if (xy)
                        {
                            if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                            {
                                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                GdtPart.ReleaseGdtObject(gdtPosition);
                                return null;
                            }
                        }
                    }

                    // The working position, already holding pri, sec and ter from the start,
                    // becomes the result with Rules.PositionTolerance and a cylindrical zone.
                    gdtPosition.Tolerance = Rules.PositionTolerance;
                    gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                    gdtPosition.Feature = feat;

                    // msMaximum is applied only when CanHaveMMC accepts the feature and both
                    // Rules.TolFeatureAtMMC and Rules.ApplySize are true; otherwise Modifier keeps
                    // the value a new GdtPosition starts with.
                    if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                    {
                        gdtPosition.Modifier = GdtMCM.msMaximum;
                    }
                    
                    if (!pattern)
                    {
                        RemoveExcessDatums(gdtPosition);
                    }
                    // The returned collection holds the working position itself, so it is not
                    // released on this path.
                    fc.Add(gdtPosition);
                    return fc;
                }

            }
            else if (feat is GdtSimpleCylinder)
            {
                // Cylinder follows the cone logic, with one extra split in the coaxial case:
                // threaded cylinders get a position, unthreaded ones a runout.
                GeoCylinder cyl = (feat as GdtSimpleCylinder).GetNomCylinder();
                GeoPoint pt = new GeoPoint(cyl.X, cyl.Y, cyl.Z);
                GeoUnitVector vec = new GeoUnitVector(cyl.I, cyl.J , cyl.K);
                // Same coaxial test as for cones, but the feature must be a GdtCylinder; a
                // GdtSimpleCylinder that is not a GdtCylinder always takes the else path.
                if (_partRotatedAboutAxis &&
                    (feat as GdtCylinder) != null && 
                    line.Distance(pt) < 1e-05 &&
                    Math.Abs(zhat.Dot(vec)) > cos1)
                {
                    GdtAnnotationCollection fcCyl = new GdtAnnotationCollection();
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return PlusMinusLocationAxis(fcCyl, vf, pt, vec, pri, sec, ter, pattern);
                    }
                    else
                    {
                        var primDats = new GdtAppliedDatumCollection();
                        var secDats = new GdtAppliedDatumCollection();
                        var terDats = new GdtAppliedDatumCollection();
                        for (int i = 0; pri != null && i < pri.Count; i++)
                        {
                            primDats.Add(new GdtAppliedDatum(pri[i].Datum, GdtMCM.msNone));
                        }
                        for (int i = 0; sec != null && i < sec.Count; i++)
                        {
                            secDats.Add(new GdtAppliedDatum(sec[i].Datum, GdtMCM.msNone));
                        }
                        for (int i = 0; ter != null && i < ter.Count; i++)
                        {
                            terDats.Add(new GdtAppliedDatum(ter[i].Datum, GdtMCM.msNone));
                        }

                        // cyl2 is non-null here because the coaxial test already required feat as
                        // GdtCylinder to be non-null.
                        var cyl2 = feat as GdtCylinder;
                        if (cyl2.IsThreaded)
                        {
                            if (Rules.PlusMinusForLocation)
                            {
                                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                GdtPart.ReleaseGdtObject(gdtPosition);
                                return PlusMinusLocationAxis(fcCyl, vf, pt, vec, pri, sec, ter, pattern);
                            }
                            else
                            {
                                // A threaded coaxial cylinder still faces the xy/xz early-null
                                // test before its position is built.
                                if (!pattern)
                                {
                                    if (xy)
                                    {
                                        if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                                        {
                                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                            GdtPart.ReleaseGdtObject(gdtPosition);
                                            return null;
                                        }
                                    }
                                }

                                // The msNone datum copies replace pri, sec and ter on the working
                                // position, so this position carries no datum modifiers, unlike
                                // the off-axis cylinder position, which keeps the datums as given.
                                gdtPosition.SetPrimaryDatums(primDats);
                                gdtPosition.SetSecondaryDatums(secDats);
                                gdtPosition.SetTertiaryDatums(terDats);
                                gdtPosition.Tolerance = Rules.PositionTolerance;
                                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                                gdtPosition.Feature = feat;
                                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                                {
                                    gdtPosition.Modifier = GdtMCM.msMaximum;
                                }
                                if (!pattern)
                                {
                                    RemoveExcessDatums(gdtPosition);
                                }
                                fcCyl.Add(gdtPosition);
                                return fcCyl;
                            }
                        } 
                        else
                        {
                            // An unthreaded coaxial cylinder gets a runout with the msNone copies,
                            // and the working position is released afterwards.
                            var ro = new GdtCircularRunout();
                            ro.Tolerance = Rules.RunoutTolerance;
                            ro.SetPrimaryDatums(primDats);
                            ro.SetSecondaryDatums(secDats);
                            ro.SetTertiaryDatums(terDats);
                            ro.Feature = feat;
                            if (!pattern)
                            {
                                RemoveExcessDatums(ro);
                            }
                            fcCyl.Add(ro);

                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                            GdtPart.ReleaseGdtObject(gdtPosition);
                            return fcCyl;
                        }
                    }
                }
                else
                {
                    // Cylinders off the datum line are handled exactly like off-axis cones:
                    // plus/minus axis dimensions, or a cylindrical-zone position after the
                    // early-null test.
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
                    }

                    if (!pattern)
                    {
                        if (xy)
                        {
                            if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                            {
                                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                GdtPart.ReleaseGdtObject(gdtPosition);
                                return null;
                            }
                        }
                    }

                    gdtPosition.Tolerance = Rules.PositionTolerance;
                    gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                    gdtPosition.Feature = feat;
                    if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                    {
                        gdtPosition.Modifier = GdtMCM.msMaximum;
                    }
                    if (!pattern)
                    {
                        RemoveExcessDatums(gdtPosition);
                    }
                    fc.Add(gdtPosition);
                    return fc;
                }
            }
            else if (feat is GdtSimpleCircle)
            {
                // A circle that is a GdtIntersectCircle gets no location at all; null is returned
                // after the working position is released.
                if (feat as GdtIntersectCircle != null)
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return null;
                }
                GeoCircle circ = (feat as GdtSimpleCircle).GetNomCircle();
                GeoPoint pt = new GeoPoint(circ.X, circ.Y, circ.Z);
                GeoUnitVector vec = new GeoUnitVector(circ.I, circ.J, circ.K);
                // Same coaxial test, requiring a GdtCircle; the nominal circle's centre and normal
                // take the roles of pt and vec.
                if (_partRotatedAboutAxis &&
                    (feat as GdtCircle) != null &&
                    line.Distance(pt) < 1e-05 &&
                    Math.Abs(zhat.Dot(vec)) > cos1)
                {
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
                    }
                    else
                    {
                        var primDats = new GdtAppliedDatumCollection();
                        var secDats = new GdtAppliedDatumCollection();
                        var terDats = new GdtAppliedDatumCollection();
                        for (int i = 0; pri != null && i < pri.Count; i++)
                        {
                            primDats.Add(new GdtAppliedDatum(pri[i].Datum, GdtMCM.msNone));
                        }
                        for (int i = 0; sec != null && i < sec.Count; i++)
                        {
                            secDats.Add(new GdtAppliedDatum(sec[i].Datum, GdtMCM.msNone));
                        }
                        for (int i = 0; ter != null && i < ter.Count; i++)
                        {
                            terDats.Add(new GdtAppliedDatum(ter[i].Datum, GdtMCM.msNone));
                        }
                        // Threaded coaxial circles get a position with the msNone datum copies;
                        // unthreaded ones get a runout.
                        if ((feat as GdtCircle).IsThreaded)
                        {
                            if (Rules.PlusMinusForLocation)
                            {
                                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                GdtPart.ReleaseGdtObject(gdtPosition);
                                return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
                            }
                            else
                            {
                                // The early-null test for the threaded circle uses the circle
                                // normal as vec.
                                if (!pattern)
                                {
                                    if (xy)
                                    {
                                        if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                                        {
                                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                            GdtPart.ReleaseGdtObject(gdtPosition);
                                            return null;
                                        }
                                    }
                                }

                                // Tolerance, zone and feature are set before the msNone copies
                                // here, while the cylinder path sets the copies first; either way
                                // both are in place before RemoveExcessDatums runs.
                                gdtPosition.Tolerance = Rules.PositionTolerance;
                                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                                gdtPosition.Feature = feat;
                                gdtPosition.SetPrimaryDatums(primDats);
                                gdtPosition.SetSecondaryDatums(secDats);
                                gdtPosition.SetTertiaryDatums(terDats);
                                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                                {
                                    gdtPosition.Modifier = GdtMCM.msMaximum;
                                }
                                if (!pattern)
                                {
                                    RemoveExcessDatums(gdtPosition);
                                }
                                fc.Add(gdtPosition);
                                return fc;
                            }
                        }
                        else
                        {
                            // Unthreaded coaxial circle: runout with the msNone copies, as for
                            // cylinders.
                            var ro = new GdtCircularRunout();
                            ro.Tolerance = Rules.RunoutTolerance;
                            ro.SetPrimaryDatums(primDats);
                            ro.SetSecondaryDatums(secDats);
                            ro.SetTertiaryDatums(terDats);
                            ro.Feature = feat;
                            if (!pattern)
                            {
                                RemoveExcessDatums(ro);
                            }
                            fc.Add(ro);

                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                            GdtPart.ReleaseGdtObject(gdtPosition);
                            return fc;
                        }
                    }
                }
                else
                {
                    // Circles off the datum line follow the off-axis cylinder path.
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
                    }

                    if (!pattern)
                    {
                        if (xy)
                        {
                            if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                            {
                                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                GdtPart.ReleaseGdtObject(gdtPosition);
                                return null;
                            }
                        }
                    }

                    gdtPosition.Tolerance = Rules.PositionTolerance;
                    gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                    gdtPosition.Feature = feat;

                    if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                    {
                        gdtPosition.Modifier = GdtMCM.msMaximum;
                    }
                    if (!pattern)
                    {
                        RemoveExcessDatums(gdtPosition);
                    }
                    fc.Add(gdtPosition);
                    return fc;
                }
            }
            else if (feat is GdtSimpleClosedSlot)
            {
                // Closed slot: the slot's I, J, K give vec for the early-null test. Three cases
                // follow: GdtClosedSlot3D, GdtCompoundClosedSlot3D and any other
                // GdtSimpleClosedSlot.
                GdtAnnotationCollection fc = new GdtAnnotationCollection();
                GeoClosedSlot slot = (feat as GdtSimpleClosedSlot).GetNomClosedSlot();
                GeoUnitVector vec = new GeoUnitVector(slot.I, slot.J, slot.K);
                // Plus/minus covers every closed-slot case and uses the slot's X, Y, Z as the
                // point for PlusMinusLocationAxis.
                if (Rules.PlusMinusForLocation)
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    GeoPoint pt = new GeoPoint(slot.X, slot.Y, slot.Z);
                    return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
                }

                // GdtClosedSlot3D: after the usual early-null test,
                // Rules.TwoPositionsForClosedSlots chooses between two orthonormal-plane positions
                // and one symmetrical-plane position.
                if (feat as GdtClosedSlot3D != null)
                {
                    if (!pattern)
                    {
                        if (xy)
                        {
                            if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                            {
                                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                GdtPart.ReleaseGdtObject(gdtPosition);
                                return null;
                            }
                        }
                    }
                    if (Rules.TwoPositionsForClosedSlots)
                    {
                        GeoVector uv_cw = new GeoVector(slot.I, slot.J, slot.K);
                        GeoVector uv_lw = new GeoVector(slot.LongitudeI, slot.LongitudeJ, slot.LongitudeK);
                        // Taking Cross as the usual right-handed cross product, uv_cw (0,0,1) with
                        // uv_lw (1,0,0) gives (0,1,0), a zone vector perpendicular to both the
                        // slot vector and its longitude vector.
                        GeoVector uv_pln = uv_cw.Cross(uv_lw);
                        gdtPosition.Tolerance = Rules.PositionTolerance;
                        gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.OrthonormalPlane;
                        gdtPosition.Feature = feat;
                        gdtPosition.SetPlanarZoneVector(uv_pln);
                        if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                        {
                            gdtPosition.Modifier = GdtMCM.msMaximum;
                        }
                        if (!pattern)
                        {
                            RemoveExcessDatums(gdtPosition);
                        }
                        fc.Add(gdtPosition);

                        // A second, separate position uses the longitude vector uv_lw as its zone
                        // vector; it receives the same pri, sec and ter collections, the same
                        // tolerance and the same MMC rule, and both positions go into fc.
                        var gdtPosition2 = new GdtPosition();
                        gdtPosition2.SetPrimaryDatums(pri);
                        gdtPosition2.SetSecondaryDatums(sec);
                        gdtPosition2.SetTertiaryDatums(ter);
                        gdtPosition2.Tolerance = Rules.PositionTolerance;
                        gdtPosition2.ZoneType = GdtPosition.GdtPositionZoneType.OrthonormalPlane;
                        gdtPosition2.Feature = feat;
                        gdtPosition2.SetPlanarZoneVector(uv_lw);
                        if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                        {
                            gdtPosition2.Modifier = GdtMCM.msMaximum;
                        }
                        if (!pattern)
                        {
                            RemoveExcessDatums(gdtPosition2);
                        }
                        fc.Add(gdtPosition2);
                    }
                    else
                    {
                        // With a single position the zone type is SymmetricalPlane and no planar
                        // zone vector is set.
                        gdtPosition.Tolerance = Rules.PositionTolerance;
                        gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.SymmetricalPlane;
                        gdtPosition.Feature = feat;
                        if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                        {
                            gdtPosition.Modifier = GdtMCM.msMaximum;
                        }
                        if (!pattern)
                        {
                            RemoveExcessDatums(gdtPosition);
                        }
                        fc.Add(gdtPosition);
                    }

                    return fc;
                }
                else if (feat as GdtCompoundClosedSlot3D != null)
                {
                    // && binds tighter than ||, so this reads (not pattern and xy and xz and axis
                    // within cos1) or ValidateCompoundSubs fails. A failed validation therefore
                    // returns null even in a pattern call, while the xy/xz part applies only
                    // outside patterns.
                    if (!pattern && xy && xz && Math.Abs(zhat.Dot(vec)) > cos1 || !ValidateCompoundSubs(feat, pri, sec, ter))
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return null;
                    }
                    // Same two-position or symmetrical-plane choice as for GdtClosedSlot3D.
                    if (Rules.TwoPositionsForClosedSlots)
                    {
                        GeoVector uv_cw = new GeoVector(slot.I, slot.J, slot.K);
                        GeoVector uv_lw = new GeoVector(slot.LongitudeI, slot.LongitudeJ, slot.LongitudeK);
                        GeoVector uv_pln = uv_cw.Cross(uv_lw);
                        gdtPosition.Tolerance = Rules.PositionTolerance;
                        gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.OrthonormalPlane;
                        gdtPosition.Feature = feat;
                        gdtPosition.SetPlanarZoneVector(uv_pln);
                        if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                        {
                            gdtPosition.Modifier = GdtMCM.msMaximum;
                        }
                        if (!pattern)
                        {
                            RemoveExcessDatums(gdtPosition);
                        }
                        fc.Add(gdtPosition);

                        var gdtPosition2 = new GdtPosition();
                        gdtPosition2.SetPrimaryDatums(pri);
                        gdtPosition2.SetSecondaryDatums(sec);
                        gdtPosition2.SetTertiaryDatums(ter);
                        gdtPosition2.Tolerance = Rules.PositionTolerance;
                        gdtPosition2.ZoneType = GdtPosition.GdtPositionZoneType.OrthonormalPlane;
                        gdtPosition2.Feature = feat;
                        gdtPosition2.SetPlanarZoneVector(uv_lw);
                        if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                        {
                            gdtPosition2.Modifier = GdtMCM.msMaximum;
                        }
                        if (!pattern)
                        {
                            RemoveExcessDatums(gdtPosition2);
                        }
                        fc.Add(gdtPosition2);
                    }
                    else
                    {
                        gdtPosition.Tolerance = Rules.PositionTolerance;
                        gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.SymmetricalPlane;
                        gdtPosition.Feature = feat;
                        if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                        {
                            gdtPosition.Modifier = GdtMCM.msMaximum;
                        }
                        if (!pattern)
                        {
                            RemoveExcessDatums(gdtPosition);
                        }
                        fc.Add(gdtPosition);
                    }
                    return fc;
                }
                else
                {
                    // Any other closed slot gets a cylindrical zone rather than a planar one,
                    // after the usual early-null test.
                    if (!pattern)
                    {
                        if (xy)
                        {
                            if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                            {
                                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                GdtPart.ReleaseGdtObject(gdtPosition);
                                return null;
                            }
                        }
                    }

                    gdtPosition.Tolerance = Rules.PositionTolerance;
                    gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                    gdtPosition.Feature = feat;
                    if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                    {
                        gdtPosition.Modifier = GdtMCM.msMaximum;
                    }
                    if (!pattern)
                    {
                        RemoveExcessDatums(gdtPosition);
                    }
                    fc.Add(gdtPosition);
                    return fc;
                }
            }
            else if (feat is GdtSimpleNotch)
            {
                // Notch: the notch I, J, K and its longitude vector are crossed. The result is vec
                // for plus/minus and the early-null test, and, held in vecI, the planar zone
                // vector.
                GdtAnnotationCollection fc = new GdtAnnotationCollection();
                var n = (feat as GdtSimpleNotch).GetNomNotch();
                var vecI = new GeoVector(n.I, n.J, n.K);
                var vecJ = new GeoVector(n.LongitudeI, n.LongitudeJ, n.LongitudeK);
                // vecI is overwritten by the cross product, so from here on it no longer holds the
                // notch's own I, J, K.
                vecI = vecI.Cross(vecJ);
                GeoUnitVector vec = new GeoUnitVector(vecI.I, vecI.J, vecI.K);
                // Plus/minus for a notch goes to PlusMinusLocationPlane with the crossed direction
                // and xform.
                if (Rules.PlusMinusForLocation)
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return PlusMinusLocationPlane(fc, vf, vec, pri, sec, ter, pattern, xform);
                }

                // Same precedence as for compound closed slots: ValidateCompoundSubs can return
                // null even in pattern calls.
                if (!pattern && xy && xz && Math.Abs(zhat.Dot(vec)) > cos1 || !ValidateCompoundSubs(feat, pri, sec, ter))
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return null;
                }

                // The orthonormal-plane zone uses vecI, the crossed direction.
                gdtPosition.Tolerance = Rules.PositionTolerance;
                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.OrthonormalPlane;
                gdtPosition.SetPlanarZoneVector(vecI);
                gdtPosition.Feature = feat;
                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                {
                    gdtPosition.Modifier = GdtMCM.msMaximum;
                }
                if (!pattern)
                {
                    RemoveExcessDatums(gdtPosition);
                }
                fc.Add(gdtPosition);
                return fc;
            }
            else if (feat is GdtSimpleEllipse)
            {
                // Ellipse: its centre and normal give pt and vec; there is no runout case, so it
                // matches the off-axis cylinder path.
                GdtAnnotationCollection fc = new GdtAnnotationCollection();
                GeoEllipse ell = (feat as GdtSimpleEllipse).GetNomEllipse();
                GeoPoint pt = new GeoPoint(ell.X, ell.Y, ell.Z);
                GeoUnitVector vec = new GeoUnitVector(ell.I, ell.J, ell.K);
                if (Rules.PlusMinusForLocation)
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
                }

                if (!pattern)
                {
                    if (xy)
                    {
                        if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                        {
                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                            GdtPart.ReleaseGdtObject(gdtPosition);
                            return null;
                        }
                    }
                }

                gdtPosition.Tolerance = Rules.PositionTolerance;
                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                gdtPosition.Feature = feat;
                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                {
                    gdtPosition.Modifier = GdtMCM.msMaximum;
                }
                if (!pattern)
                {
                    RemoveExcessDatums(gdtPosition);
                }
                fc.Add(gdtPosition);
                return fc;
            }
            else if (feat is GdtPoint)
            {
                // GdtPoint: plus/minus uses PlusMinusLocationPlane along the nominal vector;
                // otherwise a spherical-zone position.
                if (Rules.PlusMinusForLocation)
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    GeoUnitVector vec = (feat as GdtSimplePoint).GetNomVector();
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    return PlusMinusLocationPlane(fc, vf, vec, pri, sec, ter, pattern, xform);
                }
                // Points skip the xy/xz early-null test altogether.
                gdtPosition.Tolerance = Rules.PositionTolerance;
                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Spherical;
                gdtPosition.Feature = feat;
                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                {
                    gdtPosition.Modifier = GdtMCM.msMaximum;
                }
                GdtAnnotationCollection fc2 = new GdtAnnotationCollection();
                if (!pattern)
                {
                    RemoveExcessDatums(gdtPosition);
                }
                fc2.Add(gdtPosition);
                return fc2;
            }
            else if (feat is GdtSimplePoint)
            {
                // A GdtSimplePoint that did not match GdtPoint: plus/minus uses
                // PlusMinusLocationPoint with the nominal point, which takes no direction.
                if (Rules.PlusMinusForLocation)
                {
                    GeoPoint pt = (feat as GdtSimplePoint).GetNomPoint();
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return PlusMinusLocationPoint(fc, vf, pt, pri, sec, ter, pattern);
                }
                // Otherwise a spherical-zone position, as for GdtPoint.
                gdtPosition.Tolerance = Rules.PositionTolerance;
                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Spherical;
                gdtPosition.Feature = feat;

                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                {
                    gdtPosition.Modifier = GdtMCM.msMaximum;
                }
                GdtAnnotationCollection fc2 = new GdtAnnotationCollection();
                if (!pattern)
                {
                    RemoveExcessDatums(gdtPosition);
                }
                fc2.Add(gdtPosition);
                return fc2;
                
            }
            else if (feat is GdtSimpleSphere)
            {
                // Sphere: only the centre is used; with no axis, the coaxial test checks distance
                // to the datum line alone.
                GeoSphere s = (feat as GdtSimpleSphere).GetNomSphere();
                GeoPoint pt = new GeoPoint(s.X, s.Y, s.Z);
                // Example: with the datum line along Z through the origin, a centre at (0,0,25) is
                // at distance 0 and qualifies; a centre at (0.01,0,25) is at 0.01, above 1e-05,
                // and does not.
                if (_partRotatedAboutAxis && (feat as GdtSphere) != null && line.Distance(pt) < 1e-05)
                {
                    GdtAnnotationCollection fc;
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        fc = new GdtAnnotationCollection();
                        return PlusMinusLocationPoint(fc, vf, pt, pri, sec, ter, pattern);
                    }
                    else
                    {
                        // The sphere runout gets the same msNone datum copies as the other
                        // runouts.
                        var primDats = new GdtAppliedDatumCollection();
                        var secDats = new GdtAppliedDatumCollection();
                        var terDats = new GdtAppliedDatumCollection();
                        for (int i = 0; pri != null && i < pri.Count; i++)
                        {
                            primDats.Add(new GdtAppliedDatum(pri[i].Datum, GdtMCM.msNone));
                        }
                        for (int i = 0; sec != null && i < sec.Count; i++)
                        {
                            secDats.Add(new GdtAppliedDatum(sec[i].Datum, GdtMCM.msNone));
                        }
                        for (int i = 0; ter != null && i < ter.Count; i++)
                        {
                            terDats.Add(new GdtAppliedDatum(ter[i].Datum, GdtMCM.msNone));
                        }
                        var ro = new GdtCircularRunout();
                        ro.Tolerance = Rules.RunoutTolerance;
                        ro.SetPrimaryDatums(primDats);
                        ro.SetSecondaryDatums(secDats);
                        ro.SetTertiaryDatums(terDats);
                        ro.Feature = feat;
                        fc = new GdtAnnotationCollection();
                        if (!pattern)
                        {
                            RemoveExcessDatums(ro);
                        }
                        fc.Add(ro);

                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return fc;
                    }
                }
                else
                {
                    // Spheres off the line, or any sphere when the part is not rotated: plus/minus
                    // through PlusMinusLocationPoint, otherwise a spherical-zone position.
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        var fc = new GdtAnnotationCollection();
                        return PlusMinusLocationPoint(fc, vf, pt, pri, sec, ter, pattern);
                    }

                    gdtPosition.Tolerance = Rules.PositionTolerance;
                    gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Spherical;
                    gdtPosition.Feature = feat;
                    if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                    {
                        gdtPosition.Modifier = GdtMCM.msMaximum;
                    }
                    GdtAnnotationCollection fc2 = new GdtAnnotationCollection();
                    if (!pattern)
                    {
                        RemoveExcessDatums(gdtPosition);
                    }
                    fc2.Add(gdtPosition);
                    return fc2;
                }
            }
            else if (feat is GdtLine)
            {
                // GdtLine always gets plus/minus plane dimensions along its nominal normal,
                // whatever Rules.PlusMinusForLocation says.
                GeoUnitVector vec = (feat as GdtLine).GetNomNormal();
                var fc = new GdtAnnotationCollection();
                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                GdtPart.ReleaseGdtObject(gdtPosition);
                return PlusMinusLocationPlane(fc, vf, vec, pri, sec, ter, pattern, xform);
            }
            else if (feat is GdtSimpleLine)
            {
                // GdtSimpleLine likewise always goes to PlusMinusLocationAxis with the line's
                // point and direction.
                GdtAnnotationCollection fc = new GdtAnnotationCollection();
                GeoLine l = (feat as GdtSimpleLine).GetNomLine();
                var vec = new GeoUnitVector(l.I, l.J, l.K);
                var pt = new GeoPoint(l.X, l.Y, l.Z);
                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                GdtPart.ReleaseGdtObject(gdtPosition);
                return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
            }
            else if (feat is GdtSimplePlane)
            {
                // A plane for which IsExtrudeBottom is true gets nothing when Rules.ApplySize is
                // on.
                if (Rules.ApplySize && IsExtrudeBottom(feat))
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return null;
                }

                // Any other plane is located by PlusMinusLocationPlane along its normal, again
                // regardless of Rules.PlusMinusForLocation.
                GeoPlane pln = (feat as GdtSimplePlane).GetNomPlane();
                GeoUnitVector vec = new GeoUnitVector(pln.I, pln.J, pln.K);

                GdtAnnotationCollection fc = new GdtAnnotationCollection();
                gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                GdtPart.ReleaseGdtObject(gdtPosition);
                return PlusMinusLocationPlane(fc, vf, vec, pri, sec, ter, pattern, xform);
            }
            else if (feat is GdtOpenSlot)
            {
                // Open slot under plus/minus: located as a plane along the slot's I, J, K.
                if (Rules.PlusMinusForLocation)
                {
                    var n = (feat as GdtOpenSlot).GetNomOpenSlot();
                    GeoUnitVector vec = new GeoUnitVector(n.I, n.J, n.K);
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return PlusMinusLocationPlane(fc, vf, vec, pri, sec, ter, pattern, xform);
                }

                GeoOpenSlot slot = (feat as GdtOpenSlot).GetNomOpenSlot();
                GeoUnitVector vec1 = new GeoUnitVector(slot.I, slot.J, slot.K);
                if (!pattern)
                {
                    if (xy)
                    {
                        // This early-null test is reversed: null when the absolute dot product
                        // with zhat is below cos89. Example: vec (1,0,0) against zhat (0,0,1)
                        // gives 0, below any positive cos89.
                        if (xz && Math.Abs(zhat.Dot(vec1)) < cos89)
                        {
                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                            GdtPart.ReleaseGdtObject(gdtPosition);
                            return null;
                        }
                    }
                }

                // The open-slot position has an orthonormal-plane zone but no SetPlanarZoneVector
                // call.
                gdtPosition.Tolerance = Rules.PositionTolerance;
                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.OrthonormalPlane;
                gdtPosition.Feature = feat;
                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                {
                    gdtPosition.Modifier = GdtMCM.msMaximum;
                }
                GdtAnnotationCollection fc2 = new GdtAnnotationCollection();
                if (!pattern)
                {
                    RemoveExcessDatums(gdtPosition);
                }
                fc2.Add(gdtPosition);
                return fc2;
            }
            else if (feat is GdtCompoundWidth)
            {
                // Compound width under plus/minus: located as a plane along its I, J, K.
                if (Rules.PlusMinusForLocation)
                {
                    var n = (feat as GdtCompoundWidth).GetNomCompoundWidth();
                    GeoUnitVector vec = new GeoUnitVector(n.I, n.J, n.K);
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return PlusMinusLocationPlane(fc, vf, vec, pri, sec, ter, pattern, xform);
                }

                GeoOpenSlot nCW = (feat as GdtCompoundWidth).GetNomCompoundWidth();
                GeoUnitVector vec1 = new GeoUnitVector(nCW.I, nCW.J, nCW.K);
                
                // The reversed perpendicular test is combined with ValidateCompoundSubs; by
                // precedence the validation applies in pattern calls too.
                if (!pattern && xy && xz && Math.Abs(zhat.Dot(vec1)) < cos89 || !ValidateCompoundSubs(feat, pri, sec, ter))
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return null;
                }

                gdtPosition.Tolerance = Rules.PositionTolerance;
                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.OrthonormalPlane;
                gdtPosition.Feature = feat;
                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                {
                    gdtPosition.Modifier = GdtMCM.msMaximum;
                }
                GdtAnnotationCollection fc2 = new GdtAnnotationCollection();
                if (!pattern)
                {
                    RemoveExcessDatums(gdtPosition);
                }
                fc2.Add(gdtPosition);
                return fc2;
            }
            else if (feat is GdtCompoundWedge)
            {
                // Compound wedge: its I, J, K feed both plus/minus and the reversed early-null
                // test, as for compound widths.
                var n = (feat as GdtCompoundWedge).GetNomCompoundWedge();
                GeoUnitVector vec = new GeoUnitVector(n.I, n.J, n.K);
                if (Rules.PlusMinusForLocation)
                {
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return PlusMinusLocationPlane(fc, vf, vec, pri, sec, ter, pattern, xform);
                }
                if (!pattern && xy && xz && Math.Abs(zhat.Dot(vec)) < cos89 || !ValidateCompoundSubs(feat, pri, sec, ter))
                {
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return null;
                }

                gdtPosition.Tolerance = Rules.PositionTolerance;
                gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.OrthonormalPlane;
                gdtPosition.Feature = feat;
                if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                {
                    gdtPosition.Modifier = GdtMCM.msMaximum;
                }
                GdtAnnotationCollection fc2 = new GdtAnnotationCollection();
                if (!pattern)
                {
                    RemoveExcessDatums(gdtPosition);
                }
                fc2.Add(gdtPosition);
                return fc2;
            }
            else if (feat is GdtSurfaceOfRevolution)
            {
                // Surface of revolution: the nominal axis gives pt and vec for the coaxial test,
                // here without any feature subtype check.
                GeoLine line2 = (feat as GdtSurfaceOfRevolution).GetNomAxis();
                GeoPoint pt = new GeoPoint(line2.X, line2.Y, line2.Z);
                GeoUnitVector vec = new GeoUnitVector(line2.I, line2.J, line2.K);
                // This runout path is taken before Rules.PlusMinusForLocation is consulted, so a
                // coaxial surface of revolution gets a runout under either rule set.
                if (_partRotatedAboutAxis && line.Distance(pt) < 1e-05 && Math.Abs(zhat.Dot(vec)) > cos1)
                {
                    var primDats = new GdtAppliedDatumCollection();
                    var secDats = new GdtAppliedDatumCollection();
                    var terDats = new GdtAppliedDatumCollection();
                    for (int i = 0; pri != null && i < pri.Count; i++)
                    {
                        primDats.Add(new GdtAppliedDatum(pri[i].Datum, GdtMCM.msNone));
                    }
                    for (int i = 0; sec != null && i < sec.Count; i++)
                    {
                        secDats.Add(new GdtAppliedDatum(sec[i].Datum, GdtMCM.msNone));
                    }
                    for (int i = 0; ter != null && i < ter.Count; i++)
                    {
                        terDats.Add(new GdtAppliedDatum(ter[i].Datum, GdtMCM.msNone));
                    }

                    var ro = new GdtCircularRunout();
                    ro.Tolerance = Rules.RunoutTolerance;
                    ro.SetPrimaryDatums(primDats);
                    ro.SetSecondaryDatums(secDats);
                    ro.SetTertiaryDatums(terDats);
                    ro.Feature = feat;
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    if (!pattern)
                    {
                        RemoveExcessDatums(ro);
                    }
                    fc.Add(ro);

                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return fc;
                }
                else
                {
                    // Off the axis under plus/minus there is no output; the branch falls through
                    // to the final release and null.
                    if (!Rules.PlusMinusForLocation)
                    {
                        if (Rules.CompositeProfile)
                        {
                            // Composite profile: the upper tier uses
                            // Rules.SurfaceProfileLocationTolerance and the lower tier
                            // Rules.SurfaceProfileLocationLowerTierTolerance, each with half its
                            // value as the outer value. Example: 0.4 and 0.1 give 0.2 and 0.05.
                            GdtCompositeSurfaceProfile profile = new GdtCompositeSurfaceProfile();
                            profile.Feature = feat;
                            profile.Tolerance = Rules.SurfaceProfileLocationTolerance;
                            profile.OuterToleranceValue = Rules.SurfaceProfileLocationTolerance / 2.0;
                            profile.SetPrimaryDatums(pri);
                            profile.SetSecondaryDatums(sec);
                            profile.SetTertiaryDatums(ter);
                            // Of the three InLowerTier flags only PrimaryInLowerTier is set true.
                            profile.PrimaryInLowerTier = true;
                            profile.SecondaryInLowerTier = false;
                            profile.TertiaryInLowerTier = false;
                            profile.ToleranceLowerTier = Rules.SurfaceProfileLocationLowerTierTolerance;
                            profile.OuterToleranceValueLowerTier = profile.ToleranceLowerTier / 2;
                            GdtAnnotationCollection annot3 = new GdtAnnotationCollection();
                            annot3.Add(profile);
                            // Profiles carry pri, sec and ter as given, not msNone copies; the
                            // working position is then emptied and released.
                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                            GdtPart.ReleaseGdtObject(gdtPosition);
                            return annot3;
                        }
                        // Single-tier profile: OuterToleranceValue is half of Tolerance, so 0.3
                        // gives 0.15.
                        GdtSurfaceProfile profile2 = new GdtSurfaceProfile();
                        profile2.Feature = feat;
                        profile2.Tolerance = Rules.SurfaceProfileLocationTolerance;
                        profile2.OuterToleranceValue = profile2.Tolerance / 2.0;
                        profile2.SetPrimaryDatums(pri);
                        profile2.SetSecondaryDatums(sec);
                        profile2.SetTertiaryDatums(ter);
                        GdtAnnotationCollection annot4 = new GdtAnnotationCollection();
                        annot4.Add(profile2);
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return annot4;
                    }
                }
            }
            else if (feat is GdtSurface || feat is GdtCurve)
            {
                // General surfaces and curves get profile tolerances only; under plus/minus this
                // branch builds nothing and null is returned at the end.
                if (!Rules.PlusMinusForLocation)
                {
                    if (Rules.CompositeProfile)
                    {
                        GdtCompositeSurfaceProfile profile = new GdtCompositeSurfaceProfile();
                        profile.Feature = feat;
                        profile.Tolerance = Rules.SurfaceProfileLocationTolerance;
                        profile.OuterToleranceValue = Rules.SurfaceProfileLocationTolerance / 2.0;
                        profile.SetPrimaryDatums(pri);
                        profile.SetSecondaryDatums(sec);
                        profile.SetTertiaryDatums(ter);
                        profile.PrimaryInLowerTier = true;
                        profile.SecondaryInLowerTier = false;
                        profile.TertiaryInLowerTier = false;
                        profile.ToleranceLowerTier = Rules.SurfaceProfileLocationLowerTierTolerance;
                        profile.OuterToleranceValueLowerTier = profile.ToleranceLowerTier / 2;
                        GdtAnnotationCollection annot3 = new GdtAnnotationCollection();
                        annot3.Add(profile);
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return annot3;
                    }
                    GdtSurfaceProfile profile2 = new GdtSurfaceProfile();
                    profile2.Feature = feat;
                    profile2.Tolerance = Rules.SurfaceProfileLocationTolerance;
                    profile2.OuterToleranceValue = profile2.Tolerance / 2.0;
                    profile2.SetPrimaryDatums(pri);
                    profile2.SetSecondaryDatums(sec);
                    profile2.SetTertiaryDatums(ter);
                    GdtAnnotationCollection annot4 = new GdtAnnotationCollection();
                    annot4.Add(profile2);
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return annot4;
                }
            }
            else if (feat is GdtTorus)
            {
                // Torus: the centre is the only geometry read.
                GeoTorus t = (feat as GdtSimpleTorus).GetNomTorus();
                GeoPoint pt = new GeoPoint(t.X, t.Y, t.Z);
                // Under plus/minus the torus is dimensioned as a point, with pattern passed as
                // false whatever the incoming flag.
                if (Rules.PlusMinusForLocation)
                {
                    GdtAnnotationCollection fc = new GdtAnnotationCollection();
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return PlusMinusLocationPoint(fc, vf, pt, pri, sec, ter, false);
                    }
                }
                else
                {
                    // Otherwise a composite or single profile, built as for surfaces of
                    // revolution.
                    if (Rules.CompositeProfile)
                    {
                        GdtCompositeSurfaceProfile o = new GdtCompositeSurfaceProfile();
                        o.Feature = feat;
                        o.Tolerance = Rules.SurfaceProfileLocationTolerance;
                        o.OuterToleranceValue = Rules.SurfaceProfileLocationTolerance / 2.0;
                        o.SetPrimaryDatums(pri);
                        o.SetSecondaryDatums(sec);
                        o.SetTertiaryDatums(ter);
                        o.PrimaryInLowerTier = true;
                        o.SecondaryInLowerTier = false;
                        o.TertiaryInLowerTier = false;
                        o.ToleranceLowerTier = Rules.SurfaceProfileLocationLowerTierTolerance;
                        o.OuterToleranceValueLowerTier = o.ToleranceLowerTier / 2;
                        GdtAnnotationCollection annot3 = new GdtAnnotationCollection();
                        annot3.Add(o);
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return annot3;
                    }
                    GdtSurfaceProfile o2 = new GdtSurfaceProfile();
                    o2.Feature = feat;
                    o2.Tolerance = Rules.SurfaceProfileLocationTolerance;
                    o2.OuterToleranceValue = o2.Tolerance / 2.0;
                    o2.SetPrimaryDatums(pri);
                    o2.SetSecondaryDatums(sec);
                    o2.SetTertiaryDatums(ter);
                    GdtAnnotationCollection annot4 = new GdtAnnotationCollection();
                    annot4.Add(o2);
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return annot4;
                }
            }
            else if (feat is GdtExtrude)
            {
                if (Rules.PlusMinusForLocation)
                {
                    // Under plus/minus, only the Chain extrude method produces chain dimensions.
                    // Any other method falls through to the final release and returns null.
                    if (Rules.ExtrudeDimensioningType == GdtToleranceSchemeRules.DimensionType.Chain)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        // The extrude is passed with the original datum collections, not msNone
                        // copies.
                        return ComputeLocationExtrudeChainDimension(vf, pri, sec, ter, (feat as GdtExtrude));
                    }
                }
                else
                {
                    // Outside plus/minus, extrudes get the same composite or single profile as
                    // surfaces.
                    if (Rules.CompositeProfile)
                    {
                        GdtCompositeSurfaceProfile o = new GdtCompositeSurfaceProfile();
                        o.Feature = feat;
                        o.Tolerance = Rules.SurfaceProfileLocationTolerance;
                        o.OuterToleranceValue = Rules.SurfaceProfileLocationTolerance / 2.0;
                        o.SetPrimaryDatums(pri);
                        o.SetSecondaryDatums(sec);
                        o.SetTertiaryDatums(ter);
                        o.PrimaryInLowerTier = true;
                        o.SecondaryInLowerTier = false;
                        o.TertiaryInLowerTier = false;
                        o.ToleranceLowerTier = Rules.SurfaceProfileLocationLowerTierTolerance;
                        o.OuterToleranceValueLowerTier = o.ToleranceLowerTier / 2;
                        GdtAnnotationCollection annot3 = new GdtAnnotationCollection();
                        annot3.Add(o);
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return annot3;
                    }
                    GdtSurfaceProfile o2 = new GdtSurfaceProfile();
                    o2.Feature = feat;
                    o2.Tolerance = Rules.SurfaceProfileLocationTolerance;
                    o2.OuterToleranceValue = o2.Tolerance / 2.0;
                    o2.SetPrimaryDatums(pri);
                    o2.SetSecondaryDatums(sec);
                    o2.SetTertiaryDatums(ter);
                    GdtAnnotationCollection annot4 = new GdtAnnotationCollection();
                    annot4.Add(o2);
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return annot4;
                }
            }
            else if (feat is GdtCompoundHole)
            {
                // Compound hole: located through its smallest-radius cylinder sub-feature.
                GdtCompoundHole chole = feat as GdtCompoundHole;
                GdtAppliedFeatureCollection subFeatures = chole.GetSubFeatures();
                GdtAnnotationCollection fc = new GdtAnnotationCollection();
                // minR starts at 1e100 so the first cylinder always replaces it, and the strict <
                // keeps the earlier of equal radii. Example: radii 5, 3, 3 select the first
                // radius-3 cylinder.
                double minR = 1e100;
                GdtCylinder minCyl = null;
                for (int i = 0; i < subFeatures.Count; i++)
                {
                    if (subFeatures[i].Feature is GdtCylinder)
                    {
                        GdtCylinder c = subFeatures[i].Feature as GdtCylinder;
                        GeoCylinder gc = c.GetNomCylinder();
                        if (gc.R < minR)
                        {
                            minR = gc.R;
                            minCyl = c;
                        }
                    }
                }
                // With no cylinder among the sub-features minCyl stays null, and the branch falls
                // through to null at the end.
                if (minCyl != null)
                {
                    GeoCylinder gc = minCyl.GetNomCylinder();
                    GeoPoint pt = new GeoPoint(gc.X, gc.Y, gc.Z);
                    GeoUnitVector vec = new GeoUnitVector(gc.I, gc.J, gc.K);
                    // Plus/minus uses the chosen cylinder's point and axis, but passes the
                    // compound hole's vf.
                    if (Rules.PlusMinusForLocation)
                    {
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return PlusMinusLocationAxis(fc, vf, pt, vec, pri, sec, ter, pattern);
                    }
                    else
                    {
                        // The runout case here also needs compound type MatingInternalFeature and
                        // an unthreaded smallest cylinder, besides the rotation flag and the
                        // coaxial test.
                        if (_partRotatedAboutAxis && chole.CompoundType() == GdtCompoundHole.GdtCompoundHoleType.MatingInternalFeature && !minCyl.IsThreaded && line.Distance(pt) < 1e-05 && Math.Abs(zhat.Dot(vec)) > cos1)
                        {
                            var primDats = new GdtAppliedDatumCollection();
                            var secDats = new GdtAppliedDatumCollection();
                            var terDats = new GdtAppliedDatumCollection();
                            for (int i = 0; pri != null && i < pri.Count; i++)
                            {
                                primDats.Add(new GdtAppliedDatum(pri[i].Datum, GdtMCM.msNone));
                            }
                            for (int i = 0; sec != null && i < sec.Count; i++)
                            {
                                secDats.Add(new GdtAppliedDatum(sec[i].Datum, GdtMCM.msNone));
                            }
                            for (int i = 0; ter != null && i < ter.Count; i++)
                            {
                                terDats.Add(new GdtAppliedDatum(ter[i].Datum, GdtMCM.msNone));
                            }

                            var ro = new GdtCircularRunout();
                            ro.Tolerance = Rules.RunoutTolerance;
                            ro.SetPrimaryDatums(primDats);
                            ro.SetSecondaryDatums(secDats);
                            ro.SetTertiaryDatums(terDats);
                            // The runout, like the position below, is attached to the compound
                            // hole, not to minCyl.
                            ro.Feature = feat;
                            if (!pattern)
                            {
                                RemoveExcessDatums(ro);
                            }
                            fc.Add(ro);

                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                            GdtPart.ReleaseGdtObject(gdtPosition);
                            return fc;
                        }
                        else
                        {
                            // Otherwise the same early-null test and cylindrical-zone position as
                            // a plain cylinder, with MMC decided by CanHaveMMC on the compound
                            // hole.
                            if (!pattern)
                            {
                                if (xy)
                                {
                                    if (xz && Math.Abs(zhat.Dot(vec)) > cos1)
                                    {
                                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                                        GdtPart.ReleaseGdtObject(gdtPosition);
                                        return null;
                                    }
                                }
                            }

                            gdtPosition.Tolerance = Rules.PositionTolerance;
                            gdtPosition.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
                            gdtPosition.Feature = feat;
                            if (CanHaveMMC(feat) && Rules.TolFeatureAtMMC && Rules.ApplySize)
                            {
                                gdtPosition.Modifier = GdtMCM.msMaximum;
                            }
                            if (!pattern)
                            {
                                RemoveExcessDatums(gdtPosition);
                            }
                            fc.Add(gdtPosition);
                            return fc;
                        }
                    }
                }

            }
            else if (feat is GdtPattern)
            {
                // Pattern: handled by one profile, by per-member or chained plus/minus dimensions,
                // or by locating the first member and re-targeting its annotations to the pattern.
                GdtPattern patt = feat as GdtPattern;
                GdtAppliedFeatureCollection subs = patt.GetSubFeatures();

                // A FeaturesInPattern pattern with at least two members, outside plus/minus, gets
                // one profile for the whole pattern; a one-member pattern of that type goes on to
                // the branches below.
                if (patt.PatternType() == GdtPattern.GdtPatternType.FeaturesInPattern && !Rules.PlusMinusForLocation && subs.Count > 1)
                {
                    if (Rules.CompositeProfile)
                    {
                        GdtCompositeSurfaceProfile o = new GdtCompositeSurfaceProfile();
                        o.Feature = feat;
                        o.Tolerance = Rules.SurfaceProfileLocationTolerance;
                        o.OuterToleranceValue = Rules.SurfaceProfileLocationTolerance / 2.0;
                        o.SetPrimaryDatums(pri);
                        o.SetSecondaryDatums(sec);
                        o.SetTertiaryDatums(ter);
                        o.PrimaryInLowerTier = true;
                        o.SecondaryInLowerTier = false;
                        o.TertiaryInLowerTier = false;
                        o.ToleranceLowerTier = Rules.SurfaceProfileLocationLowerTierTolerance;
                        o.OuterToleranceValueLowerTier = o.ToleranceLowerTier / 2;
                        GdtAnnotationCollection annot3 = new GdtAnnotationCollection();
                        annot3.Add(o);
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return annot3;
                    }
                    GdtSurfaceProfile o2 = new GdtSurfaceProfile();
                    o2.Feature = feat;
                    o2.Tolerance = Rules.SurfaceProfileLocationTolerance;
                    o2.OuterToleranceValue = o2.Tolerance / 2.0;
                    o2.SetPrimaryDatums(pri);
                    o2.SetSecondaryDatums(sec);
                    o2.SetTertiaryDatums(ter);
                    GdtAnnotationCollection annot2 = new GdtAnnotationCollection();
                    annot2.Add(o2);
                    gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                    gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                    GdtPart.ReleaseGdtObject(gdtPosition);
                    return annot2;
                }
                else if (subs != null && subs.Count > 0)
                {
                    // Only the first member is looked up; the loop stops at the first entry of
                    // _spv.SortedFeatures whose Feature Equals it. An empty or null subs skips the
                    // whole block and reaches null at the end.
                    GdtVerifiedFeature other = null;
                    bool found = false;
                    for (int i = 0; !found && i < _spv.SortedFeatures.Count; i++)
                    {
                            if (subs[0].Feature.Equals(_spv.SortedFeatures[i].Feature))
                            {
                                other = _spv.SortedFeatures[i];
                                found = true;
                            }
                    }
                    // ccp is passed to IsCircularPattern in the next test, and its X, Y, Z and I,
                    // J, K are read afterwards as the pattern centre and normal.
                    GeoCircle ccp = new GeoCircle();
                    
                    // The circular scheme needs plus/minus, Rules.CircularPattern, at least
                    // Rules.CircularPatternMinimumHoles members and a true IsCircularPattern;
                    // through && short-circuiting, IsCircularPattern runs only when the earlier
                    // checks pass.
                    if (found && other != null && Rules.PlusMinusForLocation && Rules.CircularPattern && subs.Count >= Rules.CircularPatternMinimumHoles && patt.IsCircularPattern(ccp))
                    {
                        GdtAnnotationCollection fc = new GdtAnnotationCollection();
                        // One diameter per pattern with nominal 0 and limits from
                        // Rules.DiameterLower and DiameterUpper; Block type when
                        // Rules.DiameterBlockTolerance is set, otherwise Bilateral.
                        GdtDiameter dia = new GdtDiameter();
                        dia.Feature = patt;
                        dia.PatternTreatment = GdtDimensionTolerance.GdtPatternTreatmentType.CompositeOnePerPattern;
                        dia.Type = Rules.DiameterBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.Block : GdtDimensionTolerance.GdtDimensionType.Bilateral;
                        dia.BlockToleranceDecimalPlaces = Rules.DiameterBlockToleranceDecimalPlaces;
                        dia.MinusTolerance = Rules.DiameterLower;
                        dia.PlusTolerance = Rules.DiameterUpper;
                        dia.Nominal = 0;
                        fc.Add(dia);

                        // The angle-between dimension is built the same way from the AngleBetween
                        // rules.
                        GdtPatternAngleBetween pab = new GdtPatternAngleBetween();
                        pab.Feature = patt;
                        pab.Type = Rules.AngleBetweenBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.Block : GdtDimensionTolerance.GdtDimensionType.Bilateral;
                        pab.BlockToleranceDecimalPlaces = Rules.AngleBetweenBlockToleranceDecimalPlaces;
                        pab.MinusTolerance = Rules.AngleBetweenLower;
                        pab.PlusTolerance = Rules.AngleBetweenUpper;
                        pab.Nominal = 0;
                        fc.Add(pab);

                        GdtAnnotationCollection col2 = new GdtAnnotationCollection();
                        // The circle centre is located through the first member's verified feature
                        // with pattern true, so that call does not trim datums.
                        col2 = PlusMinusLocationAxis(col2, other, new GeoPoint(ccp.X, ccp.Y, ccp.Z), new GeoUnitVector(ccp.I, ccp.J, ccp.K), pri, sec, ter, true);
                        
                        // Each returned annotation is re-targeted to the pattern, but only
                        // GdtDistanceBetween entries can reach fc.
                        for (int i = 0; i < col2.Count; i++)
                        {
                            col2[i].Feature = patt;
                            if (col2[i] is GdtDistanceBetween)
                            {
                                var db = col2[i] as GdtDistanceBetween;
                                db.PatternTreatment = GdtDimensionTolerance.GdtPatternTreatmentType.CompositeOnePerPattern;
                                // A distance with nominal above epsilon is kept; otherwise it is
                                // detached from both ends and released. Example: a nominal of 12.5
                                // is kept, while 0 is dropped.
                                if (db.ComputeNominal() > epsilon)
                                {
                                    fc.Add(col2[i]);
                                }
                                else
                                {
                                    db.Feature = null;
                                    db.OriginFeature = null;
                                    GdtPart.ReleaseGdtObject(db);
                                }
                            }
                        }
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return fc;
                    }
                    else if (Rules.PlusMinusForLocation && !CanBePatternLocation(subs))
                    {
                        // When members cannot share one pattern location, each member found in
                        // _spv.SortedFeatures is located on its own with pattern false and the
                        // results are concatenated; members not found add nothing.
                        GdtAnnotationCollection fc = new GdtAnnotationCollection();
                        for (int i = 0; i < subs.Count; i++)
                        {
                            // found is reset for each member; other may still hold an earlier
                            // member, but it is read only when found is true.
                            found = false;
                            for (int j = 0; !found && j < _spv.SortedFeatures.Count; j++)
                            {
                                if (subs[i].Feature.Equals(_spv.SortedFeatures[j].Feature))
                                {
                                    other = _spv.SortedFeatures[j];
                                    found = true;
                                }
                            }
                            if (found)
                            {
                                GdtAnnotationCollection col2 = CreateLocation(other, pri, sec, ter, false);
                                if (col2 != null)
                                {
                                    for (int j = 0; j < col2.Count; j++)
                                    {
                                        fc.Add(col2[j]);
                                    }
                                }
                            }
                        }
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return fc;
                    }
                    else if (found && other != null && Rules.PlusMinusForLocation && Rules.PatternDimensioningType == GdtToleranceSchemeRules.DimensionType.Chain)
                    {
                        // Chain dimensioning delegates to CreateLocationCompositeDistanceBetween
                        // with the first member, the pattern and xform.
                        GdtAnnotationCollection col2 = CreateLocationCompositeDistanceBetween(other, pri, sec, ter, patt, xform);
                        gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                        gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                        GdtPart.ReleaseGdtObject(gdtPosition);
                        return col2;
                    }
                    else if (found && other != null)
                    {
                        // Default: locate the first member with pattern true, then convert each
                        // annotation so that it applies to the whole pattern.
                        GdtAnnotationCollection col2 = CreateLocation(other, pri, sec, ter, true);
                        if (col2 != null)
                        {
                            // Walking backwards keeps Remove(i) and the appended composite from
                            // disturbing unvisited entries: with entries 0 to 2, removing 2 and
                            // appending puts the new item at 2 while the loop moves on to 1.
                            for (int i = col2.Count - 1; i >= 0; i--)
                            {
                                // With Rules.CompositePositionPattern each position becomes a
                                // composite position on the pattern; otherwise a position falls to
                                // the last else and is only re-targeted.
                                if (col2[i] is GdtPosition && Rules.CompositePositionPattern)
                                {
                                    GdtPosition p = col2[i] as GdtPosition;
                                    GdtCompositePosition cp = new GdtCompositePosition();
                                    cp.Feature = feat;
                                    cp.Tolerance = p.Tolerance;
                                    cp.SetPrimaryDatums(p.GetPrimaryDatums());
                                    cp.SetSecondaryDatums(p.GetSecondaryDatums());
                                    cp.SetTertiaryDatums(p.GetTertiaryDatums());
                                    // Lower tier: Rules.PositionToleranceLowerTier, only the
                                    // primary flagged, and the same modifier as the upper tier.
                                    cp.PrimaryInLowerTier = true;
                                    cp.SecondaryInLowerTier = false;
                                    cp.TertiaryInLowerTier = false;
                                    cp.ToleranceLowerTier = Rules.PositionToleranceLowerTier;
                                    cp.Modifier = p.Modifier;
                                    cp.ModifierLowerTier = p.Modifier;
                                    // Zone type, projected-zone settings and the resolved planar
                                    // zone vector are copied from the member's position.
                                    cp.ZoneType = p.ZoneType;
                                    cp.ProjectedZoneEnabled = p.ProjectedZoneEnabled;
                                    cp.ProjectedZoneValue = p.ProjectedZoneValue;
                                    cp.SetPlanarZoneVector(p.GetResolvedPlanarZoneVector());
                                    // The member's position is detached from its feature and
                                    // removed from col2 before the composite takes its place.
                                    col2[i].Feature = null;
                                    col2.Remove(i);
                                    if (!pattern)
                                    {
                                        RemoveExcessDatums(cp);
                                    }
                                    col2.Add(cp);
                                }
                                else if (col2[i] is GdtDistanceBetween)
                                {
                                    // A distance is kept when it has a nominal above epsilon for
                                    // some member: Feature is set to each member in turn until one
                                    // qualifies. Example: nominals 0, 0, 7 stop at the third
                                    // member.
                                    GdtDistanceBetween db = col2[i] as GdtDistanceBetween;
                                    bool rem = true;
                                    for (int j = 0; rem && j < subs.Count; j++)
                                    {
                                        db.Feature = subs[j].Feature;
                                        if (db.ComputeNominal() > epsilon)
                                        {
                                            rem = false;
                                        }
                                    }
                                    if (rem)
                                    {
                                        // A distance that is zero for every member is detached
                                        // from both ends, dropped and released.
                                        db.Feature = null;
                                        db.OriginFeature = null;
                                        col2.Remove(i);
                                        GdtPart.ReleaseGdtObject(db);
                                    }
                                    else
                                    {
                                        // A kept distance is moved from the last member tried to
                                        // the pattern.
                                        db.Feature = feat;
                                    }
                                }
                                else
                                {
                                    // Any other annotation is moved to the pattern and trimmed
                                    // unless the outer call is itself a pattern call.
                                    col2[i].Feature = feat;
                                    if (!pattern)
                                    {
                                        RemoveExcessDatums(col2[i]);
                                    }
                                }
                            }
                            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
                            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
                            GdtPart.ReleaseGdtObject(gdtPosition);
                            return col2;
                        }
                    }
                }
            }
            // Reached by unmatched feature types and by branches that build nothing, such as
            // plus/minus surfaces, a compound hole without cylinders, or a pattern whose recursive
            // call returned null.
            gdtPosition.SetPrimaryDatums(new GdtAppliedDatumCollection());
            gdtPosition.SetSecondaryDatums(new GdtAppliedDatumCollection());
            gdtPosition.SetTertiaryDatums(new GdtAppliedDatumCollection());
            GdtPart.ReleaseGdtObject(gdtPosition);
            return null;
        }
    }
}
