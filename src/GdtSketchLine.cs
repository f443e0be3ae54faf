/*
 * Models a straight sketch segment as a GeoLine holding its start point and direction, plus a
 * separately stored length. On extrusion it becomes a plane whose normal lies in the sketch plane,
 * perpendicular to the segment. On revolution, the angle to the axis picks a plane, a cylinder or
 * a cone. Inner versus outer comes from a ray cast from the segment's midpoint: the crossings that
 * the other loop members report through DirectedLineIntersections are summed, and their parity is
 * tested, as for arcs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Runtime.InteropServices;

namespace MidaVex.GenerativeToleranceSchemes
{
    [Guid("64222818-0C9F-4B09-9ADA-CC1DE4A7D793")]
    public class GdtSketchLine : GdtSketchObject
    {
        /// <summary>
        /// The length from the start point to the end point. Everywhere in this class, the end
        /// point is rebuilt as start + direction × length rather than stored.
        /// </summary>
        private double _lineLength;

        public GdtSketchLine()
        { }

        public GdtSketchLine(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            SetLine(x1, y1, z1, x2, y2, z2);
        }

        public GeoLine Line
        {
            get { return (GeoLine)this.MathObject; }
        }

        public double LineLength
        {
            get { return _lineLength; }
            // Setting LineLength moves the implied end point without touching the GeoLine.
            set { _lineLength = value; }
        }

        public void SetLine(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            GeoLine projLine = new GeoLine();
            // The direction is the raw difference of the end points and the length is its
            // magnitude. For example, (0,0,0) to (3,4,0) gives direction (3,4,0) and length 5.
            GeoVector dv = new GeoVector(x2 - x1, y2 - y1, z2 - z1);
            projLine.XYZIJK(x1, y1, z1, dv.I, dv.J, dv.K);
            _lineLength = dv.Length();
            this.MathObject = projLine;
        }

        internal override void PlanePoints(GeoPointCollection pts)
        {
            // A segment contributes only its two end points, which on their own do not fix a
            // plane.
            pts.Add(new GeoPoint(Line.X, Line.Y, Line.Z));
            pts.Add(new GeoPoint(Line.X + Line.I * _lineLength, Line.Y + Line.J * _lineLength, Line.Z + Line.K * _lineLength));
        }

        internal override GdtFeature CreateExtrudeFeature(GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            int inCtr = 0;
            GeoLine directedLine = new GeoLine();
            // Direction × sketch normal lies in the sketch plane at right angles to the segment.
            // It serves as both the ray direction and the plane normal.
            GeoUnitVector perpVect = new GeoUnitVector(Line.I, Line.J, Line.K).Cross(plnnormal);
            directedLine.XYZIJK(Line.X + Line.I * _lineLength / 2, Line.Y + Line.J * _lineLength / 2, Line.Z + Line.K * _lineLength / 2, perpVect.I, perpVect.J, perpVect.K);

            foreach (GdtSketchObject fea in loop)
            {
                if (!fea.Equals(this))
                    inCtr += fea.DirectedLineIntersections(directedLine);
            }

            GdtPlane feature = new GdtPlane();
            GeoPlane plane = new GeoPlane();
            feature.Name = Id.ToString();
            feature.Tag = Id;

            feature.NomLength = LineLength;
            // The width is fixed at 1, while the length matches the segment.
            feature.NomWidth = 1;
            feature.SetNomLongitude(new GeoUnitVector(Line.I, Line.J, Line.K));
            feature.SetNomOrigin(new GeoPoint(directedLine.X, directedLine.Y, directedLine.Z));

            // Even crossings on an outer loop, or odd crossings on an inner loop, keep perpVect as
            // the plane normal; otherwise the normal is reversed.
            if ((((inCtr % 2) == 0) && isOuterLoop) || (((inCtr % 2) == 1) && !isOuterLoop))
                plane.XYZIJK(directedLine.X, directedLine.Y, directedLine.Z, perpVect.I, perpVect.J, perpVect.K);
            else
                plane.XYZIJK(directedLine.X, directedLine.Y, directedLine.Z, -perpVect.I, -perpVect.J, -perpVect.K);
            feature.SetNomPlane(plane);

            this.Feature = feature;
            return feature;
        }

        /// <summary>
        /// Reports 1 when the ray meets this segment ahead of the ray's origin, and 0 otherwise.
        /// </summary>
        internal override int DirectedLineIntersections(GeoLine directedLine)
        {
            int ctr = 0;
            GeoLine feaLn = new GeoLine();
            feaLn.XYZIJK(Line.X, Line.Y, Line.Z, Line.I, Line.J, Line.K);

            // Intersect works on the lines as infinite lines, so the segment bounds are checked
            // below. A null result counts nothing.
            GeoPoint intersectPt = GeoPoint.Intersect(directedLine, feaLn);
            if (intersectPt != null)
            {
                GeoVector f = new GeoVector(intersectPt.X - directedLine.X, intersectPt.Y - directedLine.Y, intersectPt.Z - directedLine.Z);
                GeoVector lDir = new GeoVector(directedLine.I, directedLine.J, directedLine.K);
                if (f.Dot(lDir) > 0)
                {
                    GeoUnitVector feaVector = new GeoUnitVector(Line.I, Line.J, Line.K);
                    GeoVector f2 = new GeoVector(feaVector.I, feaVector.J, feaVector.K);
                    GeoVector f1 = new GeoVector(intersectPt.X - Line.X, intersectPt.Y - Line.Y, intersectPt.Z - Line.Z);

                    // feaDir is how far along the segment the hit lies. The range (0, length]
                    // excludes the start point and includes the end. So where one segment's end
                    // meets the next one's start, a ray through that joint is counted once, not
                    // twice.
                    double feaDir = f2.Dot(f1);
                    if (feaDir > 0.0 && feaDir <= _lineLength)
                        ctr = 1;
                }
            }
            return ctr;
        }
        internal override GdtFeature CreateRevolveFeature(GdtSketchLine revolveAxis, GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            // dp is the absolute cosine between the segment and the axis. Near 0 means
            // perpendicular, near 1 means parallel, and anything between means slanted.
            double dp = Math.Abs(new GeoUnitVector(revolveAxis.Line.I, revolveAxis.Line.J, revolveAxis.Line.K).Dot(new GeoUnitVector(Line.I, Line.J, Line.K)));
            // A segment square to the axis sweeps out a flat ring face.
            if (dp < GdtSketchToleranceSchemes.Epsilon)//plane argument
            {
                int inCtr = 0;
                GeoLine directedLine = new GeoLine();
                GeoUnitVector perpVect = new GeoUnitVector(Line.I, Line.J, Line.K).Cross(plnnormal);
                directedLine.XYZIJK(Line.X + Line.I * _lineLength / 2, Line.Y + Line.J * _lineLength / 2, Line.Z + Line.K * _lineLength / 2, perpVect.I, perpVect.J, perpVect.K);

                foreach (GdtSketchObject fea in loop)
                {
                    if (!fea.Equals(this))
                        inCtr += fea.DirectedLineIntersections(directedLine);
                }

                GdtPlane feature = new GdtPlane();
                GeoPlane plane = new GeoPlane();
                feature.Name = Id.ToString();
                feature.Tag = Id;
                double distPt1 = revolveAxis.Line.Distance(new GeoPoint(Line.X, Line.Y, Line.Z));
                double distPt2 = revolveAxis.Line.Distance(new GeoPoint(Line.X + Line.I * LineLength, Line.Y + Line.J * LineLength, Line.Z + Line.K * LineLength));

                // The face is sized by the end point farther from the axis. End distances of 2 and
                // 5 give a length and width of 10, the swept diameter.
                feature.NomLength = (distPt1 > distPt2) ? distPt1 * 2.0 : distPt2 * 2.0;
                feature.NomWidth = feature.NomLength;
                feature.SetNomLongitude(new GeoUnitVector(Line.I, Line.J, Line.K));

                plane.XYZIJK(Line.X, Line.Y, Line.Z, perpVect.I, perpVect.J, perpVect.K);
                // The origin is where the axis pierces the plane through the segment's start point
                // with normal perpVect.
                GeoPoint axisPt = GeoPoint.Intersect(revolveAxis.Line, plane);
                feature.SetNomOrigin(axisPt);

                // The plane is rebuilt at the axis point, with the normal sign chosen by parity.
                if ((((inCtr % 2) == 0) && isOuterLoop) || (((inCtr % 2) == 1) && !isOuterLoop))
                    plane.XYZIJK(axisPt.X, axisPt.Y, axisPt.Z, perpVect.I, perpVect.J, perpVect.K);
                else
                    plane.XYZIJK(axisPt.X, axisPt.Y, axisPt.Z, -perpVect.I, -perpVect.J, -perpVect.K);
                feature.SetNomPlane(plane);

                this.Feature = feature;
            }
            else if (1 - dp < GdtSketchToleranceSchemes.Epsilon)//cylinder argument
            {
                int inCtr = 0;
                GeoLine directedLine = new GeoLine();
                // The ray starts at the segment's midpoint and points straight away from the axis,
                // measured from the foot of its perpendicular. A midpoint at (4,1,0) beside an
                // axis along x gives foot (4,0,0) and direction (0,1,0).
                GeoPoint linePt = new GeoPoint(Line.X + Line.I * _lineLength / 2, Line.Y + Line.J * _lineLength / 2, Line.Z + Line.K * _lineLength / 2);
                GeoPoint axisPt = GeoPoint.Project(linePt, revolveAxis.Line);
                directedLine.XYZIJK(linePt.X, linePt.Y, linePt.Z, linePt.X - axisPt.X, linePt.Y - axisPt.Y, linePt.Z - axisPt.Z);

                foreach (GdtSketchObject fea in loop)
                {
                    // The revolve axis is skipped as well as this segment, so the axis line is
                    // never counted as a crossing.
                    if (!fea.Equals(this) && !fea.Equals(revolveAxis))
                        inCtr += fea.DirectedLineIntersections(directedLine);
                }

                GeoCylinder cyl = new GeoCylinder();
                // The radius is the start point's distance to the axis; for a segment parallel to
                // the axis this is its distance everywhere.
                cyl.XYZIJKR(revolveAxis.Line.X, revolveAxis.Line.Y, revolveAxis.Line.Z, revolveAxis.Line.I, revolveAxis.Line.J, revolveAxis.Line.K, revolveAxis.Line.Distance(new GeoPoint(Line.X, Line.Y, Line.Z)));
                // When the cylinder is not valid, no feature is assigned here, and the method
                // returns whatever Feature already held.
                if (cyl.IsValid)
                {
                    GdtCylinder feature = new GdtCylinder();
                    feature.Name = Id.ToString();
                    feature.Tag = Id;
                    if ((((inCtr % 2) == 0) && isOuterLoop) || (((inCtr % 2) == 1) && !isOuterLoop))
                        feature.IsInner = false;
                    else
                        feature.IsInner = true;
                    feature.SetNomCylinder(cyl);
                    Feature = feature;
                }
            }
            else //cone argument
            {
                int inCtr = 0;
                GeoLine directedLine = new GeoLine();
                GeoPoint linePt = new GeoPoint(Line.X + Line.I * _lineLength / 2, Line.Y + Line.J * _lineLength / 2, Line.Z + Line.K * _lineLength / 2);
                GeoPoint axisPt = GeoPoint.Project(linePt, revolveAxis.Line);
                directedLine.XYZIJK(linePt.X, linePt.Y, linePt.Z, linePt.X - axisPt.X, linePt.Y - axisPt.Y, linePt.Z - axisPt.Z);

                foreach (GdtSketchObject fea in loop)
                {
                    if (!fea.Equals(this) && !fea.Equals(revolveAxis))
                        inCtr += fea.DirectedLineIntersections(directedLine);
                }

                GdtCone feature = new GdtCone();
                GeoCone cone = new GeoCone();
                feature.Name = Id.ToString();
                feature.Tag = Id;
                // The cone's vertex is where the segment, extended, meets the axis.
                GeoPoint vertex = GeoPoint.Intersect(revolveAxis.Line, this.Line);
                // The cone runs along the revolve axis. The value passed is twice the angle between
                // the line and the axis, as the cone's full included angle. For example, dp = cos
                // 30 degrees gives 60 degrees.
                cone.XYZIJKA(vertex.X, vertex.Y, vertex.Z, revolveAxis.Line.I, revolveAxis.Line.J, revolveAxis.Line.K, Math.Acos(dp) * 2.0);

                // Same parity rule as the plane and cylinder branches.
                if ((((inCtr % 2) == 0) && isOuterLoop) || (((inCtr % 2) == 1) && !isOuterLoop))
                    feature.IsInner = false;
                else
                    feature.IsInner = true;
                feature.SetNomCone(cone);
                Feature = feature;
            }
            return Feature;
        }
    }
}
