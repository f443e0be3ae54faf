using System;
using System.Collections;
using System.Runtime.InteropServices;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;

namespace MidaVex.GenerativeToleranceSchemes
{

	#region Class GdtPatternDimensions
	/// <summary>
	///  Class to create GdtDimension of planes associated with Primary Datum
	/// Reference on which the location of a pattern is controlled, in GdtDistanceBetween Tolerances
	/// </summary>
	[Guid("BD607B33-BB66-4C34-9D44-94B365D3F665")]
	public class GdtPatternDimensions
	{


		#region Enums
		/// <summary>                                    
		///  Status Codes for retreiving patterndimension
		/// </summary>
		[Guid("38A3B25E-7539-4917-B0DE-534EE70F6A00")]
		public enum PatternDimensionsStatus
		{
			Successful=0,
			ToleranceCheckError=1,
			NullTolerance=2,
			InvalidToleranceFeature=3
		} 
		#endregion

		#region Public Constructors
		/// <summary>
		/// Construtor for GdtPatternDimensions.
		/// </summary>
		public GdtPatternDimensions()
		{
		}
		#endregion
	
		#region Private data members
		/// <summary>                                    
		///  To Save Distance Between Tolerance
		/// </summary>
		private GdtDistanceBetween _distb=null;
		/// <summary>                                    
		///  To Save Direction in which distb is applied
		/// </summary>
		private GeoVector _direction=new GeoVector();
		/// <summary>
		/// The individual Dimensions
		/// </summary>
		private GdtPatternDimensionCollection _dimensions=null;
		/// <summary>                                    
		///  To Save Status of Creation
		/// </summary>
		private PatternDimensionsStatus _status;
		/// <summary>                                    
		///  To Save Value outside which two vectors are colinear
		/// </summary>
		private double _epsilon=0.00015230484360876083;
		#endregion
	
		#region Public Properties

		/// <summary>                          
		///  Status Code
		/// </summary>
		public PatternDimensionsStatus Status
		{
			get{return _status;}
			set{_status=value;}
		}

		/// <summary>
		/// Dimensions Collection
		/// </summary>
		public GdtPatternDimensionCollection Dimensions
		{
			get{return _dimensions;}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Create Dimensions of the pattern features measured from the origin feature
		/// </summary>
		public bool CreateDimensions(GdtDistanceBetween distb)
		{
			// _status starts at Successful and is only written again on failure.
			bool success=true;
			_status=PatternDimensionsStatus.Successful;
			// Each call replaces the collection, so dimensions from a previous call are dropped
			// even if this call fails.
			_dimensions=new GdtPatternDimensionCollection();

			if((distb!=null)&&(distb.Check()))
			{
				_distb=distb;

				// The named axis directions take precedence over any direction vector the
				// tolerance may carry. Only when none of them applies is GetDirectionVector
				// consulted.
				if(_distb.Direction==GdtDistanceBetween.GdtDistanceBetweenDirection.gdbTheX)
				{
					_direction.IJK(1,0,0);
				}
				else if(_distb.Direction==GdtDistanceBetween.GdtDistanceBetweenDirection.gdbTheY)
				{
					_direction.IJK(0,1,0);
				}
				else if(_distb.Direction==GdtDistanceBetween.GdtDistanceBetweenDirection.gdbTheZ)
				{
					_direction.IJK(0,0,1);
				}
				else if(_distb.GetDirectionVector()!=null)
				{
					GeoUnitVector glob=distb.GetDirectionVector();
					_direction.IJK(glob.I,glob.J,glob.K);
				}
			
				if(_distb.Feature is GdtPattern)
				{
					// Every sub-feature gets a slot in cyls, so slots for features that are not
					// simple cylinders stay null. Those null slots still go through the sort and
					// through CreateDimension.
					GdtAppliedFeatureCollection features=(_distb.Feature as GdtPattern).GetSubFeatures();
					GdtSimpleCylinder[] cyls=new GdtSimpleCylinder[features.Count];
					GeoVector nominalaxis=null;
					for(int i=0;i<features.Count;i++)
					{
						if(features[i].Feature is GdtSimpleCylinder)
						{
							cyls[i]=(features[i].Feature as GdtSimpleCylinder);

							// The nominal axis is taken from the first cylinder found. It is
							// assumed to stand for the whole pattern and is only used to order the
							// holes.
							if(nominalaxis==null)
							{
								GeoCylinder cyl=cyls[i].GetNomCylinder();
								nominalaxis=new GeoVector(cyl.I,cyl.J,cyl.K);
							}
						}
					}
					// If the pattern has no cylinder at all, nominalaxis stays null and no
					// dimensions are added. The method still returns true in that case.
					if((cyls.Length!=0)&&(nominalaxis!=null))
					{
						// The holes are sorted before dimensioning, so the order of Dimensions
						// follows the comparer's ordering along _direction rather than the
						// pattern's own order.
						System.Collections.IComparer myComparer = new GdtFeatureDimensionSort(_direction,nominalaxis);
						Array.Sort(cyls, myComparer);
						for(int i=0;i<cyls.Length;i++)
						{
							GdtPatternDimension pd=CreateDimension(cyls[i]);
							// CreateDimension returns null for null slots and for holes whose axis
							// runs along _direction. Those holes are skipped, so Dimensions can
							// hold fewer entries than the pattern has holes.
							if(pd!=null)
							{
								_dimensions.Add(pd);
							}
						}
					}
				}
				else
				{
					// Features to be toleranced are invalid					
					_status=PatternDimensionsStatus.InvalidToleranceFeature;
					success=false;
				}
			}
			else
			{
				// Null or InvalidTolerance
				if(distb==null)
				{
					_status=PatternDimensionsStatus.NullTolerance;
				}
				else if(!distb.Check())
				{
					_status=PatternDimensionsStatus.ToleranceCheckError;
				}

				success=false;
			}
			return success;
		}
		
		/// <summary>
		/// Create Dimension of a single feature
		/// </summary>
		private GdtPatternDimension CreateDimension(GdtFeature feat)
		{
			GdtPatternDimension gsd=null;
			if(feat is GdtSimpleCylinder)
			{
				// The normal and origin of both the hole and the origin feature come from
				// GdtFeatureAttributes.
				GdtFeatureAttributes featAttr=new GdtFeatureAttributes(feat);
				GdtFeatureAttributes OrgFeatAttr=new GdtFeatureAttributes(_distb.OriginFeature);
				GeoVector tempdir=new GeoVector(featAttr.Normal.I,featAttr.Normal.J,featAttr.Normal.K);
				// A hole whose axis is parallel or antiparallel to the measuring direction has no
				// useful offset along it, so it gets no dimension. The test uses the absolute dot
				// product, so either sense of the axis counts. For example, with unit vectors a
				// dot of 1 is rejected, while 0.5 passes.
				if(Math.Abs(_direction.Dot(tempdir))<1-_epsilon)
				{
					GeoVector tempVec=new GeoVector(OrgFeatAttr.Origin,featAttr.Origin);
					// The distance is the unsigned projection of the origin-to-hole vector onto
					// _direction. For example, a vector (3,4,0) with direction (1,0,0) gives 3,
					// and (-3,4,0) also gives 3.
					double val=Math.Abs(tempVec.Dot(_direction));
					gsd=new GdtPatternDimension();
					gsd.Feature=feat;
					gsd.Dimension=val;
					gsd.OriginFeature=_distb.OriginFeature;
				}
			}
			return gsd;
		}
		#endregion
	}
	#endregion
}
