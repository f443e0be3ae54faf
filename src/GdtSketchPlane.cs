/*
 * Wraps a GeoPlane held in the base MathObject and takes no part in loop geometry: it adds no
 * points, reports zero crossings and returns null for both extrude and revolve features.
 */
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MidaVex.GenerativeToleranceSchemes
{
    [GuidAttribute("D0A92827-D5E9-424F-AF6E-A2D52893FDE4")]
    public class GdtSketchPlane : GdtSketchObject
    {
        /// <summary>
        /// Being internal, only code in this assembly can construct planes.
        /// </summary>
        internal GdtSketchPlane()
        {
        }

        public GeoPlane Plane
        {
            // The cast throws if MathObject holds anything other than a GeoPlane.
            get { return (GeoPlane)MathObject; }
            set { MathObject = value; }
        }

        internal override void PlanePoints(GeoPointCollection pts)
        {
           // do nothing
        }

        internal override GdtFeature CreateExtrudeFeature(GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            // Planes do not create a feature
            return null;
        }

        internal override int DirectedLineIntersections(GeoLine directedLine)
        {
            return 0;
        }

        internal override GdtFeature CreateRevolveFeature(GdtSketchLine revolveAxis, MidaVex.Geometry.GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            // Planes do not create a feature
            return null;
        }
    }
}
