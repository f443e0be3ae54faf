using System;
using System.Runtime.InteropServices;

namespace MidaVex.GenerativeToleranceSchemes
{
#region Class GdtToleranceSchemeRules
	/// <summary>                                                                      
	///  This object stores the toleranceScheme Rules, which are to be used          
	/// to create a generative tolerancing scheme
	/// </summary>
	[Guid("38C44042-7045-4683-969E-C3949D938F1E")]
		public class GdtToleranceSchemeRules
	{

		#region Enums
		/// <summary>                                                              
		///  Dimension Types.
		/// </summary>
		[Guid("BB1B86F6-AB13-4B16-AE45-CD47069EA99F")]
		public enum DimensionType
		{
			/// <summary>
			/// Chain presumably dimensions each feature from the previous one, while Baseline
			/// measures all from one origin. Only the enum values 0 and 1 are fixed here.
			/// </summary>
			Chain = 0,
			Baseline = 1
		}
		#endregion

		#region Private data members
		/// <summary>                                                              
		///  This is the position tolerance to assign to a scheme
		/// </summary>
		private double _positionTol=.2;

		/// <summary>                                                              
		///  This is the position Lower Tier tolerance to assign to a composite scheme
		/// </summary>
		private double _positionTolLowerTier=.1;

		/// <summary>                                                              
		///  This is the Surface Profile tolerance to assign to primary datum surface(s)
		/// </summary>
		private double _surfaceProfileLocationTol=.3;
					
		/// <summary>                                                              
		///  This is the Surface Profile tolerance to assign to other datums in a composite scheme
		/// </summary>
		private double _surfaceProfileLocationTolLowerTier=.2;

		/// <summary>                                                              
		///  This is the Runout tolerance to assign to axial features/datum axes a scheme
		/// </summary>
		private double _runoutTol=0.1;
	
		/// <summary>                                                              
		///  This is whether the toleranceScheme is a composite position pattern
		/// </summary>
		private bool _compositePositionPattern=false;

		/// <summary>                                                              
		///  Upper Deviation for the diameter dimension
		/// </summary>
		private double _diameterUpper=.1;

		/// <summary>                                                              
		///  Lower Deviation for the diameter dimension
		/// </summary>
		private double _diameterLower=(-0.1);

		/// <summary>                                    
		///  Whether blockTolerancing for the diameter has to be used
		/// </summary>
		private bool _diameterBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _diameterBlockToleranceDecimalPlaces=0;
	
		/// <summary>                                                              
		///  Upper Deviation for the counterbore dimension
		/// </summary>
		private double _counterboreUpper=.2;

		/// <summary>                                                              
		///  Lower Deviation for the counterbore dimension
		/// </summary>
		private double _counterboreLower=(-0.2);

		/// <summary>                                    
		///  Whether blockTolerancing for the counterbore has to be used
		/// </summary>
		private bool _counterboreBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _counterboreBlockToleranceDecimalPlaces=0;

		/// <summary>                                                              
		///  Upper Deviation for the radius dimension
		/// </summary>		
		private double _radiusUpper=.1;

		/// <summary>                                                              
		///  Lower Deviation for the radius dimension
		/// </summary>
		private double _radiusLower=(-0.1);

		/// <summary>                                    
		///  Whether blockTolerancing for the radius has to be used
		/// </summary>
		private bool _radiusBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _radiusBlockToleranceDecimalPlaces=0;

		/// <summary>                                                              
		///  Upper Deviation for the length dimension
		/// </summary>
		private double _lengthUpper=.3;

		/// <summary>                                                              
		///  Lower Deviation for the length dimension
		/// </summary>
		private double _lengthLower=(-0.3);

		/// <summary>                                    
		///  Whether blockTolerancing for the length has to be used
		/// </summary>
		private bool _lengthBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _lengthBlockToleranceDecimalPlaces=0;

		/// <summary>                                                              
		///  Upper Deviation for the width dimension
		/// </summary>
		private double _widthUpper=.2;

		/// <summary>                                                              
		///  Lower Deviation for the width dimension
		/// </summary>
		private double _widthLower=(-0.2);

		/// <summary>                                    
		///  Whether blockTolerancing for the width has to be used
		/// </summary>
		private bool _widthBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _widthBlockToleranceDecimalPlaces=0;
		
		/// <summary>                                                              
		///  Upper Deviation for the countersink angle dimension
		/// </summary>
		private double _countersinkangleUpper=0.0174532925;

		/// <summary>                                                              
		///  Lower Deviation for the countersink angle dimension
		/// </summary>
		private double _countersinkangleLower=(-0.0174532925);

