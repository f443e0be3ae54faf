/*
 * Models a full circle in a sketch as a GeoCircle. It becomes a cylinder on extrusion, and on
 * revolution either a sphere when its centre lies on the axis or a plain surface otherwise. No
 * crossing count is taken for the circle's own features: the inner side follows only from whether
 * its loop is the outer one. Toward other loop members' counts it reports either 2 or 0 crossings.
 */
using System;
using System.Collections.Generic;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Runtime.InteropServices;

namespace MidaVex.GenerativeToleranceSchemes
{
    [Guid("2ED7419F-4478-4C7E-B34E-EDEE88885902")]
    public class GdtSketchCircle : GdtSketchObject
    {
        public GdtSketchCircle()
        { }

        public GdtSketchCircle(double x, double y, double z, double i, double j, double k, double r)
        {
            SetCircle(x, y, z, i, j, k, r);
        }

        public GeoCircle Circle
        {
            get { return (GeoCircle)MathObject; }
        }

        /// <summary>
        /// Adds the centre and two points on the circle a quarter turn apart, enough to span the
        /// circle's plane.
        /// </summary>
        internal override void PlanePoints(GeoPointCollection pts)
        {
            pts.Add(new GeoPoint(Circle.X, Circle.Y, Circle.Z));
            GeoUnitVector norm = new GeoUnitVector(Circle.I, Circle.J, Circle.K);
            GeoUnitVector longitude = norm.PerpVector();
            GeoUnitVector lateral = norm.Cross(longitude);
            pts.Add(new GeoPoint(Circle.X + longitude.I * Circle.R, Circle.Y + longitude.J * Circle.R, Circle.Z + longitude.K * Circle.R));
            pts.Add(new GeoPoint(Circle.X + lateral.I * Circle.R, Circle.Y + lateral.J * Circle.R, Circle.Z + lateral.K * Circle.R));
        }

        internal override GdtFeature CreateExtrudeFeature(GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            //create a simple cylinder feature.
            GdtCylinder feature = new GdtCylinder();
            GeoCylinder cyl = new GeoCylinder();

            feature.Name = Id.ToString();
            feature.Tag = Id;

            //build a new cylinder
            cyl.XYZIJKR(Circle.X, Circle.Y, Circle.Z, Circle.I, Circle.J, Circle.K, Circle.R);
            // The inner flag depends only on the loop type: a circle in an inner loop gives an
            // inner cylinder.
            feature.IsInner = !isOuterLoop;
            feature.SetNomCylinder(cyl);

            this.Feature = feature;
            //return the feature.
            return feature;
        }

        internal override int DirectedLineIntersections(GeoLine directedLine)
        {
            // The count is 2 whenever the line's distance from the centre is at most R, a tangent
            // included, and 0 otherwise. As an even number, it never changes the parity that
            // callers test.
            if (directedLine.Distance(new GeoPoint(Circle.X, Circle.Y, Circle.Z)) <= Circle.R)
                return 2;
            return 0;
        }
        public void SetCircle(double x, double y, double z, double i, double j, double k, double r)
        {
            GeoCircle circle = new GeoCircle();
            circle.XYZIJKR(x, y, z, i, j, k, r);
            this.MathObject = circle;
        }

        internal override GdtFeature CreateRevolveFeature(GdtSketchLine revolveAxis, GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            // Only a centre within Epsilon of the axis yields a sphere; any other position gives a
            // surface with just a name and tag.
            if (revolveAxis.Line.Distance(new GeoPoint(Circle.X, Circle.Y, Circle.Z)) < GdtSketchToleranceSchemes.Epsilon) //create simple sphere
            {
                GdtSphere feature = new GdtSphere();
                GeoSphere sph = new GeoSphere();

                feature.Name = Id.ToString();
                feature.Tag = Id;

                sph.XYZR(Circle.X, Circle.Y, Circle.Z, Circle.R);
                feature.IsInner = !isOuterLoop;
                feature.SetNomSphere(sph);

                this.Feature = feature;
            }
            else  //create a surface
            {
                GdtSurface feature = new GdtSurface();
                feature.Name = Id.ToString();
                feature.Tag = Id;
                this.Feature = feature;
            }
            return this.Feature;
        }
    }
}
