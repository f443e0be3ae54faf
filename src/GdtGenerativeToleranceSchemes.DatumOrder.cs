/*
 * Picks the primary, secondary and tertiary datum order for a toleranced feature by comparing the
 * feature's nominal axis with each datum's direction. The method first takes the three given datum
 * lists in their given order. When Rules.DeducePrimary is set, it tries to move a datum to primary
 * if that datum's direction lines up with the feature axis. The lists are handed back through ref
 * parameters, and DeduceDatumOrder calls itself when the feature is a pattern. Reordered
 * candidates must also pass GdtAssemblyFeatures.VerifyDatums before they are used.
 */
using System;
using System.Web;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {
        /// <summary>
        /// Returns through pri, sec and ter one of three orders: the original (pri, sec, ter),
        /// (sec, pri, ter) or (ter, pri, sec). It gets the feature axis from the nominal shape of
        /// the first matching feature type. It then checks the master lists in the order primary,
        /// secondary, tertiary. The first list that holds exactly one datum whose direction passes
        /// the cos1 test decides the result. Passing the master lists again on recursion keeps
        /// every candidate order built from the caller's original lists.
        /// </summary>
        private void DeduceDatumOrder(GdtFeature feature, GdtAppliedDatumCollection masterpri, GdtAppliedDatumCollection mastersec, GdtAppliedDatumCollection masterter, ref GdtAppliedDatumCollection pri, ref GdtAppliedDatumCollection sec, ref GdtAppliedDatumCollection ter)
        {
            // Set the defaults before any early return, so every exit path leaves all three ref
            // outputs assigned, including the one where the rule is off.
            pri = masterpri;
            sec = mastersec;
            ter = masterter;
            // With this rule off, the caller always gets the master lists in their given order.
            if (Rules.DeducePrimary)
            {

                // Stays null when the feature type has no usable axis. In that case all the
                // alignment checks below are skipped and the defaults stand.
                GeoUnitVector featureOrientation = null;
                // Only the first matching type branch runs. For circles, cones and cylinders the
                // nominal shape's I, J, K components are used directly as the feature's axis.
                if (feature is GdtSimpleCircle)
                {
                    var tmp = (feature as GdtSimpleCircle).GetNomCircle();
                    featureOrientation = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                }
                else if (feature is GdtSimpleCone)
                {
                    var tmp = (feature as GdtSimpleCone).GetNomCone();
                    featureOrientation = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                }
                else if (feature is GdtSimpleCylinder)
                {
                    var tmp = (feature as GdtSimpleCylinder).GetNomCylinder();
                    featureOrientation = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                }
                else if (feature is GdtSimpleClosedSlot && !(feature is GdtClosedSlot3D) && !(feature is GdtCompoundClosedSlot3D))
                {
                    // GdtClosedSlot3D and GdtCompoundClosedSlot3D are excluded from this branch,
                    // so they do not take an axis from GetNomClosedSlot here. They only get one if
                    // a later branch matches them.
                    var tmp = (feature as GdtSimpleClosedSlot).GetNomClosedSlot(); featureOrientation = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                }
                else if (feature is GdtCompoundHole)
                {
                    // A compound hole is oriented by its smallest-radius cylinder sub-feature.
                    // Sub-features of any other type are ignored.
                    var subFeatures = (feature as GdtCompoundHole).GetSubFeatures();
                    // Starting value far above any real radius, so the first cylinder always
                    // replaces it. For example, radii 5, 3, 3 give radius 5, then 3, and the
                    // second 3 is not taken.
                    double radius = 1e+100;
                    GdtCylinder cyl = null;
                    for (int i = 0; i < subFeatures.Count; i++)
                    {
                        if (subFeatures[i].Feature is GdtCylinder)
                        {
                            var temp = subFeatures[i].Feature as GdtCylinder;
                            var tmp = temp.GetNomCylinder();
                            // The strict comparison keeps the earliest cylinder when two have the
                            // same smallest radius.
                            if (tmp.R < radius)
                            {
                                radius = tmp.R;
                                cyl = temp;
                            }
                        }
                    }
                    // If no sub-feature is a cylinder, cyl stays null and the hole gets no axis,
                    // so the default order is kept.
                    if (cyl != null)
                    {
                        var tmp = cyl.GetNomCylinder();
                        featureOrientation = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                    }
                }
                else if (feature is GdtPattern)
                {
                    // A pattern uses the datum order of its first sub-feature. The recursive call
                    // writes pri, sec and ter itself, and featureOrientation stays null here, so
                    // nothing after this branch changes that result.
                    var subFeatures = (feature as GdtPattern).GetSubFeatures();
                    // An empty pattern skips the recursion and keeps the defaults assigned at the
                    // top.
                    if (subFeatures.Count > 0)
                    { DeduceDatumOrder(subFeatures[0].Feature, masterpri, mastersec, masterter, ref pri, ref sec, ref ter); }
                }
                // The three blocks below run in order, so an aligned primary wins over an aligned
                // secondary, and an aligned secondary wins over the tertiary.
                if (featureOrientation != null)
                {
                    // Only a primary list holding exactly one datum is tested. Empty or
                    // multi-datum lists skip straight to the secondary check. An unlisted datum
                    // type, or one that fails the test, also falls through.
                    if (masterpri.Count == 1)
                    {
                        if (masterpri[0].Datum.Feature is GdtSimplePlane)
                        {
                            var tmp = (masterpri[0].Datum.Feature as GdtSimplePlane).GetNomPlane();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            // The absolute value makes opposite directions count the same. For
                            // example, axis (0,0,1) against plane direction (0,0,-1) gives a dot
                            // of -1 and an absolute value of 1. When the test passes, the primary
                            // already fits, so the method returns with the default order.
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1)
                            { return; }
                        }
                        else if (masterpri[0].Datum.Feature is GdtOpenSlot)
                        {
                            // Open slots, compound widths and compound wedges supply their
                            // direction straight from the nominal I, J, K, the same way a plane
                            // does.
                            var tmp = (masterpri[0].Datum.Feature as GdtOpenSlot).GetNomOpenSlot();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1)
                                return;
                        }
                        else if (masterpri[0].Datum.Feature is GdtCompoundWidth)
                        {
                            var tmp = (masterpri[0].Datum.Feature as GdtCompoundWidth).GetNomCompoundWidth();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1)
                                return;
                        }
                        else if (masterpri[0].Datum.Feature is GdtCompoundWedge)
                        {
                            var tmp = (masterpri[0].Datum.Feature as GdtCompoundWedge).GetNomCompoundWedge();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1)
                                return;
                        }
                        else if (masterpri[0].Datum.Feature is GdtClosedSlot3D)
                        {
                            var tmp = (masterpri[0].Datum.Feature as GdtClosedSlot3D).GetNomClosedSlot();
                            // For 3D closed slots the datum direction is the cross product of the
                            // nominal I, J, K vector with the longitude vector. That gives a
                            // direction at right angles to both, and it is what gets compared with
                            // the feature axis.
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1)
                                return;
                        }
                        else if (masterpri[0].Datum.Feature is GdtCompoundClosedSlot3D)
                        {
                            var tmp = (masterpri[0].Datum.Feature as GdtCompoundClosedSlot3D).GetNomClosedSlot();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1)
                                return;
                        }
                        else if (masterpri[0].Datum.Feature is GdtNotch)
                        {
                            var tmp = (masterpri[0].Datum.Feature as GdtNotch).GetNomNotch();
                            // Notches build their datum direction with the same cross product as
                            // the 3D closed slots.
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1)
                                return;
                        }
                        else if (masterpri[0].Datum.Feature is GdtCompoundNotch)
                        {
                            var tmp = (masterpri[0].Datum.Feature as GdtCompoundNotch).GetNomNotch();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1)
                                return;
                        }
                    }
                    // Reached only when the primary did not return. A single aligned secondary
                    // datum is proposed as the new primary.
                    if (mastersec.Count == 1)
                    {
                        if (mastersec[0].Datum.Feature is GdtSimplePlane)
                        {
                            var tmp = (mastersec[0].Datum.Feature as GdtSimplePlane).GetNomPlane();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            // Two conditions must hold before the swap: the direction must pass
                            // the cos1 test, and VerifyDatums must accept the lists in the
                            // proposed order (secondary, primary, tertiary). If verification
                            // fails, the next block is tried instead.
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(mastersec, masterpri, masterter))
                            { pri = mastersec; sec = masterpri; ter = masterter; return; }
                        }
                        else if (mastersec[0].Datum.Feature is GdtOpenSlot)
                        {
                            var tmp = (mastersec[0].Datum.Feature as GdtOpenSlot).GetNomOpenSlot();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(mastersec, masterpri, masterter))
                            { pri = mastersec; sec = masterpri; ter = masterter; return; }
                        }
                        else if (mastersec[0].Datum.Feature is GdtCompoundWidth)
                        {
                            var tmp = (mastersec[0].Datum.Feature as GdtCompoundWidth).GetNomCompoundWidth();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(mastersec, masterpri, masterter))
                            { pri = mastersec; sec = masterpri; ter = masterter; return; }
                        }
                        else if (mastersec[0].Datum.Feature is GdtCompoundWedge)
                        {
                            var tmp = (mastersec[0].Datum.Feature as GdtCompoundWedge).GetNomCompoundWedge();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(mastersec, masterpri, masterter))
                            { pri = mastersec; sec = masterpri; ter = masterter; return; }
                        }
                        else if (mastersec[0].Datum.Feature is GdtClosedSlot3D)
                        {
                            var tmp = (mastersec[0].Datum.Feature as GdtClosedSlot3D).GetNomClosedSlot();
                            // Same cross-product direction as for the primary 3D closed slot, now
                            // tested against the secondary datum.
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(mastersec, masterpri, masterter))
                            { pri = mastersec; sec = masterpri; ter = masterter; return; }
                        }
                        else if (mastersec[0].Datum.Feature is GdtCompoundClosedSlot3D)
                        {
                            var tmp = (mastersec[0].Datum.Feature as GdtCompoundClosedSlot3D).GetNomClosedSlot();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(mastersec, masterpri, masterter))
                            { pri = mastersec; sec = masterpri; ter = masterter; return; }
                        }
                        else if (mastersec[0].Datum.Feature is GdtNotch)
                        {
                            var tmp = (mastersec[0].Datum.Feature as GdtNotch).GetNomNotch();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(mastersec, masterpri, masterter))
                            { pri = mastersec; sec = masterpri; ter = masterter; return; }
                        }
                        else if (mastersec[0].Datum.Feature is GdtCompoundNotch)
                        {
                            var tmp = (mastersec[0].Datum.Feature as GdtCompoundNotch).GetNomNotch();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(mastersec, masterpri, masterter))
                            { pri = mastersec; sec = masterpri; ter = masterter; return; }
                        }
                    }
                    // Last candidate. A single aligned tertiary datum becomes primary and the
                    // others shift down. For example, master lists A, B, C become C, A, B.
                    if (masterter.Count == 1)
                    {
                        if (masterter[0].Datum.Feature is GdtSimplePlane)
                        {
                            var tmp = (masterter[0].Datum.Feature as GdtSimplePlane).GetNomPlane();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            // VerifyDatums is given the lists in the proposed order (tertiary,
                            // primary, secondary), the same order they will be assigned in if the
                            // check passes.
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(masterter, masterpri, mastersec))
                            { pri = masterter; sec = masterpri; ter = mastersec; return; }
                        }
                        else if (masterter[0].Datum.Feature is GdtOpenSlot)
                        {
                            var tmp = (masterter[0].Datum.Feature as GdtOpenSlot).GetNomOpenSlot();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(masterter, masterpri, mastersec))
                            { pri = masterter; sec = masterpri; ter = mastersec; return; }
                        }
                        else if (masterter[0].Datum.Feature is GdtCompoundWidth)
                        {
                            var tmp = (masterter[0].Datum.Feature as GdtCompoundWidth).GetNomCompoundWidth();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(masterter, masterpri, mastersec))
                            { pri = masterter; sec = masterpri; ter = mastersec; return; }
                        }
                        else if (masterter[0].Datum.Feature is GdtCompoundWedge)
                        {
                            var tmp = (masterter[0].Datum.Feature as GdtCompoundWedge).GetNomCompoundWedge();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K);
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(masterter, masterpri, mastersec))
                            { pri = masterter; sec = masterpri; ter = mastersec; return; }
                        }
                        else if (masterter[0].Datum.Feature is GdtClosedSlot3D)
                        {
                            var tmp = (masterter[0].Datum.Feature as GdtClosedSlot3D).GetNomClosedSlot();
                            // The tertiary closed-slot and notch cases reuse the cross-product
                            // direction, so what counts as aligned is the same in all three datum
                            // positions.
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(masterter, masterpri, mastersec))
                            { pri = masterter; sec = masterpri; ter = mastersec; return; }
                        }
                        else if (masterter[0].Datum.Feature is GdtCompoundClosedSlot3D)
                        {
                            var tmp = (masterter[0].Datum.Feature as GdtCompoundClosedSlot3D).GetNomClosedSlot();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(masterter, masterpri, mastersec))
                            { pri = masterter; sec = masterpri; ter = mastersec; return; }
                        }
                        else if (masterter[0].Datum.Feature is GdtNotch)
                        {
                            var tmp = (masterter[0].Datum.Feature as GdtNotch).GetNomNotch();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(masterter, masterpri, mastersec))
                            { pri = masterter; sec = masterpri; ter = mastersec; return; }
                        }
                        else if (masterter[0].Datum.Feature is GdtCompoundNotch)
                        {
                            var tmp = (masterter[0].Datum.Feature as GdtCompoundNotch).GetNomNotch();
                            GeoUnitVector datumDir = new GeoUnitVector(tmp.I, tmp.J, tmp.K).Cross(new GeoUnitVector(tmp.LongitudeI, tmp.LongitudeJ, tmp.LongitudeK));
                            // If this last check fails, no return happens, and the method ends
                            // with the defaults from the top or with the order set by a pattern's
                            // recursion.
                            if (Math.Abs(featureOrientation.Dot(datumDir)) > cos1 && GdtAssemblyFeatures.VerifyDatums(masterter, masterpri, mastersec))
                            { pri = masterter; sec = masterpri; ter = mastersec; return; }
                        }
                    }
                }
            }

        }
    }
}