		/// <summary>                                    
		///  Whether blockTolerancing for the countersink angle has to be used
		/// </summary>
		private bool _countersinkangleBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _countersinkangleBlockToleranceDecimalPlaces=0;

		/// <summary>                                                              
		///  Upper Deviation for the countersink diameter dimension
		/// </summary>
		private double _countersinkdiameterUpper=.2;

		/// <summary>                                                              
		///  Lower Deviation for the countersink diameter dimension
		/// </summary>
		private double _countersinkdiameterLower=(-0.2);

		/// <summary>                                    
		///  Whether blockTolerancing for the Countersink Diameter has to be used
		/// </summary>
		private bool _countersinkdiameterBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _countersinkdiameterBlockToleranceDecimalPlaces=0;
		
		/// <summary>                                                              
		///  Upper Deviation for the cone angle dimension
		/// </summary>
		private double _coneangleUpper=0.0174532925;

		/// <summary>                                                              
		///  Lower Deviation for the cone angle dimension
		/// </summary>
		private double _coneangleLower=(-0.0174532925);

		/// <summary>                                    
		///  Whether blockTolerancing for the cone angle has to be used
		/// </summary>
		private bool _coneangleBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _coneangleBlockToleranceDecimalPlaces=0;

		/// <summary>                                                              
		///  Whether the size callout is to be applied
		/// </summary>
		private bool _applySize=true;

		/// <summary>                                                              
		///  Whether the location callout is to be applied
		/// </summary>
		private bool _applyLocation=true;

		/// <summary>                                                              
		///  Upper Deviation for the distance between dimension
		/// </summary>
		private double _distanceBetweenUpper=.2;

		/// <summary>                                                              
		///  Lower Deviation for the distance between dimension
		/// </summary>
		private double _distanceBetweenLower=(-0.2);

		/// <summary>                                    
		///  Whether blockTolerancing for the distance between has to be used
		/// </summary>
		private bool _distanceBetweenBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _distanceBetweenBlockToleranceDecimalPlaces=0;

		/// <summary>                                                              
		///  Upper Deviation for the depth dimension
		/// </summary>
		private double _depthUpper=.2;

		/// <summary>                                                              
		///  Lower Deviation for the depth dimension
		/// </summary>
		private double _depthLower=(-0.2);

		/// <summary>                                    
		///  Whether blockTolerancing for the depth dimension has to be used
		/// </summary>
		private bool _depthBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _depthBlockToleranceDecimalPlaces=0;

		/// <summary>                                                              
		///  Upper Deviation for the chamfer dimension
		/// </summary>
		private double _chamferUpper=.5;

		/// <summary>                                                              
		///  Lower Deviation for the chamfer dimension
		/// </summary>
		private double _chamferLower=(-0.5);

		/// <summary>                                    
		///  Whether blockTolerancing for the chamfer dimension has to be used
		/// </summary>
		private bool _chamferBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _chamferBlockToleranceDecimalPlaces=0;
		
		/// <summary>                                                              
		///  Upper Deviation for the chamfer angle dimension
		/// </summary>
		private double _chamferAngleUpper=0.0174532925;

		/// <summary>                                                              
		///  Lower Deviation for the chamfer angle dimension
		/// </summary>
		private double _chamferAngleLower=(-0.0174532925);

		/// <summary>                                    
		///  Whether blockTolerancing for the chamfer angle has to be used
		/// </summary>
		private bool _chamferAngleBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _chamferAngleBlockToleranceDecimalPlaces=0;

			/// <summary>                                    
		///  Whether a primary datum is to be deduced
		/// </summary>
		private bool _DeducePrimaryDatum=true;

		/// <summary>                                    
		///  Create plus-minus type location tolerances?
		/// </summary>
		private bool _createPlusMinusForLocation=false;

		/// <summary>                                    
		///  Create constructs for plus-minus type tolerances?
		/// </summary>
		private bool _createConstructsForPlusMinus=false;

		/// <summary>  
		/// Create Simultaneous Tiers for closed slots??
		/// </summary>
		private bool _twoPositionsForClosedSlots;

		/// <summary>                                    
		///  To create composite Profile or not
		/// </summary>
		private bool _compositeProfile=false;

		/// <summary>                                    
		///  Whether MMC is to be given on tolerance feature
		/// </summary>
		private bool _tolFeatureAtMMC=true;

		/// <summary>                                    
		///  Whether MMC is to be given on datums referenced
		/// </summary>
		private bool _datumsReferencedAtMMC=true;

		/// <summary>                                    
		///  Whether cylindricity is to be applied to the primary datum axis feature
		/// </summary>
		private bool _applyCylindricity=false;

