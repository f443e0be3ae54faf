/*
 * Models a circular arc in a sketch as a GeoCircle plus a start point, an end point and a turning
 * sense, and turns it into a tolerance feature when the sketch is extruded or revolved. Both
 * feature builders cast a ray from the arc's midpoint radially outward. They sum the crossings
 * that every other loop member reports through DirectedLineIntersections, and the parity of that
 * sum, together with whether the loop is the outer one, decides which side is inner.
 * CalculateRotationAngle measures sweep from the start point in the arc's turning sense. That
 * sweep picks the feature type and also decides whether a crossing lies on the drawn part. SetArc
 * has to run before Arc is read, since the circle lives in MathObject.
 */
using System;
using System.Collections.Generic;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Runtime.InteropServices;

namespace MidaVex.GenerativeToleranceSchemes
{
    [Guid("8E57C377-DF51-4AB9-92FB-98565FCCE30C")]
    public class GdtSketchArc : GdtSketchObject
    {
        /// <summary>
        /// The start and end points are owned instances: SetArc writes coordinates into them rather
        /// than keeping the caller's objects.
        /// </summary>
        private GeoPoint _startPt = new GeoPoint();
        private GeoPoint _endPt = new GeoPoint();
        /// <summary>
        /// True means the arc turns in the positive sense about the circle's normal, from start to
        /// end. It flips the sign of the bisector rotation and the branch formulas in
        /// CalculateRotationAngle.
        /// </summary>
        private bool _ccw = true;

        public GdtSketchArc()
        { }

        public GdtSketchArc(double x, double y, double z, double i, double j, double k, double r, GeoPoint start, GeoPoint end, bool ccw)
        {
            SetArc(x, y, z, i, j, k, r, start, end, ccw);
        }

        public GeoCircle Arc
        {
            get { return (GeoCircle)this.MathObject; }
            set { this.MathObject = value; }
        }

        public GeoPoint StartPt
        {
            get { return _startPt; }
        }

        public GeoPoint EndPt
        {
            get { return _endPt; }
        }

        public bool Ccw
        {
            get { return _ccw; }
        }

        /// <summary>
        /// Adds the centre and two points on the circle a quarter turn apart, built from a vector
        /// perpendicular to the normal and their cross product. These three points span the arc's
        /// plane however short the arc is.
        /// </summary>
        internal override void PlanePoints(GeoPointCollection pts)
        {
            pts.Add(new GeoPoint(Arc.X, Arc.Y, Arc.Z));
            GeoUnitVector norm = new GeoUnitVector(Arc.I, Arc.J, Arc.K);
            GeoUnitVector longitude = norm.PerpVector();
            GeoUnitVector lateral = norm.Cross(longitude);
            pts.Add(new GeoPoint(Arc.X + longitude.I * Arc.R, Arc.Y + longitude.J * Arc.R, Arc.Z + longitude.K * Arc.R));
            pts.Add(new GeoPoint(Arc.X + lateral.I * Arc.R, Arc.Y + lateral.J * Arc.R, Arc.Z + lateral.K * Arc.R));
        }

        internal override GdtFeature CreateExtrudeFeature(GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            int inCtr = 0;
            // Half the sweep. For a counter-clockwise quarter arc starting at (R,0) this is pi/4,
            // so the bisector turns 45 degrees and the ray starts at about (0.707R, 0.707R).
            double halfRotAngle = CalculateRotationAngle(_endPt) / 2.0;
            GeoUnitVector BisectLine = (new GeoUnitVector(new GeoPoint(Arc.X, Arc.Y, Arc.Z), _startPt)).RotateAbout(plnnormal, (_ccw ? halfRotAngle : -halfRotAngle));
            GeoLine directedLine = new GeoLine();
            // The ray starts on the arc at its midpoint and points radially outward.
            directedLine.XYZIJK(Arc.X + BisectLine.I * Arc.R, Arc.Y + BisectLine.J * Arc.R, Arc.Z + BisectLine.K * Arc.R, BisectLine.I, BisectLine.J, BisectLine.K);

            foreach (GdtSketchObject fea in loop)
            {
                // The arc itself is skipped because the ray starts on it.
                if (!fea.Equals(this))
                    inCtr += fea.DirectedLineIntersections(directedLine);
            }

            // A sweep under pi, such as a quarter arc, becomes a fillet. A half arc or more,
            // including a full circle whose sweep is 2 pi, becomes a cylinder.
            if (CalculateRotationAngle(_endPt) < Math.PI) //create a simple fillet feature
            {
                GdtFillet feature = new GdtFillet();

                feature.Name = Id.ToString();
                feature.Tag = Id;

                feature.Radius = Arc.R;
                // This is the ray-parity rule. An even count means the outward ray leaves the
                // loop, so on an outer loop the arc's outward side faces outside and the fillet is
                // not inner. On an inner loop the meaning of parity reverses.
                if ((((inCtr % 2) == 0) && isOuterLoop) || (((inCtr % 2) == 1) && !isOuterLoop))
                    feature.IsInner = false;
                else
                    feature.IsInner = true;

                Feature = feature;
            }
            else  //create a simple cylinder feature.
            {
                GdtCylinder feature = new GdtCylinder();
                GeoCylinder cyl = new GeoCylinder();

                feature.Name = Id.ToString();
                feature.Tag = Id;

                //build a new cylinder
                cyl.XYZIJKR(Arc.X, Arc.Y, Arc.Z, Arc.I, Arc.J, Arc.K, Arc.R);
                // Same parity rule as the fillet branch.
                if ((((inCtr % 2) == 0) && isOuterLoop) || (((inCtr % 2) == 1) && !isOuterLoop))
                    feature.IsInner = false;
                else
                    feature.IsInner = true;
                feature.SetNomCylinder(cyl);

                Feature = feature;
            }
            //return the feature.
            return Feature;
        }

