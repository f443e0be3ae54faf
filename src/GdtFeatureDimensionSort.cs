/*
 * Orders cylinder-based features by where their nominal axis point lies along a primary direction,
 * with a secondary direction breaking ties, for sorts that take a non-generic IComparer. Compare
 * takes a point from a simple cylinder or from a cylinder sub-feature of a compound hole, projects
 * each point with GetDistance, and returns -1, 0 or 1 so that smaller projections sort first. The
 * two directions are shared state, set through the constructor or properties, and should be set
 * before a sort runs.
 */
namespace MidaVex.GenerativeToleranceSchemes
{
    using MidaVex.GdtAnalysis;
    using MidaVex.Geometry;
    using System.Collections;
    using System.Runtime.InteropServices;

    [GuidAttribute("4826F084-15A6-4FC4-9248-C14762E4D7A8")]
    public class GdtFeatureDimensionSort : IComparer
    {
        private GeoVector _direction = new GeoVector();
        private GeoVector _secondaryDirection = new GeoVector();

        public GdtFeatureDimensionSort()
        {
        }

        public GdtFeatureDimensionSort(GeoVector direction, GeoVector secondaryDirection)
        {
            _direction = direction;
            _secondaryDirection = secondaryDirection;
        }

        #region -properties-
        public GeoVector Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public GeoVector SecondaryDirection
        {
            get { return _secondaryDirection; }
            set { _secondaryDirection = value; }
        }
        #endregion

        #region IComparer Members

        /// <summary>
        /// An object of neither kind, or a compound hole with no cylinder sub-feature, leaves its
        /// point null; the result is then 0, so it ties with everything. Example: direction (1,0,0)
        /// with points (2,5,0) and (3,0,0) gives 2 &lt; 3, so -1.
        /// </summary>
        public int Compare(object x, object y)
        {
            int compResult = 0;

            GeoPoint pt1 = null;
            if(x is GdtSimpleCylinder)
            {
                GeoCylinder cyl = (x as GdtSimpleCylinder).GetNomCylinder();
                pt1 = new GeoPoint(cyl.X, cyl.Y, cyl.Z);
            }
            else if(x is GdtCompoundHole)       // then it is a some form of hole, e.g., a basic hole ("cylinder plus minus tangent plane")
            {
                GdtAppliedFeatureCollection subFeatures = (x as GdtCompoundHole).GetSubFeatures();
                // The loop does not stop at a match, so with several cylinder sub-features the
                // last one sets the point.
                for(int i = 0; i < subFeatures.Count; i++)
                {
                    if(subFeatures[i].Feature is GdtCylinder)
                    {
                        GeoCylinder cyl = (subFeatures[i].Feature as GdtSimpleCylinder).GetNomCylinder();
                        pt1 = new GeoPoint(cyl.X, cyl.Y, cyl.Z);
                    }
                }
            }

            GeoPoint pt2 = null;
            if(y is GdtSimpleCylinder)
            {
                GeoCylinder cyl = (y as GdtSimpleCylinder).GetNomCylinder();
                pt2 = new GeoPoint(cyl.X, cyl.Y, cyl.Z);
            }
            else if(y is GdtCompoundHole)       // then it is a some form of hole, e.g., a basic hole ("cylinder plus minus tangent plane")
            {
                GdtAppliedFeatureCollection subFeatures = (y as GdtCompoundHole).GetSubFeatures();
                for(int i = 0; i < subFeatures.Count; i++)
                {
                    if(subFeatures[i].Feature is GdtCylinder)
                    {
                        GeoCylinder cyl = (subFeatures[i].Feature as GdtSimpleCylinder).GetNomCylinder();
                        pt2 = new GeoPoint(cyl.X, cyl.Y, cyl.Z);
                    }
                }
            }

            if(pt1 != null && pt2 != null)
            {
                double dist1 = GetDistance(pt1, _direction);
                double dist2 = GetDistance(pt2, _direction);

                if(dist1 < dist2)
                    compResult = -1;
                else if(dist1 > dist2)
                    compResult = 1;
                else    // dist1 == dist2
                {
                    double secondaryDist1 = GetDistance(pt1, _secondaryDirection);
                    double secondaryDist2 = GetDistance(pt2, _secondaryDirection);
                    if(secondaryDist1 < secondaryDist2)
                        compResult = -1;
                    else if(secondaryDist1 > secondaryDist2)
                        compResult = 1;
                    else
                        compResult = 0;
                }
            }

            return compResult;
        }

        #endregion

        /// <summary>
        /// Returns the dot product of the point's position vector with the direction. This is the
        /// signed distance along it only for a unit direction; any other positive length scales
        /// every value alike and keeps the order. Example: point (2,3,0) and direction (0,2,0) give
        /// 6.
        /// </summary>
        private double GetDistance(GeoPoint pt, GeoVector direction)
        {
            GeoVector vecFromOrigin = new GeoVector(new GeoPoint(0.0, 0.0, 0.0), pt);
            return vecFromOrigin.Dot(direction);
        }
    }
}