		/// <summary>                                    
		///  Value for Primary Tolerance
		/// </summary>
		private double _primaryTolValue=.05;

		/// <summary>                                    
		///  Value for Secondary Tolerance at feature of size
		/// </summary>
		private double _secondaryFOSValue=0.1;

		/// <summary>                                    
		///  Value for Secondary Tolerance at  non feature of size
		/// </summary>
		private double _secondaryNonFOSValue=0.1;

		/// <summary>                                    
		///  Value for Tertiary  Tolerance at feature of size
		/// </summary>
		private double _tertiaryFOSValue=0.15;

		/// <summary>                                    
		///  Value for Tertiary Tolerance at non feature of size
		/// </summary>
		private double _tertiaryNonFOSValue=0.15;

		/// <summary>                                    
		///  Circular Pattern creation required
		/// </summary>
		private bool _circularPattern = false;

		/// <summary>                                    
		///  Minimum number of holes in circular pattern 
		/// </summary>
		private int _circularPatternMinimumHoles = 5;

		/// <summary>                                    
		///  Upper Deviation for the angle between dimension
		/// </summary>
		private double _angleBetweenUpper=0.0174532925;

		/// <summary>                                    
		///  Lower Deviation for the angle between dimension
		/// </summary>
		private double _angleBetweenLower=(-0.0174532925);

		/// <summary>                                    
		///  Whether blockTolerancing for the angle between has to be used
		/// </summary>
		private bool _angleBetweenBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _angleBetweenBlockToleranceDecimalPlaces=0;

		/// <summary>                                    
		/// Dimention Style
		/// </summary>
		private DimensionType _dimensionType = DimensionType.Baseline;

		/// <summary>                                                              
		///  Upper Deviation for the location of the pattern
		/// </summary>
		private double _patternLocatingUpper=.2;

		/// <summary>                                                              
		///  Lower Deviation for the location of the pattern
		/// </summary>
		private double _patternLocatingLower=(-0.2);

		/// <summary>                                    
		///  Whether blockTolerancing for the location of the pattern has to be used
		/// </summary>
		private bool _patternLocatingBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _patternLocatingBlockToleranceDecimalPlaces=0;

		/// <summary>                                                              
		///  Upper Deviation for the location of the pocket
		/// </summary>
		private double _featureLocatingUpper=.2;

		/// <summary>                                                              
		///  Lower Deviation for the location of the pocket
		/// </summary>
		private double _featureLocatingLower=(-0.2);

		/// <summary>                                    
		///  Whether blockTolerancing for the location of the pocket has to be used
		/// </summary>
		private bool _featureLocatingBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _featureLocatingBlockToleranceDecimalPlaces=0;

		/// <summary>                                    
		/// Dimention Style for Pockets and Extrude Tubes
		/// </summary>
		private DimensionType _extrudeDimensionType = DimensionType.Baseline;

		/// <summary>  
		/// Will pattern dimensioning try to determine the origin 
		/// </summary>
		private bool _compositeDistBDetermineOrigin;

		/// <summary>                                    
		///  Create Angle Between for planes also
		/// </summary>
		private bool _createAngleBetweenForPlanes = false;

		/// <summary>                                                              
		///  Upper Deviation for the wedge angle dimension
		/// </summary>
		private double _wedgeAngleUpper=0.0174532925;

		/// <summary>                                                              
		///  Lower Deviation for the wedge angle dimension
		/// </summary>
		private double _wedgeAngleLower=(-0.0174532925);

		/// <summary>                                    
		///  Whether blockTolerancing for the wedge angle has to be used
		/// </summary>
		private bool _wedgeAngleBlockTolerance=false;

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		private int _wedgeAngleBlockToleranceDecimalPlaces=0;

		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="GdtToleranceSchemeRules"/> class.
		/// </summary>
		public GdtToleranceSchemeRules()
		{
		}
		#endregion

		#region Public Properties

		/// <summary>                                                              
		///  Position Tolerance Value
		/// </summary>
		public double PositionTolerance
		{
			// The default is 0.2. With CompositePositionPattern set, PositionToleranceLowerTier
			// (default 0.1) is the lower tier.
			set{_positionTol=value;}
			get{return _positionTol;}
		}

		/// <summary>                                                              
		///  Create plus-minus type location tolerance ??
		/// </summary>
		public bool PlusMinusForLocation
		{
			// The default is false. CreateConstructsForPlusMinus is a separate switch and also
			// defaults to false.
			set{_createPlusMinusForLocation=value;}
			get{return _createPlusMinusForLocation;}
		}

		/// <summary>                                                              
		///  Diameter Dimension Upper
		/// </summary>
		public double DiameterUpper
		{
			// Deviations are stored signed. Upper defaults to +0.1 and DiameterLower to -0.1, so
			// the band is 0.2 wide.
			set{_diameterUpper=value;}
			get{return _diameterUpper;}
		}

