/*
 * Classifies a GdtFeature as an axis, plane, point or circular pattern and pulls a reference
 * origin and a normal from its nominal geometry. For some axis features it also finds top and
 * bottom points where the axis meets the end planes. SetAttributes does all the work and is run by
 * the feature constructor; the getters only read what it stored. A compound hole is handled by
 * running SetAttributes on its first cylinder or cone sub-feature and then widening Top and Bottom
 * from the rest. Fields are only assigned, never cleared, so calling SetAttributes again on the
 * same object keeps any value the new feature does not set.
 */
using System;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GenerativeToleranceSchemes
{
	/// <summary>
	/// Accepts a GdtFeature and extracts attributes (i.e. reference origin, plane/axis normal) that can be used
	/// throughout a gdt scheme for work in or planning of a GDT scheme.
	/// </summary>
	[Guid("808BA388-6755-4D46-9BE4-94AAA8EB8F39")]
	public class GdtFeatureAttributes
    {
        // enumeration of the different feature types
        // Axis and Plane features are really the only types capable of being DatumReferences and
        // should ideally be the only types capable of being sources for datumed dimensions
        // for our purposes, anything that does not fall into these categories (Axes, Planes) can be
        // dimensioned from a point.
        [Guid("9B0762F9-538F-42EA-A3EB-81C28676703E")]
        public enum GdtFeatureType
        {
            // currently supported feature types
            Plane,
            Axis,
            Point,
            CircularPattern,

            // unsupported feature types
            None
        }

        /// <summary>
        /// Reference point: the X, Y, Z of the nominal geometry for most features, the Top point
        /// for a compound hole that has one, and the circle centre for a circular pattern.
        /// </summary>
        private GeoPoint _origin;
        /// <summary>
        /// Top and Bottom are only set where the axis line meets the feature's nominal top and
        /// bottom planes, and only when both planes exist.
        /// </summary>
        private GeoPoint _top;
        private GeoPoint _bottom;

        /// <summary>
        /// The axis direction for axis features and circular patterns, and the normal read from
        /// plane-type features; point features assign none.
        /// </summary>
        private GeoUnitVector _normal;
        /// <summary>
        /// Normals of the top and bottom planes, copied as they are rather than taken from the
        /// axis.
        /// </summary>
        private GeoUnitVector _topVector;
        private GeoUnitVector _bottomVector;

        /// <summary>
        /// On a fresh object this stays None unless SetAttributes sees a feature of one of the
        /// tested classes; a GdtPattern that is not circular also leaves it unchanged.
        /// </summary>
        private GdtFeatureType _type = GdtFeatureType.None;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public GdtFeatureAttributes()
		{}
        /// <summary>
        /// Overloaded Constructor
        /// </summary>
        /// <param name="feat">GdtFeature to extract scheme attributes from</param>
        public GdtFeatureAttributes( GdtFeature feat )
        {
            // The success flag of SetAttributes is discarded; callers that need it must use the
            // default constructor and call SetAttributes themselves.
            SetAttributes( feat );
        }

        public GeoPoint Origin       {
		get{
			return _origin;
        }}


        public GeoPoint Top		{
		get{
			return _top;
        }}

        public GeoPoint Bottom		{
		get{
			return _bottom;
        }}


        public GeoUnitVector Normal       {
		get{
			return _normal;
        }}


        public GeoUnitVector TopVector		{
		get{
			return _topVector;
        }}


        public GeoUnitVector BottomVector		{
		get{
			return _bottomVector;
        }}


        public GdtFeatureType Type       {
		get{
			return _type;
        }}


		/// <summary>
		/// Accepts a given GdtFeature and extracts attributes (origin, top, bottom and surface normal)
		/// from the feature for later use throughout a GDT scheme.
		/// </summary>
		/// <param name="feat">Feature to extract scheme accessible attributes from.</param>
		/// <returns>True on success. False if the attributes could not be extracted from the feature.</returns>
		/// <seealso cref="GdtFeature">GDT feature refernce on surface normal</seealso>
        public bool SetAttributes( GdtFeature feat )
        {
            // Only set true by a branch that actually read geometry; a null feature or an
            // unhandled class returns false.
            bool result = false;

            if ( feat != null )
            {

                // Classification of geometry to be either a plane or an axis will
                // determine qualification as a datum
                // origin and top/bottom are also important for basic dimensions
                // attributes
                // Axis Origin = 1 point on the cylinder/ellipse's axis
                // Axis Top/Bottom = intersections of the axis with the end planes

                // Plane Origin = the controlling point on the surface
				if (feat is GdtSimpleCylinder || feat is GdtCompoundHole || feat is GdtSimpleClosedSlot || feat is GdtSimpleCone|| feat is GdtSimpleCircle ||feat is GdtCone)
                {
                    // Set before the inner tests, so Type is Axis even when no inner branch
                    // matches, or when a compound hole has no usable sub-feature and result stays
                    // false.
                    _type = GdtFeatureType.Axis;
					
                    if (feat is GdtCylinder )
					{
                        GdtCylinder cyl = feat as GdtCylinder;
                        GeoCylinder geoCyl = cyl.GetNomCylinder();

						_normal = new GeoUnitVector( geoCyl.I, geoCyl.J, geoCyl.K );
						_origin = new GeoPoint( geoCyl.X, geoCyl.Y, geoCyl.Z );
                        // Top and Bottom need both end planes; if either is missing they keep
                        // their previous values.
                        if ( cyl.GetNomTop() != null && cyl.GetNomBottom() != null )
                        {

				            GeoLine line = new GeoLine();
				            // The axis line passes through the cylinder's stored point in its axis
				            // direction; each end plane is intersected with it to give the Top and
				            // Bottom points.
				            line.XYZIJK( geoCyl.X, geoCyl.Y, geoCyl.Z, geoCyl.I, geoCyl.J, geoCyl.K );

						    GeoPlane pln = cyl.GetNomTop();
				            _top = GeoPoint.Intersect( line, pln);
						_topVector = new GeoUnitVector(pln.I, pln.J, pln.K);
						    pln = cyl.GetNomBottom();
				            _bottom = GeoPoint.Intersect( line, pln);
						    _bottomVector = new GeoUnitVector(pln.I, pln.J, pln.K);
                        }
						result = true;
					}
					else if (feat is GdtSimpleCylinder )
					{
						// Simple cylinders, cones and circles give only a normal and an origin;
						// Top and Bottom are not touched.
						GdtSimpleCylinder scyl = feat as GdtSimpleCylinder;
						GeoCylinder geoSCyl = scyl.GetNomCylinder();
							_normal = new GeoUnitVector( geoSCyl.I, geoSCyl.J, geoSCyl.K );
							_origin = new GeoPoint( geoSCyl.X, geoSCyl.Y, geoSCyl.Z );
						result = true;
					}
                    else if ( feat is GdtCompoundHole )
                    {
                        GdtCompoundHole holeFeature = feat as GdtCompoundHole;

                        GdtAppliedFeatureCollection collection = holeFeature.GetSubFeatures();
                        bool first = true;
                        // The first cylinder or cone sub-feature fills every field of this object
                        // through a recursive call; each later one is measured separately and can
                        // only push Top or Bottom further out.
                        for( int i = 0; i < collection.Count; i++ )
                        {
							if( collection[ i ].Feature is GdtCylinder || collection[ i ].Feature is GdtCone )
							{

								if( first )
								{
									// result comes only from this first qualifying sub-feature;
									// later ones failing or succeeding does not change it, and if
									// none qualifies result stays false.
									result = SetAttributes( collection[ i ].Feature );
									first = false;
								}
								else
								{
									GdtFeatureAttributes attr = new GdtFeatureAttributes();
									if( attr.SetAttributes( collection[ i ].Feature ) )
									{
										GeoVector us = new GeoVector( this.Normal.I, this.Normal.J, this.Normal.K );
										GeoVector a = new GeoVector( this.Origin, this.Top );
										GeoVector b = new GeoVector( this.Origin, this.Bottom );
										GeoVector c = new GeoVector( this.Origin, attr.Top );
										GeoVector d = new GeoVector( this.Origin, attr.Bottom );

										// Compares distances along this object's axis from its
										// current origin. With normal (0,0,1), origin (0,0,0),
										// current Top at z=5 and the other sub-feature's Top at
										// z=8, |5| < |8|, so Top and TopVector become the other
										// one's.
										if( System.Math.Abs( us.Dot( a ) ) < System.Math.Abs( us.Dot( c ) ) )
                                {
                                            this._top = attr.Top;
										    this._topVector = attr.TopVector;
                                }

										// Same test for Bottom, independent of the Top test, so
										// Top and Bottom may come from different sub-features.
										if( System.Math.Abs(us.Dot( b )) < System.Math.Abs( us.Dot( d ) ) )
								{
												this._bottom = attr.Bottom;
												this._bottomVector = attr.BottomVector;
								}
							}
						}
					}
					}
					// A compound hole takes its Top as Origin. When its sub-features have no end
					// planes Top stays null, and Origin keeps the first sub-feature's point.
					if( this._top != null )
						this._origin = this._top;
				}
					else if( feat is GdtClosedSlot3D )
				{
						// Closed slots follow the cylinder pattern: normal and origin come from
						// the nominal slot, and Top and Bottom are set only when both end planes
						// exist.
						GdtClosedSlot3D slot = feat as GdtClosedSlot3D;
						GeoClosedSlot geoClosedSlot = slot.GetNomClosedSlot();
						this._normal = new GeoUnitVector( geoClosedSlot.I, geoClosedSlot.J, geoClosedSlot.K );
						this._origin = new GeoPoint( geoClosedSlot.X, geoClosedSlot.Y, geoClosedSlot.Z );

						if( slot.GetNomTop() != null && slot.GetNomBottom() != null )
						{
							GeoLine line = new GeoLine();
							line.XYZIJK( geoClosedSlot.X, geoClosedSlot.Y, geoClosedSlot.Z, geoClosedSlot.I, geoClosedSlot.J, geoClosedSlot.K );

							GeoPlane pln = slot.GetNomTop();
							this._top = GeoPoint.Intersect( line, pln );
							this._topVector = new GeoUnitVector( pln.I, pln.J, pln.K );
							pln = slot.GetNomBottom();
							this._bottom = GeoPoint.Intersect( line, pln );
							this._bottomVector = new GeoUnitVector( pln.I, pln.J, pln.K );
					}
						result = true;
				}
				else if( feat is GdtCompoundClosedSlot3D )
			{
						GdtCompoundClosedSlot3D slot = feat as GdtCompoundClosedSlot3D;
						GeoClosedSlot geoClosedSlot = slot.GetNomClosedSlot();
						this._normal = new GeoUnitVector( geoClosedSlot.I, geoClosedSlot.J, geoClosedSlot.K );
						this._origin = new GeoPoint( geoClosedSlot.X, geoClosedSlot.Y, geoClosedSlot.Z );

						if( slot.GetNomTop() != null && slot.GetNomBottom() != null )
				{
							GeoLine line = new GeoLine();
							line.XYZIJK( geoClosedSlot.X, geoClosedSlot.Y, geoClosedSlot.Z, geoClosedSlot.I, geoClosedSlot.J, geoClosedSlot.K );

							GeoPlane pln = slot.GetNomTop();
							this._top = GeoPoint.Intersect( line, pln );
							this._topVector = new GeoUnitVector( pln.I, pln.J, pln.K );
							pln = slot.GetNomBottom();
							this._bottom = GeoPoint.Intersect( line, pln );
							this._bottomVector = new GeoUnitVector( pln.I, pln.J, pln.K );
				}
						result = true;
					}
				else if( feat is GdtSimpleClosedSlot )
				{
						GdtSimpleClosedSlot slot = feat as GdtSimpleClosedSlot;
						GeoClosedSlot geoClosedSlot = slot.GetNomClosedSlot();
						this._normal = new GeoUnitVector( geoClosedSlot.I, geoClosedSlot.J, geoClosedSlot.K );
						this._origin = new GeoPoint( geoClosedSlot.X, geoClosedSlot.Y, geoClosedSlot.Z );
						result = true;
					}
                    else if ( feat is GdtCone )
					{
                        // Same as the cylinder case, using the cone's axis point and direction.
                        GdtCone cone = feat as GdtCone;
                        GeoCone geoCone = cone.GetNomCone();

						_normal = new GeoUnitVector( geoCone.I, geoCone.J, geoCone.K );
						_origin = new GeoPoint( geoCone.X, geoCone.Y, geoCone.Z );
                        if ( cone.GetNomTop() != null && cone.GetNomBottom() != null )
                        {

				            GeoLine line = new GeoLine();
				            line.XYZIJK( geoCone.X, geoCone.Y, geoCone.Z, geoCone.I, geoCone.J, geoCone.K );

						    GeoPlane pln = cone.GetNomTop();
				            _top = GeoPoint.Intersect( line, pln);
						    _topVector = new GeoUnitVector(pln.I, pln.J, pln.K);
						    pln = cone.GetNomBottom();
				            _bottom = GeoPoint.Intersect( line, pln);
						    _bottomVector = new GeoUnitVector(pln.I, pln.J, pln.K);
                        }
						result = true;
					}
					else if (feat is GdtSimpleCone )
					{
						GdtSimpleCone scone = feat as GdtSimpleCone;
						GeoCone geoSCone = scone.GetNomCone();
							_normal = new GeoUnitVector( geoSCone.I, geoSCone.J, geoSCone.K );
							_origin = new GeoPoint( geoSCone.X, geoSCone.Y, geoSCone.Z );
						result = true;
					}
					else if (feat is GdtSimpleCircle )
					{
						GdtSimpleCircle scon = feat as GdtSimpleCircle;
						GeoCircle geoSCon = scon.GetNomCircle();
							_normal = new GeoUnitVector( geoSCon.I, geoSCon.J, geoSCon.K );
							_origin = new GeoPoint( geoSCon.X, geoSCon.Y, geoSCon.Z );
						result = true;
					}

				}
				else if (feat is GdtOpenSlot || feat is GdtSimplePlane || feat is GdtSimpleNotch || feat is GdtCompoundWidth || feat is GdtCompoundNotch || feat is GdtCompoundWedge )
				{
                    // Plane-type features give only a normal and an origin; none of them sets Top
                    // or Bottom.
                    _type = GdtFeatureType.Plane;

					if (feat is GdtOpenSlot)
					{
						GdtOpenSlot opns = feat as GdtOpenSlot;
						GeoOpenSlot geoOpensl = opns.GetNomOpenSlot();
						_normal = new GeoUnitVector( geoOpensl.I, geoOpensl.J, geoOpensl.K );
						_origin = new GeoPoint( geoOpensl.X, geoOpensl.Y, geoOpensl.Z );
						result = true;
					}
				    else if (feat is GdtCompoundWidth )
					{
						GdtCompoundWidth cwid = feat as GdtCompoundWidth;
						// A compound width is read as open slot geometry, taking its I, J, K and
						// X, Y, Z.
						GeoOpenSlot geoCwid = cwid.GetNomCompoundWidth();
							_normal = new GeoUnitVector( geoCwid.I, geoCwid.J, geoCwid.K );
							_origin = new GeoPoint( geoCwid.X, geoCwid.Y, geoCwid.Z );
						result = true;
					}
					else if (feat is GdtSimplePlane )
					{
						GdtSimplePlane spln = feat as GdtSimplePlane;
						GeoPlane geoSpln = spln.GetNomPlane();
						_normal = new GeoUnitVector( geoSpln.I, geoSpln.J, geoSpln.K );
						_origin = new GeoPoint( geoSpln.X, geoSpln.Y, geoSpln.Z );
						result = true;
					}

					else if (feat is GdtSimpleNotch )
					{
						GdtSimpleNotch notc = feat as GdtSimpleNotch;
						GeoNotch geoNotc = notc.GetNomNotch();
							GeoUnitVector zaxis = new GeoUnitVector( geoNotc.I, geoNotc.J, geoNotc.K );
							GeoUnitVector xaxis = new GeoUnitVector( geoNotc.LongitudeI, geoNotc.LongitudeJ, geoNotc.LongitudeK );
								// The notch normal is not read directly: it is the cross product
								// of the notch's I, J, K axis and its longitude direction, so it
								// is perpendicular to both.
								_normal = zaxis.Cross( xaxis );
							_origin = new GeoPoint( geoNotc.X, geoNotc.Y, geoNotc.Z );
						result = true;
					}
				    else if (feat is GdtCompoundWedge )
					{
						GdtCompoundWedge cwed = feat as GdtCompoundWedge;
						GeoWedge geoCwed = cwed.GetNomCompoundWedge();
							_normal = new GeoUnitVector( geoCwed.I, geoCwed.J, geoCwed.K );
							_origin = new GeoPoint( geoCwed.X, geoCwed.Y, geoCwed.Z );
						result = true;
					}

				}
                else if( feat is GdtSimpleSphere || feat is GdtSimplePoint || feat is GdtTorus )
                {
                    // Point features get an origin only; Normal is not assigned.
                    _type = GdtFeatureType.Point;

                    if( feat is GdtSimpleSphere )
                    {
                        GdtSimpleSphere ssph = feat as GdtSimpleSphere;
                        GeoSphere geoSph = ssph.GetNomSphere();

                        _origin = new GeoPoint( geoSph.X, geoSph.Y, geoSph.Z );
                        result = true;
                    }
                    else if( feat is GdtSimplePoint )
                    {
                        GdtSimplePoint gfPt = feat as GdtSimplePoint;

                        // The nominal point is used as the origin itself, not rebuilt from
                        // coordinates.
                        _origin = gfPt.GetNomPoint();
                        result = true;
                    }
                    // This is a separate if, not part of the else-if chain above, so it is tested
                    // after the sphere and point checks whatever their outcome.
                    if( feat is GdtSimpleTorus )
                    {
                        GdtSimpleTorus tor = feat as GdtSimpleTorus;
                        GeoTorus tp = tor.GetNomTorus();
                        _origin = new GeoPoint( tp.X, tp.Y, tp.Z );
                        result = true;
                    }
                }
                else if( feat is GdtPattern )
                {
                    GdtPattern gpat = feat as GdtPattern;
                    GeoCircle outvalue = new GeoCircle();

                    // outvalue is read only after IsCircularPattern returns true, and it supplies
                    // the circle's centre as origin and its axis as normal. A non-circular pattern
                    // changes nothing and returns false.
                    if( gpat.IsCircularPattern( outvalue ) )
                    {
                        _type = GdtFeatureType.CircularPattern;
                        _origin = new GeoPoint( outvalue.X, outvalue.Y, outvalue.Z );
                        _normal = new GeoUnitVector( outvalue.I, outvalue.J, outvalue.K );
                        result = true;
                    }
                }
            }
            return result;
        }
	}
}
