using System;
using System.Collections;
using MidaVex.Geometry;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;

namespace MidaVex.GenerativeToleranceSchemes
{
	/// <summary>
	/// This is the class that generates Basic Dimensions from Geometric Tolerancing product.
	/// </summary>
	[Guid("192527EE-3F7F-4867-B9DF-E422FE50EC5B")]
	public class GdtBasicDimensionScheme
	{
		private GdtAnnotation _annotation;
		private GdtWithDatums _datums;
		private GeoTransform _datumTransform;
		private BasicDimensionSchemeStatus _status;
		//where the datums apply
		private GdtAppliedDatumCollection _xControl;
		private GdtAppliedDatumCollection _yControl;
		private GdtAppliedDatumCollection _zControl;
		/// <summary>
		/// Indexed primary, secondary, tertiary. Set to true when that datum tier was found to
		/// control at least one of the X, Y or Z directions.
		/// </summary>
		private bool[] _datumControlsLocation = new bool[3]; // primary secondary tertiary 
		//datum arrays
		private GdtAppliedDatumCollection _prims;
		private GdtAppliedDatumCollection _secs;
		private GdtAppliedDatumCollection _terts;
		// the resulting dimensions
		private GdtBasicDimensionCollection _basicDimensions = new GdtBasicDimensionCollection();
		// other variables
		private GeoPoint _drfOrigin = new GeoPoint();
		private GeoUnitVector _drfX = new GeoUnitVector();
		private GeoUnitVector _drfY = new GeoUnitVector();
		private GeoUnitVector _drfZ = new GeoUnitVector();
		private bool _chainDimensioning = true;
		private bool _dimensionInclinedAxisEndPoints = false;
		/// <summary>
		/// Cosine of 89 degrees. A |dot| below this means two directions are within 1 degree of
		/// perpendicular.
		/// </summary>
		private double _cos89 = 0.01745240643728351;
		/// <summary>
		/// Cosine of 1 degree. A |dot| above this means two directions are within 1 degree of
		/// parallel.
		/// </summary>
		private double _cos1 = 0.9998476951563913;
		/// <summary>
		/// Tolerance for treating two chain distances as equal.
		/// </summary>
		private double epsilon = 0.0001;
		private GdtBasicDimension.BasicDimensionType _dimType;
		/// <summary>
		/// Set by a polar run, so circular patterns take the axis branch; each call starts with it
		/// off.
		/// </summary>
		private bool _isPolarScheme = false;
		private int _circularPatternMinimumHoles = 5;
		/// <summary>
		/// Constructor
		/// </summary>
		public GdtBasicDimensionScheme() { }

		/// <summary>
		/// Set/Get the status of the scheme.  Should be "Successful" for a successful execution.
		/// Otherwise it provides information on why the scheme failed.
		/// </summary>
		public BasicDimensionSchemeStatus Status
		{ get { return _status; } set { _status = value; } }
		/// <summary>
		/// Get's the resulting dimensions.
		/// </summary>
		public GdtBasicDimensionCollection BasicDimensions
		{ get {  return _basicDimensions; } }
		
		/// <summary>
		/// Whether or not the scheme should have feature based dimensioning (creates additional dimension chains).
		/// </summary>
		public bool ChainDimensioning 
		{ get { return _chainDimensioning; }  set { _chainDimensioning = value; } }

		/// <summary>
		/// Set whether or not to add endpoint dimensions for inclined axis objects.
		/// </summary>
		public bool DimensionInclinedAxisEndPoints { get { return _dimensionInclinedAxisEndPoints; } set { _dimensionInclinedAxisEndPoints = value; } }

		/// <summary>
		/// Set the minimum number of holes in a circular pattern to generate a polar dimensioning scheme.
		/// </summary>
		public int CircularPatternMinimumHoles { get { return _circularPatternMinimumHoles; } set { _circularPatternMinimumHoles = value; } }