		/// <summary>                                                              
		///  Diameter Dimension Lower
		/// </summary>
		public double DiameterLower
		{
			// Lower is stored as a negative offset, not a magnitude. Setting a positive value here
			// would place both limits above nominal.
			set{_diameterLower=value;}
			get{return _diameterLower;}
		}

		/// <summary>                                                              
		///  Block Tolerance Value
		/// </summary>
		public bool DiameterBlockTolerance
		{
			set{ _diameterBlockTolerance=value;}
			get{return _diameterBlockTolerance;}
		}

		/// <summary>                                                              
		///  Block Tolerance Decimal Places to be used
		/// </summary>
		public int DiameterBlockToleranceDecimalPlaces
		{
			// The default is 0. It is presumably read only when DiameterBlockTolerance is true.
			set{ _diameterBlockToleranceDecimalPlaces=value;}
			get{return _diameterBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  Radius Dimension Upper
		/// </summary>
		public double RadiusUpper
		{
			set{_radiusUpper=value;}
			get{return _radiusUpper;}
		}

		/// <summary>                                                              
		///  Radius Dimension Lower
		/// </summary>
		public double RadiusLower
		{
			set{_radiusLower=value;}
			get{return _radiusLower;}
		}

		/// <summary>                                                              
		///  Radius Block Tolerance Value
		/// </summary>
		public bool RadiusBlockTolerance
		{
			set{ _radiusBlockTolerance=value;}
			get{return _radiusBlockTolerance;}
		}

		/// <summary>                                                              
		///  Radius Block Tolerance Decimal Places to be used
		/// </summary>
		public int RadiusBlockToleranceDecimalPlaces
		{
			set{ _radiusBlockToleranceDecimalPlaces=value;}
			get{return _radiusBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  CounterBore Dimension Upper
		/// </summary>
		public double CounterBoreUpper
		{
			set{_counterboreUpper=value;}
			get{return _counterboreUpper;}
		}

		/// <summary>                                                              
		///  CounterBore Dimension Lower
		/// </summary>
		public double CounterBoreLower
		{
			set{_counterboreLower=value;}
			get{return _counterboreLower;}
		}

		/// <summary>                                                              
		///  CounterBore Block Tolerance Value
		/// </summary>
		public bool CounterBoreBlockTolerance
		{
			set{ _counterboreBlockTolerance=value;}
			get{return _counterboreBlockTolerance;}
		}

		/// <summary>                                                              
		///  CounterBore Block Tolerance Decimal Places to be used
		/// </summary>
		public int CounterBoreBlockToleranceDecimalPlaces
		{
			set{ _counterboreBlockToleranceDecimalPlaces=value;}
			get{return _counterboreBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  CounterSinkAngle Dimension Upper
		/// </summary>
		public double CounterSinkAngleUpper
		{
			// Angle deviations use the same default magnitude, 0.0174532925, for countersink,
			// cone, chamfer, angle-between and wedge angles. They are in the same units as the
			// angles they are applied to.
			set{_countersinkangleUpper=value;}
			get{return _countersinkangleUpper;}
		}

		/// <summary>                                                              
		///  CounterSinkAngle Dimension Lower
		/// </summary>
		public double CounterSinkAngleLower
		{
			// The default is the negative of CounterSinkAngleUpper, which gives a symmetric band.
			set{_countersinkangleLower=value;}
			get{return _countersinkangleLower;}
		}

		/// <summary>                                                              
		///  CounterSinkAngle Block Tolerance Value
		/// </summary>
		public bool CounterSinkAngleBlockTolerance
		{
			set{ _countersinkangleBlockTolerance=value;}
			get{return _countersinkangleBlockTolerance;}
		}

		/// <summary>                                                              
		///  CounterSinkAngle Block Tolerance Decimal Places to be used
		/// </summary>
		public int CounterSinkAngleBlockToleranceDecimalPlaces
		{
			set{ _countersinkangleBlockToleranceDecimalPlaces=value;}
			get{return _countersinkangleBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  ConeAngle Dimension Upper
		/// </summary>
		public double ConeAngleUpper
		{
			set{_coneangleUpper=value;}
			get{return _coneangleUpper;}
		}

		/// <summary>                                                              
		///  ConeAngle Dimension Lower
		/// </summary>
		public double ConeAngleLower
		{
			set{_coneangleLower=value;}
			get{return _coneangleLower;}
		}

		/// <summary>                                                              
		///  ConeAngle Block Tolerance Value
		/// </summary>
		public bool ConeAngleBlockTolerance
		{
			set{ _coneangleBlockTolerance=value;}
			get{return _coneangleBlockTolerance;}
		}

		/// <summary>                                                              
		///  ConeAngle Block Tolerance Decimal Places to be used
		/// </summary>
		public int ConeAngleBlockToleranceDecimalPlaces
		{
			set{ _coneangleBlockToleranceDecimalPlaces=value;}
			get{return _coneangleBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  CounterSinkDiameter Dimension Upper
		/// </summary>
		public double CounterSinkDiameterUpper
		{
			set{_countersinkdiameterUpper=value;}
			get{return _countersinkdiameterUpper;}
		}

		/// <summary>                                                              
		///  CounterSinkDiameter Dimension Lower
		/// </summary>
		public double CounterSinkDiameterLower
		{
			set{_countersinkdiameterLower=value;}
			get{return _countersinkdiameterLower;}
		}

		/// <summary>                                                              
		///  CounterSinkDiameter Block Tolerance Value
		/// </summary>
		public bool CounterSinkDiameterBlockTolerance
		{
			set{ _countersinkdiameterBlockTolerance=value;}
			get{return _countersinkdiameterBlockTolerance;}
		}

		/// <summary>                                                              
		///  CounterSinkDiameter Block Tolerance Decimal Places to be used
		/// </summary>
		public int CounterSinkDiameterBlockToleranceDecimalPlaces
		{
			set{ _countersinkdiameterBlockToleranceDecimalPlaces=value;}
			get{return _countersinkdiameterBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  Apply Size or not
		/// </summary>
		public bool ApplySize
		{
			// Both ApplySize and ApplyLocation default to true.
			set{_applySize=value;}
			get{return _applySize;}
		}

		/// <summary>                                                              
		///  Apply Location or not
		/// </summary>
		public bool ApplyLocation
		{
			set{_applyLocation=value;}
			get{return _applyLocation;}
		}

		/// <summary>                                                              
		///  DistanceBetween Dimension Upper
		/// </summary>
		public double DistanceBetweenUpper
		{
			set{_distanceBetweenUpper=value;}
			get{return _distanceBetweenUpper;}
		}

		/// <summary>                                                              
		///  DistanceBetween Dimension Lower
		/// </summary>
		public double DistanceBetweenLower
		{
			set{_distanceBetweenLower=value;}
			get{return _distanceBetweenLower;}
		}

		/// <summary>                                                              
		///  DistanceBetween Block Tolerance Value
		/// </summary>
		public bool DistanceBetweenBlockTolerance
		{
			set{ _distanceBetweenBlockTolerance=value;}
			get{return _distanceBetweenBlockTolerance;}
		}

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		public int DistanceBetweenBlockToleranceDecimalPlaces
		{
			set{ _distanceBetweenBlockToleranceDecimalPlaces=value;}
			get{return _distanceBetweenBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  Depth Dimension Upper
		/// </summary>
		public double DepthUpper
		{
			set{_depthUpper=value;}
			get{return _depthUpper;}
		}

		/// <summary>                                                              
		///  Depth Dimension Lower
		/// </summary>
		public double DepthLower
		{
			set{_depthLower=value;}
			get{return _depthLower;}
		}

		/// <summary>                                                              
		///  Depth Block Tolerance Value
		/// </summary>
		public bool DepthBlockTolerance
		{
			set{ _depthBlockTolerance=value;}
			get{return _depthBlockTolerance;}
		}

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		public int DepthBlockToleranceDecimalPlaces
		{
			set{ _depthBlockToleranceDecimalPlaces=value;}
			get{return _depthBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  Chamfer Dimension Upper
		/// </summary>
		public double ChamferUpper
		{
			// Chamfer has the widest default band of ±0.5.
			set{_chamferUpper=value;}
			get{return _chamferUpper;}
		}

		/// <summary>                                                              
		///  Chamfer Dimension Lower
		/// </summary>
		public double ChamferLower
		{
			set{_chamferLower=value;}
			get{return _chamferLower;}
		}

		/// <summary>                                                              
		///  Chamfer Block Tolerance Value
		/// </summary>
		public bool ChamferBlockTolerance
		{
			set{ _chamferBlockTolerance=value;}
			get{return _chamferBlockTolerance;}
		}

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		public int ChamferBlockToleranceDecimalPlaces
		{
			set{ _chamferBlockToleranceDecimalPlaces=value;}
			get{return _chamferBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  ChamferAngle Dimension Upper
		/// </summary>
		public double ChamferAngleUpper
		{
			set{_chamferAngleUpper=value;}
			get{return _chamferAngleUpper;}
		}

		/// <summary>                                                              
		///  ChamferAngle Dimension Lower
		/// </summary>
		public double ChamferAngleLower
		{
			set{_chamferAngleLower=value;}
			get{return _chamferAngleLower;}
		}

		/// <summary>                                                              
		///  ChamferAngle Block Tolerance Value
		/// </summary>
		public bool ChamferAngleBlockTolerance
		{
			set{ _chamferAngleBlockTolerance=value;}
			get{return _chamferAngleBlockTolerance;}
		}

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		public int ChamferAngleBlockToleranceDecimalPlaces
		{
			set{ _chamferAngleBlockToleranceDecimalPlaces=value;}
			get{return _chamferAngleBlockToleranceDecimalPlaces;}
		}



		/// <summary>                                                              
		///  Length Dimension Upper
		/// </summary>
		public double LengthUpper
		{
			// Length defaults to ±0.3, wider than width at ±0.2.
			set{_lengthUpper=value;}
			get{return _lengthUpper;}
		}

		/// <summary>                                                              
		///  Length Dimension Lower
		/// </summary>
		public double LengthLower
		{
			set{_lengthLower=value;}
			get{return _lengthLower;}
		}

		/// <summary>                                                              
		///  Length Block Tolerance Value
		/// </summary>
		public bool LengthBlockTolerance
		{
			set{ _lengthBlockTolerance=value;}
			get{return _lengthBlockTolerance;}
		}
	
		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		public int LengthBlockToleranceDecimalPlaces
		{
			set{ _lengthBlockToleranceDecimalPlaces=value;}
			get{return _lengthBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  Width Dimension Upper
		/// </summary>
		public double WidthUpper
		{
			set{_widthUpper=value;}
			get{return _widthUpper;}
		}

		/// <summary>                                                              
		///  Width Dimension Lower
		/// </summary>
		public double WidthLower
		{
			set{_widthLower=value;}
			get{return _widthLower;}
		}

		/// <summary>                                                              
		///  Width Block Tolerance Value
		/// </summary>
		public bool WidthBlockTolerance
		{
			set{ _widthBlockTolerance=value;}
			get{return _widthBlockTolerance;}
		}
	
		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		public int WidthBlockToleranceDecimalPlaces
		{
			set{ _widthBlockToleranceDecimalPlaces=value;}
			get{return _widthBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  Surface Profile Location Tolerance of Datum Surfaces
		/// </summary>
		public double SurfaceProfileLocationTolerance
		{
			// Primary datum surfaces default to 0.3. The lower tier in composite schemes defaults
			// to 0.2.
			set{_surfaceProfileLocationTol=value;}
			get{return _surfaceProfileLocationTol;}
		}

		/// <summary>                                                              
		///  Runout Tolerance of Axial Features
		/// </summary>
		public double RunoutTolerance
		{
			set{_runoutTol=value;}
			get{return _runoutTol;}
		}

		/// <summary>                                                              
		///  Surface Profile Location Tolerance of lower tier datum Surfaces in composite schemes
		/// </summary>
		public double SurfaceProfileLocationLowerTierTolerance
		{
			set{_surfaceProfileLocationTolLowerTier=value;}
			get{return _surfaceProfileLocationTolLowerTier;}
		}

		/// <summary>                                                              
		///  Position Tolerance for lower tier in composite schemes
		/// </summary>
		public double PositionToleranceLowerTier
		{
			// For a composite frame the lower tier is expected to be tighter than the upper one.
			// The defaults are 0.1 against 0.2, but no check enforces this.
			set{_positionTolLowerTier=value;}
			get{return _positionTolLowerTier;}
		}

		/// <summary>                                                              
		///  Whether it is a composite position pattern
		/// </summary>
		public bool CompositePositionPattern
		{
			// The default is false. When false, PositionToleranceLowerTier has no evident use in
			// this class.
			set{_compositePositionPattern=value;}
			get{return _compositePositionPattern;}
		}

		/// <summary>                                                              
		///  Whether primary datum is to be deduced
		/// </summary>
		public bool DeducePrimary
		{
			// The default is true.
			set{_DeducePrimaryDatum=value;}
			get{return _DeducePrimaryDatum;}
		}

		/// <summary>                                                              
		/// Whether plus minus type tolerance constructs are required to be created
		/// </summary>
		public bool CreateConstructsForPlusMinus
		{
			set{_createConstructsForPlusMinus=value;}
			get{return _createConstructsForPlusMinus;}
		}

		/// <summary>                                                              
		///  Whether MMC is to be given on tolerance feature
		/// </summary>
		public bool TolFeatureAtMMC
		{
			// The default is true, and DatumsReferencedAtMMC also defaults to true.
			set{_tolFeatureAtMMC=value;}
			get{return _tolFeatureAtMMC;}
		}

		/// <summary>                                                              
		///  Whether MMC is to be given on datums referenced
		/// </summary>
		public bool DatumsReferencedAtMMC
		{
			set{_datumsReferencedAtMMC=value;}
			get{return _datumsReferencedAtMMC;}
		}

		/// <summary>                                                              
		///  Value for Primary Tolerance
		/// </summary>
		public double PrimaryTolValue
		{
			// The datum tolerance defaults are primary 0.05, secondary 0.1 and tertiary 0.15,
			// loosening with each datum. Feature-of-size and non-feature-of-size values start
			// equal.
			set{_primaryTolValue=value;}
			get{return _primaryTolValue;}
		}

		/// <summary>                                                              
		///  Value for Secondary Tolerance at feature of size
		/// </summary>
		public double SecondaryFOSValue
		{
			set{_secondaryFOSValue=value;}
			get{return _secondaryFOSValue;}
		}

		/// <summary>                                                              
		///  Value for Secondary Tolerance at non feature of size
		/// </summary>
		public double SecondaryNonFOSValue
		{
			set{_secondaryNonFOSValue=value;}
			get{return _secondaryNonFOSValue;}
		}

		/// <summary>                                                              
		///  Value for Tertiary Tolerance at feature of size
		/// </summary>
		public double TertiaryFOSValue
		{
			set{_tertiaryFOSValue=value;}
			get{return _tertiaryFOSValue;}
		}

		/// <summary>                                                              
		///  Value for Tertiary Tolerance at non feature of size
		/// </summary>
		public double TertiaryNonFOSValue
		{
			set{_tertiaryNonFOSValue=value;}
			get{return _tertiaryNonFOSValue;}
		}

		/// <summary>                                                              
		///  Whether a composite profile is to be created
		/// </summary>
		public bool CompositeProfile
		{
			set{_compositeProfile=value;}
			get{return _compositeProfile;}
		}

		/// <summary>                                                              
		///  Whether cylindricity is to be applied to the primary datum axis feature
		/// </summary>
		public bool ApplyCylindricity
		{
			// The default is false.
			set{_applyCylindricity=value;}
			get{return _applyCylindricity;}
		}

		/// <summary>                                                              
		/// Dimentioning type for patterns - can be chain/baseline
		/// </summary>
		public DimensionType PatternDimensioningType
		{
			// This style applies to patterns only. Pockets and extrude tubes use the separate
			// _extrudeDimensionType, and both default to Baseline.
			set{_dimensionType=value;}
			get{return _dimensionType;}
		}

		/// <summary>                                                              
		///  Upper Deviation for the location of the pattern
		/// </summary>
		public double PatternLocatingUpper
		{
			// The default is +0.2 with PatternLocatingLower at -0.2. These deviations are separate
			// from the per-hole DistanceBetween deviations.
			set{_patternLocatingUpper=value;}
			get{return _patternLocatingUpper;}
		}

		/// <summary>                                                              
		///  Lower Deviation for the location of the pattern
		/// </summary>
		public double PatternLocatingLower
		{
			set{_patternLocatingLower=value;}
			get{return _patternLocatingLower;}
		}

		/// <summary>                                    
		///  Whether blockTolerancing for the location of the pattern has to be used
		/// </summary>
		public bool PatternLocatingBlockTolerance
		{
			set{ _patternLocatingBlockTolerance=value;}
			get{return _patternLocatingBlockTolerance;}
		}

		/// <summary>                                    
		///  Value of blockTolerance decimal places
		/// </summary>
		public int PatternLocatingBlockToleranceDecimalPlaces
		{
			set{ _patternLocatingBlockToleranceDecimalPlaces=value;}
			get{return _patternLocatingBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  Upper Deviation for the location of the feature
		/// </summary>
		public double FeatureLocatingUpper
		{
			set{_featureLocatingUpper=value;}
			get{return _featureLocatingUpper;}
		}

		/// <summary>                                                              
		///  Lower Deviation for the location of the feature
		/// </summary>
		public double FeatureLocatingLower
		{
			set{_featureLocatingLower=value;}
			get{return _featureLocatingLower;}
		}

		/// <summary>                                    
		///  Whether blockTolerancing for the location of the feature has to be used
		/// </summary>
		public bool FeatureLocatingBlockTolerance
		{
			set{ _featureLocatingBlockTolerance=value;}
			get{return _featureLocatingBlockTolerance;}
		}

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		public int FeatureLocatingToleranceDecimalPlaces
		{
			// The property name omits "Block", but it reads and writes
			// _featureLocatingBlockToleranceDecimalPlaces.
			set{ _featureLocatingBlockToleranceDecimalPlaces=value;}
			get{return _featureLocatingBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                                              
		///  Upper Deviation for the angle between dimension
		/// </summary>
		public double AngleBetweenUpper
		{
			set{_angleBetweenUpper=value;}
			get{return _angleBetweenUpper;}
		}

		/// <summary>                                                              
		///  Lower Deviation for the angle between dimension
		/// </summary>
		public double AngleBetweenLower
		{
			set{_angleBetweenLower=value;}
			get{return _angleBetweenLower;}
		}

		/// <summary>                                    
		///  Whether blockTolerancing for the angle between has to be used
		/// </summary>
		public bool AngleBetweenBlockTolerance
		{
			set{ _angleBetweenBlockTolerance=value;}
			get{return _angleBetweenBlockTolerance;}
		}

		/// <summary>                                    
		///  blockTolerance decimal Places to be used
		/// </summary>
		public int AngleBetweenBlockToleranceDecimalPlaces
		{
			set{ _angleBetweenBlockToleranceDecimalPlaces=value;}
			get{return _angleBetweenBlockToleranceDecimalPlaces;}
		}

		/// <summary>                                    
		/// Circular Pattern creation required
		/// </summary>
		public bool CircularPattern
		{
			set{ _circularPattern=value;}
			get{return _circularPattern;}
		}

		/// <summary>                                                              
		/// Dimentioning type for pockets - can be chain/baseline
		/// </summary>
		public DimensionType PocketDimensioningType
		{
			// This shares _extrudeDimensionType with ExtrudeDimensioningType. Setting either one
			// changes both.
			set{_extrudeDimensionType=value;}
			get{return _extrudeDimensionType;}
		}

		/// <summary>                                                              
		/// Dimentioning type for extrude tubes - can be chain/baseline
		/// </summary>
		public DimensionType ExtrudeDimensioningType
		{
			// This is the same backing field as PocketDimensioningType, so pockets and extrude
			// tubes cannot use different styles.
			set{_extrudeDimensionType=value;}
			get{return _extrudeDimensionType;}
		}
		/// <summary>                                                              
		/// Should the distance bet ween tolerance try to reduce the number 
		/// of references within the composite schemes
		/// </summary>
		public bool CompositeDistBDetermineOrigin
		{
			// The backing field has no initializer, so it defaults to false.
			set{_compositeDistBDetermineOrigin=value;}
			get{return _compositeDistBDetermineOrigin;}
		}

		/// <summary>                                    
		/// Minimum number of holes required in circular pattern
		/// </summary>
		public int CircularPatternMinimumHoles
		{
			// The default is 5. It is presumably read together with CircularPattern, which
			// defaults to false.
			set{ _circularPatternMinimumHoles=value;}
			get{return _circularPatternMinimumHoles;}
		}

		/// <summary>                                    
		///  Create Angle Between for planes also
		/// </summary>
		public bool CreateAngleBetweenForPlanes
		{
			// The default is false, so by default angle-between dimensions are not created for
			// planes.
			get { return _createAngleBetweenForPlanes; }
			set { _createAngleBetweenForPlanes = value; }
		}

		/// <summary>                                                              
		///  Upper Deviation for the wedge angle dimension
		/// </summary>
		public double WedgeAngleUpper
		{
			set{_wedgeAngleUpper=value;}
			get{return _wedgeAngleUpper;}
		}

		/// <summary>                                                              
		///  Lower Deviation for the wedge angle dimension
		/// </summary>
		public double WedgeAngleLower
		{
			set{_wedgeAngleLower=value;}
			get{return _wedgeAngleLower;}
		}

		/// <summary>                                    
		///  Whether blockTolerancing for the wedge angle has to be used
		/// </summary>
		public bool WedgeAngleBlockTolerance
		{
			set{ _wedgeAngleBlockTolerance=value;}
			get{return _wedgeAngleBlockTolerance;}
		}

		/// <summary>                                    
		///  Decimal places to be used for blockTolerance
		/// </summary>
		public int WedgeAngleBlockToleranceDecimalPlaces
		{
			set{ _wedgeAngleBlockToleranceDecimalPlaces=value;}
			get{return _wedgeAngleBlockToleranceDecimalPlaces;}
		}

		/// <summary>  
		/// Create Two simultaneous Tiers for Closed Slots??
		/// </summary>
		public bool TwoPositionsForClosedSlots
		{
			// The backing field has no initializer, so it defaults to false.
			get { return _twoPositionsForClosedSlots; }
			set { _twoPositionsForClosedSlots = value; }
		}
		#endregion
	}
	#endregion
}