        /// <summary>
        /// Counts where a ray meets the drawn part of the arc. It drops a perpendicular from the
        /// centre to the line and finds the two chord points either side of that foot. Each point
        /// counts only if it lies ahead of the ray origin and inside the sweep.
        /// </summary>
        internal override int DirectedLineIntersections(GeoLine directedLine)
        {
            int ctr = 0;
            GeoPoint center = new GeoPoint(Arc.X, Arc.Y, Arc.Z);
            // A null projection is a line through the centre, so the centre is its foot point.
            GeoPoint pointProj = GeoPoint.Project(center, directedLine) ?? center;

            if (pointProj != null) //the foot point, the centre itself for a line through it
            {
                double centerDis = pointProj.Distance(center);
                // A line farther than R from the centre misses the circle and contributes 0.
                if (centerDis <= Arc.R)
                {
                    // Half-chord length by Pythagoras. R = 5 and a centre distance of 3 give 4,
                    // placing the crossings 4 units either side of the foot point. At a distance
                    // of exactly R both points coincide.
                    double pointProjRadiusDif = Math.Sqrt(Arc.R * Arc.R - centerDis * centerDis);

                    double rotAngle = CalculateRotationAngle(_endPt);
                    GeoPoint firstPt = new GeoPoint(pointProj.X + directedLine.I * pointProjRadiusDif, pointProj.Y + directedLine.J * pointProjRadiusDif, pointProj.Z + directedLine.K * pointProjRadiusDif);
                    GeoVector f = new GeoVector(firstPt.X - directedLine.X, firstPt.Y - directedLine.Y, firstPt.Z - directedLine.Z);
                    GeoVector lDir = new GeoVector(directedLine.I, directedLine.J, directedLine.K);
                    // A positive dot product means the crossing lies ahead of the ray origin;
                    // crossings behind it are not counted.
                    if (f.Dot(lDir) > 0)
                    {
                        double pt1Angle = CalculateRotationAngle(firstPt);
                        // A hit counts only if its sweep angle from the start is less than the
                        // arc's total sweep, meaning it falls on the drawn part of the circle. On a
                        // full circle (2 pi) every hit counts.
                        ctr += (pt1Angle < rotAngle || rotAngle >= 2.0 * Math.PI) ? 1 : 0;
                    }
                    // The second crossing mirrors the first on the other side of the foot point
                    // and gets the same direction and sweep tests.
                    GeoPoint secondPt = new GeoPoint(pointProj.X + directedLine.I * ((-1.0) * pointProjRadiusDif), pointProj.Y + directedLine.J * ((-1.0) * pointProjRadiusDif), pointProj.Z + directedLine.K * ((-1.0) * pointProjRadiusDif));
                    GeoVector f2 = new GeoVector(secondPt.X - directedLine.X, secondPt.Y - directedLine.Y, secondPt.Z - directedLine.Z);
                    lDir = new GeoVector(directedLine.I, directedLine.J, directedLine.K);
                    if (f2.Dot(lDir) > 0)
                    {
                        double pt2Angle = CalculateRotationAngle(secondPt);
                        ctr += (pt2Angle < rotAngle || rotAngle >= 2.0 * Math.PI) ? 1 : 0;
                    }
                }
            }
            return ctr;
        }

