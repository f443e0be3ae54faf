/*
 * Picks a form tolerance annotation for a feature based on its geometry type, stamping the given
 * tolerance value onto it. Type checks run in a fixed order and the first match wins. Patterns
 * recurse on their first sub-feature. A null result means no form annotation.
 */
using MidaVex.GdtAnalysis;



namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {
        GdtAnnotation CreateForm(GdtFeature feat, double tolValue)
        {

            // When this rule is on, no form annotation is produced for any feature.
            if(_rules.PlusMinusForLocation)
            {
                return null;
            }

            if(feat is GdtPlane)
            {
                GdtFlatness flatness = new GdtFlatness();
                flatness.Feature = feat;
                flatness.Tolerance = tolValue;
                return flatness;
            }

            // With ApplyCylindricity off, a cylinder is not matched here and moves on to the later
            // checks.
            if(feat is GdtCylinder && _rules.ApplyCylindricity )
            {
                GdtCylindricity cyl = new GdtCylindricity();
                cyl.Feature = feat;
                cyl.Tolerance = tolValue;
                return cyl;
            }

            if(feat is GdtCircle || feat is GdtArc)
            {
                GdtCircularity circ = new GdtCircularity();
                circ.Feature = feat;
                circ.Tolerance = tolValue;
                return circ;
            }

            if (feat is GdtLine)
            {
                GdtLine line = feat as GdtLine;
                GdtStraightness straight = new GdtStraightness();
                straight.Feature = feat;
                straight.Tolerance = tolValue;

                straight.ZoneType = GdtStraightness.GdtStraightnessZoneType.Planar;

                // The planar straightness zone is oriented by the line's nominal normal.
                straight.SetPlanarZoneVector(line.GetNomNormal());
                return straight;
            }


            if(feat is GdtSphere || feat is GdtSurface || feat is GdtCurve || feat is GdtSurfaceOfRevolution || feat is GdtTorus)
            {
                GdtSurfaceProfile prof = new GdtSurfaceProfile();
                prof.Feature = feat;
                prof.Tolerance = tolValue;
                // The outer value is half the total; for example, tolerance 0.2 gives 0.1.
                prof.OuterToleranceValue = prof.Tolerance / 2.0;
                return prof;
            }

            if (feat is GdtPattern)
            {
                GdtAppliedFeatureCollection subFeats = (feat as GdtPattern).GetSubFeatures();

                if (subFeats != null && subFeats.Count > 0)
                {
                    // Only the first sub-feature's type is used. The result is then re-targeted to
                    // the whole pattern.
                    GdtAnnotation newForm = CreateForm(subFeats[0].Feature, tolValue);
                    if (newForm != null)
                    {
                        newForm.Feature = feat;
                        return newForm;
                    }
                }
            }

            
            // This is reached for unmatched types, for empty or null sub-feature collections, and
            // for null recursive results.
            return null;
        }
    }
}
