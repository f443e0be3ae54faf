/*
 * Orders GdtFeature objects for IComparer-based sorting by how far each feature's origin lies from
 * a reference origin along a primary axis. Near-ties are broken by the distance along a secondary
 * axis. Compare builds a GdtFeatureAttributes for each feature to get its origin, and GetDistance
 * measures the projected distance. The axes and origin must be set, by constructor or properties,
 * before sorting.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using MidaVex.Geometry;
using MidaVex.GdtAnalysis;

namespace MidaVex.GenerativeToleranceSchemes
{
    // Extended IComparer implementation to allow GdtFeatures to
    // be sorted first by distance away from primary Datum and then
    // for distance away from the secondary datum
	[Guid("1383252A-6EAA-4FDB-806E-7FCCF8C29437")]
    public class GdtBasicDimensionSort : IComparer
    {
        private GeoUnitVector _primaryAxis;
        private GeoUnitVector _secondaryAxis;
        private GeoPoint _origin;
        /// <summary>
        /// Distances closer than this count as equal, in the same units as the coordinates.
        /// </summary>
        private double epsilon = 0.0001;

        public GdtBasicDimensionSort()
        { }

        public GdtBasicDimensionSort( GeoUnitVector primaryAxis, GeoUnitVector secondaryAxis, GeoPoint origin )
        {
            this._primaryAxis = primaryAxis;
            this._secondaryAxis = secondaryAxis;
            this._origin = origin;
        }

        public GeoUnitVector PrimaryAxis
        {
            set
            {
                this._primaryAxis = value;
            }
            get
            {
                return this._primaryAxis;
            }
        }

        public GeoUnitVector SecondaryAxis
        {
            set
            {
                this._secondaryAxis = value;
            }
            get
            {
                return this._secondaryAxis;
            }
        }

        public GeoPoint Origin
        {
            set
            {
                this._origin = value;
            }
            get
            {
                return this._origin;
            }
        }



        public int Compare( object x, object y )
        {
            int result = 0;

            // Equal objects short-circuit to 0 before any attributes are built.
            if ( x.Equals( y ) )
            {
                return 0;
            }

			GdtFeature tempX = x as GdtFeature;
			GdtFeature tempY = y as GdtFeature;

			GdtFeatureAttributes currentAttributesX = new GdtFeatureAttributes(tempX);
			GdtFeatureAttributes currentAttributesY = new GdtFeatureAttributes(tempY);

            double dx = this.GetDistance(currentAttributesX.Origin, _primaryAxis );
            double dy = this.GetDistance(currentAttributesY.Origin, _primaryAxis );
            // For example, primary distances 2.00005 and 2.0 differ by less than epsilon, so the
            // order is decided by the secondary axis instead; if that also ties, 0 is returned.
            if( Math.Abs( dx - dy ) < epsilon )
            {
                double gdx = this.GetDistance( currentAttributesX.Origin, _secondaryAxis );
                double gdy = this.GetDistance( currentAttributesY.Origin, _secondaryAxis );
                if ( Math.Abs( gdx - gdy ) < epsilon )
                {
                    result = 0;
                }
                else if ( gdx < gdy )
                {
                    result = -1;
                }
                else result = 1;

            }
            else if( dx < dy )
            {
                result = -1;
            }
            else result = 1;

            return result;
        }

        /// <summary>
        /// Projects the offset from the stored origin onto direction and drops the sign, so a point
        /// 3 units along the axis and one 3 units behind it both give 3. Example: origin (0,0,0),
        /// point (3,4,0) and direction (1,0,0) give 3.
        /// </summary>
        private double GetDistance( GeoPoint gpt, GeoUnitVector direction )
        {
            GeoVector vec = new GeoVector( this._origin, gpt );
            GeoVector dir = new GeoVector( direction.I, direction.J, direction.K );

            return Math.Abs( vec.Dot( dir ) );
        }

	}
}