        /// <summary>
        /// Returns the angle from the start point to pt, between 0 and 2 pi, in the arc's turning
        /// sense. It splits pt's radius direction into a component along the start radius and one
        /// along norm × start. It takes the acos of the clamped absolute first component, which
        /// lies between 0 and pi/2, and picks the quadrant from the signs of the two components.
        /// </summary>
        private double CalculateRotationAngle(GeoPoint pt)
        {
            // Start and end within Epsilon of each other mean a full circle, so 2 pi is returned
            // whatever pt is.
            if (_startPt.Distance(EndPt) < GdtSketchToleranceSchemes.Epsilon) //circle
                return 2.0 * Math.PI;
            GeoUnitVector norm = new GeoUnitVector(Arc.I, Arc.J, Arc.K);
            GeoUnitVector startLn = new GeoUnitVector(new GeoPoint(Arc.X, Arc.Y, Arc.Z), _startPt);
            GeoUnitVector perpLn = norm.Cross(startLn);

            GeoUnitVector startRadius = startLn;
            GeoUnitVector pointRadius = new GeoUnitVector(new GeoPoint(Arc.X, Arc.Y, Arc.Z), pt);
            double dpStart = startRadius.Dot(pointRadius);
            double dpPerp = perpLn.Dot(pointRadius);

            double angle = 0.0;

            double absAngle = Math.Acos(Math.Abs(dpStart < -1 ? -1 : dpStart > 1 ? 1 : dpStart));

            // Take a counter-clockwise arc and a point at 135 degrees. It gives dpStart = -0.707
            // and dpPerp = 0.707, so absAngle = pi/4 and the second branch returns 3pi/4. For a
            // clockwise arc the same point returns 5pi/4.
            if (dpStart >= 0 && dpPerp >= 0)
                angle = _ccw ? absAngle : 2.0 * Math.PI - absAngle;
            else if (dpStart < 0 && dpPerp >= 0)
                angle = _ccw ? Math.PI - absAngle : Math.PI + absAngle;
            else if (dpStart < 0 && dpPerp < 0)
                angle = _ccw ? Math.PI + absAngle : Math.PI - absAngle;
            else
                angle = _ccw ? 2.0 * Math.PI - absAngle : absAngle;
            return angle;
        }

        /// <summary>
        /// Replaces the circle and copies the start and end coordinates into the existing point
        /// objects. Later changes to the caller's start or end points do not reach this arc.
        /// </summary>
        public void SetArc(double x, double y, double z, double i, double j, double k, double r, GeoPoint start, GeoPoint end, bool ccw)
        {
            GeoCircle arc = new GeoCircle();
            arc.XYZIJKR(x, y, z, i, j, k, r);
            this.MathObject = arc;
            _startPt.XYZ(start.X, start.Y, start.Z);
            _endPt.XYZ(end.X, end.Y, end.Z);
            _ccw = ccw;
        }

        internal override GdtFeature CreateRevolveFeature(GdtSketchLine revolveAxis, GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            int inCtr = 0;
            double halfRotAngle = CalculateRotationAngle(_endPt) / 2.0;
            GeoUnitVector BisectLine = (new GeoUnitVector(new GeoPoint(Arc.X, Arc.Y, Arc.Z), _startPt)).RotateAbout(plnnormal, (_ccw ? halfRotAngle : -halfRotAngle));
            GeoLine directedLine = new GeoLine();
            directedLine.XYZIJK(Arc.X + BisectLine.I * Arc.R, Arc.Y + BisectLine.J * Arc.R, Arc.Z + BisectLine.K * Arc.R, BisectLine.I, BisectLine.J, BisectLine.K);
            foreach (GdtSketchObject fea in loop)
            {
                if (!fea.Equals(this))
                    inCtr += fea.DirectedLineIntersections(directedLine);
            }

            // The distance from the centre to the revolve axis separates the sphere case (centre
            // on the axis) from the other cases.
            double distance = revolveAxis.Line.Distance(new GeoPoint(Arc.X, Arc.Y, Arc.Z));

            // An arc off the axis sweeping at most a quarter turn becomes a fillet, for example a
            // 60 degree arc with its centre 10 from the axis. A centre on the axis gives a sphere
            // whatever the sweep. A wider arc off the axis falls through to a generic surface.
            if (CalculateRotationAngle(_endPt) <= ((Math.PI / 2.0)) && distance >= GdtSketchToleranceSchemes.Epsilon) //create a simple fillet feature
            {
                GdtFillet feature = new GdtFillet();

                feature.Name = Id.ToString();
                feature.Tag = Id;

                feature.Radius = Arc.R;

                if ((((inCtr % 2) == 0) && isOuterLoop) || (((inCtr % 2) == 1) && !isOuterLoop))
                    feature.IsInner = false;
                else
                    feature.IsInner = true;

                Feature = feature;
            }
            else if (distance < GdtSketchToleranceSchemes.Epsilon) //create a simple sphere feature.
            {
                GdtSphere feature = new GdtSphere();
                feature.Name = Id.ToString();
                feature.Tag = Id;
                GeoSphere sph = new GeoSphere();
                sph.XYZR(Arc.X, Arc.Y, Arc.Z, Arc.R);
                if ((((inCtr % 2) == 0) && isOuterLoop) || (((inCtr % 2) == 1) && !isOuterLoop))
                    feature.IsInner = false;
                else
                    feature.IsInner = true;
                feature.SetNomSphere(sph);
                Feature = feature;
            }
            else //create surface
            {
                // The surface case sets only the name and tag; it assigns no nominal geometry and
                // no inner flag.
                GdtSurface feature = new GdtSurface();
                feature.Name = Id.ToString();
                feature.Tag = Id;
                Feature = feature;
            }
            return Feature;
        }
    }
}
