/*
 * Holds one basic dimension: the feature being dimensioned, the datum feature it is measured from,
 * two end points, a measuring direction, the value and its kind. Values are stored as given, with
 * no checks and no derived state. The full constructor sets all seven, and every property except
 * DimensionType can be changed afterwards.
 */
using System;
using System.Runtime.InteropServices;

using MidaVex.Geometry;
using MidaVex.GdtAnalysis;

namespace MidaVex.GenerativeToleranceSchemes
{
    // simple container class to hold data representing a basic dimension
	[Guid("360C264D-0A24-4CD8-8B80-31844B85E0EF")]
	public class GdtBasicDimension
	{
        public enum BasicDimensionType
        {
            Linear,
            Angle,
            Polar,
            Radius,
            Diameter,
            MinorDiameter
        }

        private GdtFeature _feature;
        private GdtFeature _datumFeature;
        private GeoPoint _fromPoint;
        private GeoPoint _toPoint;
        /// <summary>
        /// Stored as given; nothing here checks that it is unit length or relates it to FromPoint
        /// and ToPoint.
        /// </summary>
        private GeoUnitVector _direction;
        /// <summary>
        /// Starts at -1, which BasicDimension returns until a value is set through the full
        /// constructor or the setter.
        /// </summary>
        private double _dimension = -1;
        /// <summary>
        /// With the parameterless constructor this keeps the enum default, Linear. DimensionType
        /// has no setter, so it cannot be changed afterwards.
        /// </summary>
        private BasicDimensionType _type;

		public GdtBasicDimension()
		{}

		public GdtBasicDimension(GdtFeature feat, GdtFeature datum, GeoPoint from, GeoPoint to, GeoUnitVector direction, double dimension, BasicDimensionType type )
        {
            _feature = feat;
            _datumFeature = datum;
            _fromPoint = from;
            _toPoint = to;
            _direction = direction;
            _dimension = dimension;
            _type = type;
        }

        public GdtFeature Feature
        {
            set
            {
                _feature = value;
            }
            get
            {
                return _feature;
            }
        }

        public GdtFeature DatumFeature
        {
            set
            {
                _datumFeature = value;
            }
            get
            {
                return _datumFeature;
            }
        }

        public GeoPoint FromPoint
        {
            set
            {
                _fromPoint = value;
            }
            get
            {
                return _fromPoint;
            }
        }

        public GeoPoint ToPoint
        {
            set
            {
                _toPoint = value;
            }
            get
            {
                return _toPoint;
            }
        }

        public GeoUnitVector Direction
        {
            set
            {
                _direction = value;
            }
            get
            {
                return _direction;
            }
        }

        public double BasicDimension
        {
            set
            {
                _dimension = value;
            }
            get
            {
                return _dimension;
            }
        }

        /// <summary>
        /// Read-only; the kind is fixed by whichever constructor built the object.
        /// </summary>
        public BasicDimensionType DimensionType
        {
            get
            {
                return _type;
            }
        }
    }
}