		/// <summary>
		/// Wrapper to create the Basic Dimensions from a GdtAnnotation.
		/// </summary>
		/// <param name="annot"></param>
		/// <returns></returns>
		public bool CreateBasicDimensions(GdtAnnotation annot)
		{
			return CreateBasicDimensions(annot, GdtBasicDimension.BasicDimensionType.Linear);
		}
		/// <summary>
		/// This is the function the drives the process that generates the basic dimensions from a Geometric Dimensioning and Tolerancing (GD&amp;T) tolerances.
		/// </summary>
		/// <param name="annot">The tolerance to generate the basic dimensions from.</param>
		/// <param name="type">The requested dimension type.</param>
		/// <returns></returns>
		public bool CreateBasicDimensions(GdtAnnotation annot, GdtBasicDimension.BasicDimensionType type)
		{
			// Every exit path sets _status; ret is false exactly when _status is not Successful,
			// except for angularity and polar failures, which leave ret true.
			bool ret = true;
			_status = BasicDimensionSchemeStatus.Successful;
			_dimType = type;
			_isPolarScheme = false;
			// Results from a previous call are discarded, so the collection only ever holds
			// dimensions for the current annotation.
			_basicDimensions.Clear();
			if (annot != null)
			{
				if (annot.Check())
				{
					if (annot is GdtPosition || annot is GdtCompositePosition)
					{
						//these annotations can be treated the same.  datums are leveled, locations are created on each datum control.
						_annotation = annot;
						if (SetDRF())
						{
							GdtPattern pattern_feature = _annotation.Feature as GdtPattern;
							GeoCircle circle = new GeoCircle();
							// The polar scheme is used only when all four hold: the pattern is
							// circular, polar output was requested and there are enough holes.
							// Otherwise it falls back to linear dimensioning.
							if ((pattern_feature != null)&&
								pattern_feature.IsCircularPattern(circle)&& 
								_dimType == GdtBasicDimension.BasicDimensionType.Polar && 
								pattern_feature.GetSubFeatures().Count >= _circularPatternMinimumHoles)
							{
								PrivateCreateBasicPolarDimensions(pattern_feature);
							}
							else
							{
								PrivateCreateBasicDimensions(_annotation.Feature);
							}
						}
						else
						{
							_status = BasicDimensionSchemeStatus.ToleranceCheckError;
							ret = false;
						}
					}
					else if (annot is GdtAngularity)
					{
						// angularity seems its own animal, also requires pattern scheme
						_annotation = annot;
						GdtAngularity angularity = (GdtAngularity)_annotation;
						_datums = _annotation as GdtWithDatums;
						if (_datums != null)
						{
							// The angularity path never calls SetDRF, so the X/Y/Z controls and
							// DRF vectors are not refreshed here. Only the first datum of the
							// primary and secondary tiers is read later.
							if (_datums.GetPrimaryDatums() != null)
							{
								_prims = _datums.GetPrimaryDatums();
							}
							if (_datums.GetSecondaryDatums() != null)
							{
								_secs = _datums.GetSecondaryDatums();
							}
							if (_datums.GetTertiaryDatums() != null)
							{
								_terts = _datums.GetTertiaryDatums();
							}
							PrivateCreateBasicAngleDimensions(_annotation.Feature, angularity);
						}
					}
					else if (annot is GdtProfile)
					{
						_annotation = annot;
						if (SetDRF())
						{
							if (_annotation.Feature is GdtPattern)
							{
								// Each sub-feature of a profile pattern is dimensioned on its own.
								// Unlike position, no chaining is done.
								GdtAppliedFeatureCollection feats = (_annotation.Feature as GdtPattern).GetSubFeatures();
								for (int i = 0; i < feats.Count; i += 1)
								{
									PrivateCreateBasicDimensions(feats[i].Feature);
								}
							}
							else
							{
								PrivateCreateBasicDimensions(_annotation.Feature);
								// if is a torus there is more that can be found
								if (_annotation.Feature is GdtTorus)
								{
									GdtTorus torus = _annotation.Feature as GdtTorus;
									GeoTorus t = torus.GetNomTorus();
									GeoUnitVector n = new GeoUnitVector(t.I, t.J, t.K);
									GeoPoint center = new GeoPoint(t.X, t.Y, t.Z);
									//create diameter dimension
									_basicDimensions.Add(new GdtBasicDimension(torus, null, null, center, n, t.MajorR * 2, GdtBasicDimension.BasicDimensionType.Diameter));
									//create base of major diameter
									GeoUnitVector second = n.PerpVector();
									// A point on the major circle, offset from the centre by
									// MajorR along a direction perpendicular to the axis. For
									// example, MajorR = 10 puts it 10 units out, where the minor
									// (tube) diameter 2·MinorR is measured.
									GeoPoint perp = new GeoPoint(center.X + (second.I * t.MajorR), center.Y + (second.J * t.MajorR), center.Z + (second.K * t.MajorR));
									//create diameter dimension
									_basicDimensions.Add(new GdtBasicDimension(torus, null, null, perp, second, t.MinorR * 2, GdtBasicDimension.BasicDimensionType.MinorDiameter));
								}
							}
						}
						else
						{
							_status = BasicDimensionSchemeStatus.ToleranceCheckError;
							ret = false;
						}
					}
					else
					{
						_status = BasicDimensionSchemeStatus.InvalidToleranceType;
						ret = false;
					}
				}
				else
				{
					_status = BasicDimensionSchemeStatus.ToleranceCheckError;
					ret = false;
				}
			}
			else
			{
				_status = BasicDimensionSchemeStatus.NullTolerance;
				ret = false;
			}
			return ret;
		}
		private void PrivateCreateBasicDimensions(GdtFeature feat)
		{
			GdtFeatureAttributes attrs = new GdtFeatureAttributes(feat);
			// Circular patterns take the axis path only after the polar scheme has switched
			// _isPolarScheme on. That dimensions the pattern centre as if it were an axis.
			if (attrs.Type == GdtFeatureAttributes.GdtFeatureType.Axis || (attrs.Type == GdtFeatureAttributes.GdtFeatureType.CircularPattern && _isPolarScheme))
			{
				if ((attrs.Normal != null) && (attrs.Origin != null))
				{
					// if the xcontrol is the axis or plane of the primary bounds, add a dimension
					if (_xControl != null)
					{
						double cos_x = Math.Abs(_drfX.Dot(attrs.Normal));
						// A control direction within 1 degree of perpendicular to the axis is one
						// the axis location can be measured along, so the axis origin is
						// dimensioned.
						if (cos_x < _cos89 )
						{
							AddBasicDimension(feat, attrs.Origin, _xControl, _drfX);
						}
						else if (_dimensionInclinedAxisEndPoints && cos_x < _cos1 && (attrs.Top != null) && (attrs.Bottom != null))
						{
							if (Math.Abs(_drfX.Dot(attrs.TopVector)) < _cos1)
							{
								AddBasicDimension(feat, attrs.Top, _xControl, _drfX);
							}
							if (Math.Abs(_drfX.Dot(attrs.BottomVector)) < _cos1)
							{
								AddBasicDimension(feat, attrs.Bottom, _xControl, _drfX);
							}
						}
					}
					// if the ycontrol is the axis or plane of the primary bounds, add a dimension
					if (_yControl != null)
					{
						double cos_y = Math.Abs(_drfY.Dot(attrs.Normal));
						if (cos_y < _cos89)
						{
							AddBasicDimension(feat, attrs.Origin, _yControl, _drfY);
						}
						else if (_dimensionInclinedAxisEndPoints && cos_y < _cos1 && (attrs.Top != null) && (attrs.Bottom != null))
						{
							if (Math.Abs(_drfY.Dot(attrs.TopVector)) < _cos1)
							{
								AddBasicDimension(feat, attrs.Top, _yControl, _drfY);
							}
							if (Math.Abs(_drfY.Dot(attrs.BottomVector)) < _cos1)
							{
								AddBasicDimension(feat, attrs.Bottom, _yControl, _drfY);
							}
						}
					}
					//if the zcontrol is the axis or plane of the primary bounds, add a dimension
					if (_zControl != null)
					{
						double cos_z = Math.Abs(_drfZ.Dot(attrs.Normal));
						if (cos_z < _cos89)
						{
							AddBasicDimension(feat, attrs.Origin, _zControl, _drfZ);
						}
						else if (_dimensionInclinedAxisEndPoints && cos_z < _cos1 && (attrs.Top != null) && (attrs.Bottom != null))
						{
							if (Math.Abs(_drfZ.Dot(attrs.TopVector)) < _cos1)
							{
								AddBasicDimension(feat, attrs.Top, _zControl, _drfZ);
							}
							if (Math.Abs(_drfZ.Dot(attrs.BottomVector)) < _cos1)
							{
								AddBasicDimension(feat, attrs.Bottom, _zControl, _drfZ);
							}
						}
					}
				}
			}
			else if (attrs.Type == GdtFeatureAttributes.GdtFeatureType.Plane)
			{
				if ((attrs.Normal != null) && (attrs.Origin != null))
				{
					if (_xControl != null)
					{
						// 1 - cos89 ≈ 0.98255, about 10.7 degrees. A plane is dimensioned only
						// along control directions its normal lies within that angle of.
						if (Math.Abs(_drfX.Dot(attrs.Normal)) > (1.0 - _cos89))
						{
							AddBasicDimension(feat, attrs.Origin, _xControl, _drfX);
						}
					}
					if (_yControl != null)
					{
						if (Math.Abs(_drfY.Dot(attrs.Normal)) > (1.0 - _cos89))
						{
							AddBasicDimension(feat, attrs.Origin, _yControl, _drfY);
						}
					}
					if (_zControl != null)
					{
						if (Math.Abs(_drfZ.Dot(attrs.Normal)) > (1.0 - _cos89))
						{
							AddBasicDimension(feat, attrs.Origin, _zControl, _drfZ);
						}
					}
				}
			}
			else if (attrs.Type == GdtFeatureAttributes.GdtFeatureType.Point)
			{
				if (attrs.Origin != null)
				{
					// A point has a location in every direction, so each controlled direction gets
					// a dimension.
					if (_xControl != null)
					{
						AddBasicDimension(feat, attrs.Origin, _xControl, _drfX);
					}
					if (_yControl != null)
					{
						AddBasicDimension(feat, attrs.Origin, _yControl, _drfY);
					}
					if (_zControl != null)
					{
						AddBasicDimension(feat, attrs.Origin, _zControl, _drfZ);
					}
				}
			}
			else
			{
				// block of holes, Group of features.
				// if the tolerance has a pattern hierarchy passed, then we can assume the pattern has been leveled and will control two of the directions
				//		based on the direction of the pattern.  This can be determined from sub-feature axis or center plane.
				//		also dependent on the pattern type: linear, two linear, circular.
				if (feat is GdtPattern)
				{
					GdtPattern pattern_feature = (GdtPattern)feat;
					GdtAppliedFeatureCollection subs = pattern_feature.GetSubFeatures();
					GdtFeature[] pfeats = new GdtFeature[subs.Count];
					GdtPattern.GdtPatternType ptype = pattern_feature.PatternType();
					// Chaining requires every sub-feature normal to be within 1 degree of the
					// first. If any differs, the loop stops early and each sub-feature is
					// dimensioned separately.
					if (_chainDimensioning && (ptype == GdtPattern.GdtPatternType.Circular_Pattern ||
						ptype == GdtPattern.GdtPatternType.Grouped_Pattern ||
						ptype == GdtPattern.GdtPatternType.Linear_Pattern ||
						ptype == GdtPattern.GdtPatternType.Matrix_Pattern))
					{
						bool allsame = true;
						// If the first sub-feature has no normal, nothing at all is generated for
						// the pattern, because of the return below.
						GeoUnitVector n1 = (new GdtFeatureAttributes(subs[0].Feature)).Normal;
						if (n1 != null)
						{
							for (int i = 0; allsame && i < subs.Count; i += 1)
							{
								pfeats[i] = subs[i].Feature;
								GeoUnitVector n2 = (new GdtFeatureAttributes(subs[i].Feature)).Normal;
								allsame = (Math.Abs(n1.Dot(n2)) < _cos1) ? false : allsame;
							}
							if (allsame)
							{
								//they are all in the same direction, so chain dimensions
								//if the normal of the chains are parallel to x or y, the datum applies to the control
								// otherwise random positions can be used
								if (Math.Abs(_drfZ.Dot(n1)) > _cos1)
								{
									PrivateCreateChainDimensions(_xControl, pfeats, _drfX, _drfY);
									PrivateCreateChainDimensions(_yControl, pfeats, _drfY, _drfX);
								}
								else if (Math.Abs(_drfX.Dot(n1)) > _cos1)
								{
									PrivateCreateChainDimensions(_yControl, pfeats, _drfY, _drfZ);
									PrivateCreateChainDimensions(_zControl, pfeats, _drfZ, _drfY);
								}
								else if (Math.Abs(_drfY.Dot(n1)) > _cos1)
								{
									PrivateCreateChainDimensions(_xControl, pfeats, _drfX, _drfZ);
									PrivateCreateChainDimensions(_zControl, pfeats, _drfZ, _drfX);
								}
								else
								{
									// Normal oblique to the DRF: two in-plane directions are built
									// from Z, and chains are made without datum anchors.
									GeoUnitVector v1 = n1.Cross(_drfZ);
									GeoUnitVector v2 = n1.Cross(v1);
									PrivateCreateChainDimensions(null, pfeats, v1, v2);
									PrivateCreateChainDimensions(null, pfeats, v2, v1);
								}
							}
							else
							{
								for (int i = 0; i < subs.Count; i += 1)
								{
									PrivateCreateBasicDimensions(subs[i].Feature);
								}
							}
						}
						return;
					}
					else if (_chainDimensioning && (ptype == GdtPattern.GdtPatternType.Polar_Pattern ||
								ptype == GdtPattern.GdtPatternType.Unequally_Spaced_Polar_Pattern ||
								ptype == GdtPattern.GdtPatternType.Spherical_Pattern ||
								ptype == GdtPattern.GdtPatternType.Circular_Surface_Pattern))
					{
						//	Polar, Unequally_Spaced_Polar, Spherical, and Circular_Surface should control one direction, two remaining should control the pattern center
						bool allsame = true;
						GeoUnitVector n1 = (new GdtFeatureAttributes(subs[0].Feature)).Normal;
						if (n1 != null)
						{
							for (int i = 0; allsame && i < subs.Count; i += 1)
							{
								pfeats[i] = subs[i].Feature;
								GeoUnitVector n2 = (new GdtFeatureAttributes(subs[i].Feature)).Normal;
								allsame = (Math.Abs(n1.Dot(n2)) < _cos1) ? false : allsame;
							}
							if (allsame)
							{
								//they are all in the same direction, so chain dimensions
								//if the normal of the chains are parallel to x or y, the datum applies to the control
								// otherwise random positions can be used
								if (Math.Abs(_drfZ.Dot(n1)) > _cos1)
								{
									PrivateCreateChainDimensions(_zControl, pfeats, _drfZ, _drfX);
								}
								else if (Math.Abs(_drfX.Dot(n1)) > _cos1)
								{
									PrivateCreateChainDimensions(_xControl, pfeats, _drfX, _drfY);
								}
								else if (Math.Abs(_drfY.Dot(n1)) > _cos1)
								{
									PrivateCreateChainDimensions(_yControl, pfeats, _drfY, _drfX);
								}
								else
								{
									// pattern is at a random angle to DRF, so create dimensions with random vectors approximated to the DRF
									PrivateCreateChainDimensions(null, pfeats, n1, _drfZ);
								}
							}
							else
							{
								for (int i = 0; i < subs.Count; i += 1)
								{
									PrivateCreateBasicDimensions(subs[i].Feature);
								}
							}
						}
						return;
					}
					// Pattern types not handled above, or any pattern with chaining off, are
					// dimensioned feature by feature.
					for (int i = 0; i < subs.Count; i += 1)
					{
						PrivateCreateBasicDimensions(subs[i].Feature);
					}
				}
			}
		}
		private void PrivateCreateChainDimensions(GdtAppliedDatumCollection colDatums, GdtFeature[] pfeats, GeoUnitVector dir1, GeoUnitVector dir2)
		{
			// The sort orders features along dir1, with dir2 as secondary, relative to the DRF
			// origin. The chain logic below relies on this order and reorders the caller's array
			// in place.
			IComparer c = new GdtBasicDimensionSort(dir1, dir2, _drfOrigin);
			Array.Sort(pfeats, c);
			//create a dimension chain starting at the drfOrigin to each unique dimension.  Can be a little tricky to find unique distances.
			if (colDatums != null)
			{
				//the dimension chain from the drfOrigin to the first point
				GdtFeatureAttributes attr = new GdtFeatureAttributes(pfeats[0]);
				AddBasicDimension(pfeats[0], attr.Origin, colDatums, dir1);
				double first_dim = GetDimension(_drfOrigin, pfeats[0], dir1);
				for (int i = 1; i < pfeats.Length; i += 1)
				{
					double second_dim = GetDimension(_drfOrigin, pfeats[i], dir1);
					if (Math.Abs(first_dim - second_dim) < epsilon)
					{
						AddBasicDimension(pfeats[i], new GdtFeatureAttributes(pfeats[i]).Origin, colDatums, dir1);
					}
					else
					{
						// Forces the loop to end once the first differing distance is found.
						i = pfeats.Length;
					}
				}
			}
			// first marks the current chain base. When a feature lies more than epsilon beyond it,
			// every later feature at that same offset is dimensioned from the base, and the base
			// moves to that feature. For example, positions 0, 10, 10, 20 give 0→10 twice, then
			// 10→20.
			int first = 0;
			for (int i = 0; i < pfeats.Length; i += 1)
			{
				double dim = GetDimension(pfeats[first], pfeats[i], dir1);
				if (dim > epsilon)
				{
					for (int j = i; j < pfeats.Length; j += 1)
					{
						double dim2 = GetDimension(pfeats[first], pfeats[j], dir1);
						if (Math.Abs(dim2 - dim) < epsilon)
						{
							GdtFeatureAttributes attr1 = new GdtFeatureAttributes(pfeats[first]);
							GdtFeatureAttributes attr2 = new GdtFeatureAttributes(pfeats[j]);
							GdtBasicDimension dimension = new GdtBasicDimension(pfeats[j], pfeats[first], attr1.Origin,
								attr2.Origin, dir1, dim2, GdtBasicDimension.BasicDimensionType.Linear);
							_basicDimensions.Add(dimension);
						}
					}
					first = i;
				}
			}
		}
		private void PrivateCreateBasicAngleDimensions(GdtFeature feat, GdtAngularity ang)
		{
			if (feat is GdtSimpleCylinder || feat is GdtSimplePlane || feat is GdtSimpleClosedSlot || feat is GdtSimpleCone)
			{
				GdtFeatureAttributes attr = new GdtFeatureAttributes(feat);
				GeoUnitVector tol_normal = attr.Normal;
				// first check if the ZoneType
				GeoUnitVector UnitVector1 = new GeoUnitVector();
				GeoUnitVector UnitVector2 = new GeoUnitVector();
				if (attr.Type == GdtFeatureAttributes.GdtFeatureType.Axis && (ang.ZoneType == GdtAngularity.GdtOrientationZoneType.Planar))
				{
					GeoVector v = ang.GetResolvedPlanarZoneVector();
					GeoUnitVector v1vector = new GeoUnitVector(v.I, v.J, v.K);
					//find the axis projected onto v1vector
					tol_normal = (v1vector.Cross(tol_normal).Cross(v1vector));
				}
				if ((_prims != null) && (_prims.Count >= 1))
				{
					GdtFeature prim = _prims[0].Datum.Feature;
					GdtFeatureAttributes prim_attr = new GdtFeatureAttributes(prim);
					// The cross product of the feature and datum normals is the hinge direction
					// the angle is measured about. It is stored as the dimension's direction.
					UnitVector1 = (attr.Normal.Cross(prim_attr.Normal));
					// A plane is represented by an in-plane line perpendicular to the hinge; an
					// axis uses its own direction. Both legs of the angle then lie in the same
					// measuring plane.
					GeoUnitVector n1 = (prim_attr.Type == GdtFeatureAttributes.GdtFeatureType.Plane) ? prim_attr.Normal.Cross(UnitVector1) : prim_attr.Normal;
					tol_normal = (attr.Type == GdtFeatureAttributes.GdtFeatureType.Plane) ? attr.Normal.Cross(UnitVector1) : tol_normal;
					double cosine = Math.Abs(n1.Dot(tol_normal));
					// Only angles from about 10.7 to 89 degrees are dimensioned. Near-parallel and
					// near-perpendicular relations are implied basics and get no angle.
					if (cosine > _cos89 && cosine < (1.0 - _cos89))
					{
						double rad = Math.Acos(cosine);
						GdtBasicDimension dimension = new GdtBasicDimension(feat, prim, attr.Origin, prim_attr.Origin, UnitVector1, rad, GdtBasicDimension.BasicDimensionType.Angle);
						_basicDimensions.Add(dimension);
					}
				}
				if ((_secs != null) && (_secs.Count >= 1))
				{
					GdtFeature sec = _secs[0].Datum.Feature;
					GdtFeatureAttributes sec_attr = new GdtFeatureAttributes(sec);
					UnitVector2 = (attr.Normal.Cross(sec_attr.Normal));
					// The secondary angle is skipped when its hinge is within about 10.7 degrees
					// of the primary hinge, since it would repeat the same view.
					if (Math.Abs(UnitVector2.Dot(UnitVector1)) < (1.0 - _cos89))
					{
						GeoUnitVector n1 = (sec_attr.Type == GdtFeatureAttributes.GdtFeatureType.Plane) ? sec_attr.Normal.Cross(UnitVector2) : sec_attr.Normal;
						tol_normal = (attr.Type == GdtFeatureAttributes.GdtFeatureType.Plane) ? attr.Normal.Cross(UnitVector2) : tol_normal;

						double cosine = Math.Abs(n1.Dot(tol_normal));
						if (cosine > _cos89 && cosine < 1.0 - _cos89)
						{
							double rad = Math.Acos(cosine);
							GdtBasicDimension dimension = new GdtBasicDimension(feat, sec, attr.Origin, sec_attr.Origin, UnitVector2, rad, GdtBasicDimension.BasicDimensionType.Angle);
							_basicDimensions.Add(dimension);
						}
					}
				}
			}
			else if (feat is GdtPattern)
			{
				GdtPattern pattern = (GdtPattern)feat;
				GdtAppliedFeatureCollection subs = pattern.GetSubFeatures();
				for (int i = 0; i < subs.Count; i += 1)
				{
					PrivateCreateBasicAngleDimensions(subs[i].Feature, ang);
				}
			}
		}
		private void PrivateCreateBasicPolarDimensions(GdtPattern pattern)
		{
			GeoCircle circle = new GeoCircle();
			if (pattern!=null && pattern.IsCircularPattern(circle))
			{
				GdtPatternAngleBetween angle = new GdtPatternAngleBetween();
				angle.Feature = pattern;
				GdtObjectCollection chain1 = new GdtObjectCollection();
				GdtObjectCollection chain2 = new GdtObjectCollection();
				angle.SortChain(chain1, chain2);
				// Angles are only built when the two chains pair up one to one; otherwise the
				// pattern gets no polar dimensions and no status change.
				if (chain1.Count == chain2.Count)
				{
					GeoUnitVector v1vector = new GeoUnitVector(circle.I, circle.J, circle.K);
					//make a plane perpendicular to v1 for angle calculation
					GeoPlane v1plane = new GeoPlane();
					//first vector is normal, second vector is first axis
					v1plane.XYZIJK(circle.X, circle.Y, circle.Z, circle.I, circle.J, circle.K);
					GeoPoint center = new GeoPoint(circle.X, circle.Y, circle.Z);
					//create a loop through the nominals
					for (int i = 0; i < chain2.Count; i += 1)
					{
						GdtFeature f1 = null;
						GeoPoint first_pt = null;
						if (chain1[i] is GdtFeature)
						{
							f1 = chain1[i] as GdtFeature;
							GdtFeatureAttributes attr1 = new GdtFeatureAttributes(f1);
							// Hole origins are projected onto the plane of the bolt circle so both
							// legs lie in that plane.
							first_pt = GeoPoint.Project(attr1.Origin, v1plane);
						}
						GdtFeature f2 = null;
						GeoPoint sec_pt = null;
						if (chain2[i] is GdtFeature)
						{
							f2 = chain2[i] as GdtFeature;
							GdtFeatureAttributes attr2 = new GdtFeatureAttributes(f2);
							sec_pt = GeoPoint.Project(attr2.Origin, v1plane);
						}
						//create first leg of angle
						GeoVector leg1 = new GeoVector(center, first_pt);
						//create second leg of angle
						GeoVector leg2 = new GeoVector(center, sec_pt);
						// The dot product of two radius-length legs divided by R² is the cosine of
						// the included angle. For example, legs at right angles give 0 and an
						// angle of π/2. This relies on the projected points lying on the circle of
						// radius R.
						double angl = Math.Acos(leg1.Dot(leg2) / (circle.R * circle.R));
						GdtBasicDimension dim = new GdtBasicDimension(f2, f1, first_pt, sec_pt, v1vector, angl, GdtBasicDimension.BasicDimensionType.Polar);
						_basicDimensions.Add(dim);
					}
					// Set before the recursive call so the circular pattern is dimensioned through
					// the axis branch for its centre location.
					_isPolarScheme = true;
					PrivateCreateBasicDimensions(pattern);
					GdtBasicDimension dimen = new GdtBasicDimension(pattern, null, null, center, v1vector, circle.R, GdtBasicDimension.BasicDimensionType.Radius);
					_basicDimensions.Add(dimen);
				}
			}
			else
			{
				_status = BasicDimensionSchemeStatus.InvalidFeatureForPolarScheme;
			}
		}
		private bool SetDRF()
		{
			// The datums are applied cumulatively (primary only, plus secondary, plus tertiary)
			// and NominalDOFs is queried each time. A direction belongs to the tier at which its
			// flag first turns false. Only the first three flags are read.
			bool[] primaryDofs = new bool[] { true, true, true, true, true, true };
			bool[] primarySecondaryDofs = new bool[] { true, true, true, true, true, true };
			bool[] allDatumsDofs = new bool[] { true, true, true, true, true, true };
			GeoVector planzonevector = null;
			// The controls of a previous tolerance are dropped; each is set again below only when
			// a datum tier controls that direction.
			_xControl = null;
			_yControl = null;
			_zControl = null;
			if (_annotation is GdtPosition)
			{
				GdtPosition gt = (GdtPosition)_annotation;
				_datumTransform = gt.VerifyNominalDatums();
				_datums = gt;
				if (gt.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
				{
					planzonevector = gt.GetResolvedPlanarZoneVector();
				}
			}
			else if (_annotation is GdtCompositePosition)
			{
				GdtCompositePosition gt = (GdtCompositePosition)_annotation;
				_datumTransform = gt.VerifyNominalDatums();
				_datums = gt;
				if (gt.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
				{
					planzonevector = gt.GetPlanarZoneVector();
				}
			}
			else if (_annotation is GdtProfile)
			{
				GdtProfile gt = (GdtProfile)_annotation;
				_datumTransform = gt.VerifyNominalDatums();
				_datums = gt;
			}
			// VerifyNominalDatums must yield a transform; without it there is no DRF to dimension
			// from.
			if (_datumTransform == null) return false;
			GeoUnitVector planenormal = null;
			GdtFeature f = _annotation.Feature;
			if (f is GdtPattern)
			{
				GdtAppliedFeatureCollection subf = (f as GdtPattern).GetSubFeatures();
				if (subf.Count > 0)
				{
					f = subf[0].Feature;
				}
			}
			// A meaningful planar zone vector, with length over 0.01, is used to drop controls.
			// For planes it is ignored.
			if (planzonevector != null && planzonevector.Length() > 0.01)
			{
				GdtFeatureAttributes attr = new GdtFeatureAttributes(f);
				if (attr.Type != GdtFeatureAttributes.GdtFeatureType.Plane)
				{
					planenormal = new GeoUnitVector(planzonevector.I, planzonevector.J, planzonevector.K);
				}
			}
			else if (f is GdtOpenSlot)
			{
				GdtFeatureAttributes attr = new GdtFeatureAttributes(f);
				planenormal = attr.Normal;
			}
			//determine the prime, sec and tertiary that are defined using local control
			GdtPosition checkpart = new GdtPosition();
			// all datums
			checkpart.SetPrimaryDatums(_datums.GetPrimaryDatums());
			checkpart.SetSecondaryDatums(_datums.GetSecondaryDatums());
			checkpart.SetTertiaryDatums(_datums.GetTertiaryDatums());
			checkpart.NominalDOFs(ref allDatumsDofs[0], ref allDatumsDofs[1], ref allDatumsDofs[2],
				ref allDatumsDofs[3], ref allDatumsDofs[4], ref allDatumsDofs[5]);
			// primary and secondary
			checkpart.SetTertiaryDatums(new GdtAppliedDatumCollection());
			checkpart.NominalDOFs(ref primarySecondaryDofs[0], ref primarySecondaryDofs[1], ref primarySecondaryDofs[2],
				ref primarySecondaryDofs[3], ref primarySecondaryDofs[4], ref primarySecondaryDofs[5]);
			// primary only
			checkpart.SetSecondaryDatums(new GdtAppliedDatumCollection());
			checkpart.NominalDOFs(ref primaryDofs[0], ref primaryDofs[1], ref primaryDofs[2],
				ref primaryDofs[3], ref primaryDofs[4], ref primaryDofs[5]);
			// clear Datums to avoid a crash.
			checkpart.SetPrimaryDatums(new GdtAppliedDatumCollection());
			// we are done with the part
			GdtPart.ReleaseGdtObject(checkpart);
			//look at primary, check if x-axis or y-axis is defined
			if (!primaryDofs[0] || !primaryDofs[1] || !primaryDofs[2])
			{
				_datumControlsLocation[0] = true;
				if (!primaryDofs[0])
				{
					_xControl = _datums.GetPrimaryDatums();
				}
				if (!primaryDofs[1])
				{
					_yControl = _datums.GetPrimaryDatums();
				}
				if (!primaryDofs[2])
				{
					_zControl = _datums.GetPrimaryDatums();
				}
			}
			// A direction is assigned to the secondary tier only if it was free with the primary
			// alone. Later tiers overwrite nothing already set by earlier ones, because of these
			// conditions.
			if ((primaryDofs[0] && !primarySecondaryDofs[0]) ||
				(primaryDofs[1] && !primarySecondaryDofs[1]) ||
				(primaryDofs[2] && !primarySecondaryDofs[2]))
			{
				_datumControlsLocation[1] = true;
				if (primaryDofs[0] && !primarySecondaryDofs[0])
				{
					_xControl = _datums.GetSecondaryDatums();
				}
				if (primaryDofs[1] && !primarySecondaryDofs[1])
				{
					_yControl = _datums.GetSecondaryDatums();
				}
				if (primaryDofs[2] && !primarySecondaryDofs[2])
				{
					_zControl = _datums.GetSecondaryDatums();
				}
			}
			if ((primarySecondaryDofs[0] && !allDatumsDofs[0]) ||
				(primarySecondaryDofs[1] && !allDatumsDofs[1]) ||
				(primarySecondaryDofs[2] && !allDatumsDofs[2]))
			{
				_datumControlsLocation[2] = true;
				if (primarySecondaryDofs[0] && !allDatumsDofs[0])
				{
					_xControl = _datums.GetTertiaryDatums();
				}
				if (primarySecondaryDofs[1] && !allDatumsDofs[1])
				{
					_yControl = _datums.GetTertiaryDatums();
				}
				if (primarySecondaryDofs[2] && !allDatumsDofs[2])
				{
					_zControl = _datums.GetTertiaryDatums();
				}
			}
			// The DRF axes are the unit X/Y/Z vectors carried through the datum transform, and its
			// origin is the transform translation.
			_drfOrigin = new GeoPoint(_datumTransform.X, _datumTransform.Y, _datumTransform.Z);
			_drfX.IJK(1.0, 0.0, 0.0);
			_drfX = _drfX.Transform(_datumTransform);
			_drfY.IJK(0.0, 1.0, 0.0);
			_drfY = _drfY.Transform(_datumTransform);
			_drfZ.IJK(0.0, 0.0, 1.0);
			_drfZ = _drfZ.Transform(_datumTransform);
			if (planenormal != null)
			{
				//the GdtBasicDimensionScheme is not capable if the controls are at an angle that is not identical to the DRF.
				//in this condition we can simply remove the control to force the system to use random points
				if (_xControl != null && Math.Abs(planenormal.Dot(_drfX)) < _cos89)
				{
					_xControl = null;
				}
				if (_yControl != null && Math.Abs(planenormal.Dot(_drfY)) < _cos89)
				{
					_yControl = null;
				}
				if (_zControl != null && Math.Abs(planenormal.Dot(_drfZ)) < _cos89)
				{
					_zControl = null;
				}
			}
			return true;
		}
		private void AddBasicDimension(GdtFeature feat, GeoPoint pt, GdtAppliedDatumCollection datums, GeoUnitVector direction)
		{
			GdtFeature from_feat = null;
			// With no datum feature, dimensions are measured from the DRF origin.
			GeoPoint from_point = _drfOrigin;
			if (datums.Count > 0)
			{
				from_feat = datums[0].Datum.Feature;
			}
			else if (datums.IsUsingCommonDatumGroup)
			{
				if (datums.CommonDatumGroup.Count > 0)
				{
					// Takes the first resolved datum feature of a group. The break leaves only the
					// inner loop, so later groups can overwrite the choice.
					foreach (GdtCommonDatumGroup group in datums.CommonDatumGroup)
					{
						foreach (GdtAppliedDatum adat in group)
						{
							if (adat.Datum != null && adat.Datum.Feature != null)
							{
								from_feat = adat.Datum.Feature;
								break;
							}
						}
					}
				}
			}
			if (from_feat != null)
			{
				from_point = GetFromPoint(from_feat, direction);
			}
			GeoVector posvector = new GeoVector(from_point, pt);
			GeoVector dirvector = new GeoVector(direction.I, direction.J, direction.K);
			// The absolute projection onto the direction makes the dimension unsigned. The sign of
			// the offset is lost.
			double dim = Math.Abs(posvector.Dot(dirvector));
			GdtBasicDimension dimension = new GdtBasicDimension(feat, from_feat, from_point, pt, direction, dim, GdtBasicDimension.BasicDimensionType.Linear);
			_basicDimensions.Add(dimension);
		}
		private GeoPoint GetFromPoint(GdtFeature feat, GeoUnitVector direction)
		{
			GeoPoint returnpoint;
			GdtFeatureAttributes attrs = new GdtFeatureAttributes();
			bool b = attrs.SetAttributes(feat);
			returnpoint = (b) ? attrs.Origin : _drfOrigin;
			if (b)
			{
				if (attrs.Type == GdtFeatureAttributes.GdtFeatureType.Axis)
				{
					// A datum axis only gives a location across its own direction. If its
					// direction is not nearly perpendicular to the axis, the DRF origin is used
					// instead.
					if (Math.Abs(direction.Dot(attrs.Normal)) > _cos89)
					{
						returnpoint = _drfOrigin;
					}
				}
				else if (attrs.Type == GdtFeatureAttributes.GdtFeatureType.Plane)
				{
					// A datum plane only locates along its normal. Directions more than about 10.7
					// degrees off the normal measure from the DRF origin.
					if (Math.Abs(direction.Dot(attrs.Normal)) < (1.0 - _cos89))
					{
						returnpoint = _drfOrigin;
					}
				}
			}
			return returnpoint;
		}
		private double GetDimension(GdtFeature from, GdtFeature to, GeoUnitVector direction)
		{
			GdtFeatureAttributes attr1 = new GdtFeatureAttributes(from);
			GdtFeatureAttributes attr2 = new GdtFeatureAttributes(to);
			GeoVector diffvec = new GeoVector(attr1.Origin, attr2.Origin);
			GeoVector dirvec = new GeoVector(direction.I, direction.J, direction.K);
			return Math.Abs(diffvec.Dot(dirvec));
		}
		private double GetDimension(GeoPoint from, GdtFeature to, GeoUnitVector direction)
		{
			GdtFeatureAttributes attr2 = new GdtFeatureAttributes(to);
			GeoVector diffvec = new GeoVector(from, attr2.Origin);
			GeoVector dirvec = new GeoVector(direction.I, direction.J, direction.K);
			return Math.Abs(diffvec.Dot(dirvec));
		}
	}
}
