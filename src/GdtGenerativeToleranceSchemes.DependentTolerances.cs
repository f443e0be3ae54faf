/*
 * Adds size, depth and location annotations to the features that are not already controlled
 * through a datum, a pattern, a compound hole, an extrude or a best-fit plane. The features come
 * from the verifier `_spv` as one sorted collection, and a parallel `completed` array records
 * which of them need no new dimensions. The main pass walks the features in sorted order and sets
 * control flags on the features each one depends on, so a flag set early is read when a later
 * feature is reached. Features outside `_featureGroup` are then skipped, extrudes are dimensioned
 * before all remaining features, and each dimensioned feature has its constraint status recomputed
 * straight away.
 */
using System;


using MidaVex.GdtAnalysis;

using MidaVex.Geometry;

using MidaVex.GdtAnalysisSupport;



namespace MidaVex.GenerativeToleranceSchemes

{
	/// <summary>

	/// GDT Generative Tolerancing

	/// </summary>

	public partial class GdtGenerativeToleranceSchemes

	{



/// <summary>
/// Works only through shared state: it reads `_masterPrimary`, `_masterSecondary`,
/// `_masterTertiary`, `_featureGroup` and `_rules`, changes control flags on the verified features,
/// and adds annotations through `CreateDimensions`.
/// </summary>
private void AssignDependentTolerances()

{

// Verification runs before `SortedFeatures` is read, so the collection and its control flags come
// from the current annotations.
_spv.Verify();





// need two collections, one of features that have been assigned tolerances by dependency,

// and one in order of size of features to create and assign tolerances.



GdtVerifiedFeatureCollection sorted = _spv.SortedFeatures;



// `completed[i]` belongs to `sorted[i]`; a true entry keeps that feature out of both dimensioning
// loops at the end.
bool[] completed = new bool[sorted.Count];



for( int ii = 0; ii < sorted.Count; ii++)

{

completed[ii] = false;

}



// A feature used as a primary datum gets no generated dimensions; if it is a pattern, every
// expanded member found in `sorted` is excluded as well. Members not in `sorted` are ignored.
for ( int ii = 0; ii < _masterPrimary.Count; ii++)

{

bool found = false;

for ( int jj=0; !found && jj < sorted.Count; jj++)

{

if (  _masterPrimary[ii].Datum.Feature.Equals(sorted[jj].Feature))

{

completed[jj] = true;

found = true;



if ( _masterPrimary[ii].Datum.Feature is GdtPattern)

{

GdtPattern pattern = _masterPrimary[ii].Datum.Feature as GdtPattern;



GdtFeatureCollection subFtrs = new GdtFeatureCollection();



ExpandPattern( pattern, subFtrs);



for ( int kk=0; kk < subFtrs.Count; kk++)

{

bool subFtrFound = false;

for ( int ll=0; !subFtrFound && ll < sorted.Count; ll++)

{

if ( subFtrs[kk].Equals( sorted[ll].Feature))

{

completed[ll] = true;

subFtrFound= true;

}

}

}

}

}

}

}



// Same exclusion for secondary datum features and their pattern members.
for ( int ii = 0; ii < _masterSecondary.Count; ii++)

{

bool found = false;

for ( int jj=0; !found && jj < sorted.Count; jj++)

{

if (  _masterSecondary[ii].Datum.Feature.Equals(sorted[jj].Feature))

{

completed[jj] = true;

found = true;



if ( _masterSecondary[ii].Datum.Feature is GdtPattern)

{

GdtPattern pattern = _masterSecondary[ii].Datum.Feature as GdtPattern;



GdtFeatureCollection subFtrs = new GdtFeatureCollection();



ExpandPattern( pattern, subFtrs);



for ( int kk=0; kk < subFtrs.Count; kk++)

{

bool subFtrFound = false;

for ( int ll=0; !subFtrFound && ll < sorted.Count; ll++)

{

if ( subFtrs[kk].Equals( sorted[ll].Feature))

{

completed[ll] = true;

subFtrFound= true;

}

}

}

}

}

}

}



// Same exclusion for tertiary datum features and their pattern members.
for ( int ii = 0; ii < _masterTertiary.Count; ii++)

{

bool found = false;

for ( int jj=0; !found && jj < sorted.Count; jj++)

{

if (  _masterTertiary[ii].Datum.Feature.Equals(sorted[jj].Feature))

{

completed[jj] = true;

found = true;



if ( _masterTertiary[ii].Datum.Feature is GdtPattern)

{

GdtPattern pattern = _masterTertiary[ii].Datum.Feature as GdtPattern;



GdtFeatureCollection subFtrs = new GdtFeatureCollection();



ExpandPattern( pattern, subFtrs);



for ( int kk=0; kk < subFtrs.Count; kk++)

{

bool subFtrFound = false;

for ( int ll=0; !subFtrFound && ll < sorted.Count; ll++)

{

if ( subFtrs[kk].Equals( sorted[ll].Feature))

{

completed[ll] = true;

subFtrFound= true;

}

}

}

}

}

}

}



for ( int ii=0; ii < sorted.Count; ii++)

{

// Runs for every feature, before the type tests and whether or not the feature is already
// completed.
CompoundSubFeatures( sorted, ii);



if ( sorted[ii].Feature is GdtCompoundHole)

{

GdtAppliedFeatureCollection ftrs = ((GdtCompoundHole)sorted[ii].Feature).GetSubFeatures();



// A compound hole with sub-features has those sub-features completed and is itself left open to be
// dimensioned as one feature. A compound hole without sub-features is completed.
if ( ftrs.Count > 0)

{

for ( int ii1=0; ii1< ftrs.Count; ii1++)

{

bool found= false;



for ( int jj=0; !found && jj < sorted.Count; jj++)

{

if ( ftrs[ii1].Feature.Equals( sorted[jj].Feature))

{

completed[jj] = true;

found = true;

}

}

}

}

else

{

completed[ii] = true;

}

}





if ( !completed[ii])

{

// A null `_featureGroup` means every feature takes part.
if ( _featureGroup == null || _featureGroup.Contains( sorted[ii].Feature))

{

if ( sorted[ii].Feature is GdtPattern)

{

GdtPattern pattern = sorted[ii].Feature as GdtPattern;



GdtFeatureCollection subFtrs = new GdtFeatureCollection();



ExpandPattern( pattern, subFtrs);



if ( subFtrs.Count > 0)

{

// Members are tolerated together unless the pattern is a 3D composite-position pattern or lies in
// an extrude. For example, a plain pattern outside any extrude starts with `combinedTols` true.
bool combinedTols = pattern.PatternType() != GdtPatternTypeCode.CompositePosition3DPattern && ! IsInExtrude( pattern);



// hole with 1 nominal dimension but 1 set of GTs



if ( !combinedTols && pattern.PatternType() == GdtPatternTypeCode.CompositePosition3DPattern && ! _rules.PlusMinusForLocation)

{

// For a composite pattern without plus/minus location, each member must be a point-measured
// feature or best-fit plane with no control or origin constraint on any of the six axes.
bool allBestfit = true;



for ( int kk=0; allBestfit && kk < subFtrs.Count; kk++)

{

bool patternFtrFound = false;

for ( int jj=0; !patternFtrFound && jj < sorted.Count; jj++)

{

if ( subFtrs[kk].Equals( sorted[jj].Feature))

{

allBestfit = ((subFtrs[kk] is IMeasurePoints || subFtrs[kk] is GdtBestfitPlane) && 

sorted[jj].XControls.Count == 0 && ! sorted[jj].XOriginConstraint && sorted[jj].YControls.Count == 0 && ! sorted[jj].YOriginConstraint && sorted[jj].ZControls.Count == 0 && ! sorted[jj].ZOriginConstraint

&& sorted[jj].RxControls.Count == 0 && ! sorted[jj].RxOriginConstraint && sorted[jj].RyControls.Count == 0 && ! sorted[jj].RyOriginConstraint && sorted[jj].RzControls.Count == 0 && ! sorted[jj].RzOriginConstraint);



patternFtrFound = true;

}

}

}



if ( allBestfit)

{

for ( int ll=0; ll < subFtrs.Count; ll++)

{

bool found = false;



for ( int mm=0; !found && mm < sorted.Count; mm++)

{

if ( subFtrs[ll].Equals( sorted[mm].Feature))

{

// All members become fully controlled, and the pattern is size controlled, so no size or location
// is generated for them.
sorted[mm].FormControlled = true;

sorted[mm].SizeControlled = true;

sorted[mm].XControlled = true;

sorted[mm].YControlled = true;

sorted[mm].ZControlled = true;

sorted[mm].RxControlled = true;

sorted[mm].RyControlled = true;

sorted[mm].RzControlled = true;



sorted[ii].SizeControlled = true;



found = true;

}

}

}

}

}

else

{

// Each member is compared with a reference. The first member is compared with the pattern itself,
// and every later member with the first member. Any difference in form, size or axis control,
// except on an axis held by an origin constraint, turns `combinedTols` off. When `combinedTols`
// starts false, this loop does not run.
bool ptnTolsSame = true;

MidaVex.GdtAnalysisSupport.GdtVerifiedFeature reference = null;



for ( int kk=0; combinedTols && kk < subFtrs.Count; kk++)

{

bool found2 = false;

MidaVex.GdtAnalysisSupport.GdtVerifiedFeature test_fg = null;



for ( int jj=0; !found2 && jj < sorted.Count; jj++)

{

MidaVex.GdtAnalysisSupport.GdtVerifiedFeature ref_fg = ( reference == null) ? sorted[ii] : reference;



if (  subFtrs[kk].Equals( sorted[jj].Feature))

{

if ( sorted[jj].FormControlled != ref_fg.FormControlled || sorted[jj].SizeControlled != ref_fg.SizeControlled

|| ( sorted[jj].XControlled != ref_fg.XControlled && ! sorted[jj].XOriginConstraint) 

|| ( sorted[jj].YControlled != ref_fg.YControlled && ! sorted[jj].YOriginConstraint) 

|| ( sorted[jj].ZControlled != ref_fg.ZControlled && ! sorted[jj].ZOriginConstraint) 

|| ( sorted[jj].RxControlled != ref_fg.RxControlled && ! sorted[jj].RxOriginConstraint) 

|| ( sorted[jj].RyControlled != ref_fg.RyControlled && ! sorted[jj].RyOriginConstraint) 

|| ( sorted[jj].RzControlled != ref_fg.RzControlled && ! sorted[jj].RzOriginConstraint) 

|| ( reference != null && sorted[jj].SizeControls.Count != ref_fg.SizeControls.Count))

{

combinedTols = false;

}



found2 = true;

test_fg = sorted[jj];

}

}



// The first member found becomes the reference for all later members.
if ( reference == null)

{

reference = test_fg;

}

else

{

if ( combinedTols)

{

combinedTols = SameSizeFeatures( reference, test_fg); // Can't use SameSizeToleranceFeatures, since possible that the feature has size, but not size controls



// Two different compound holes combine only if they have the same number of sub-features, with
// matching types position by position. Any null or mismatched sub-feature, or a count difference,
// turns `combinedTols` off.
if ( combinedTols && reference.Feature is GdtCompoundHole && test_fg.Feature is GdtCompoundHole && !reference.Feature.Equals( test_fg.Feature))

{

GdtCompoundHole ref_cmpd = reference.Feature as GdtCompoundHole;

GdtCompoundHole test_cmpd = test_fg.Feature as GdtCompoundHole;



GdtAppliedFeatureCollection ref_subFtrs = ref_cmpd.GetSubFeatures();

GdtAppliedFeatureCollection test_subFtrs = test_cmpd.GetSubFeatures();



if ( ref_subFtrs.Count == test_subFtrs.Count)

{

for ( int ll=0; combinedTols && ll < ref_subFtrs.Count; ll++)

{

if ( null != ref_subFtrs[ll].Feature && null != test_subFtrs[ll].Feature && ref_subFtrs[ll].Feature.GetType() == test_subFtrs[ll].Feature.GetType())

{

// Matching cylinders must also agree on all six location and orientation flags.
if ( ref_subFtrs[ll].Feature is GdtSimpleCylinder && test_subFtrs[ll].Feature is GdtSimpleCylinder)

{

MidaVex.GdtAnalysisSupport.GdtVerifiedFeature ref_vf = sorted[ref_subFtrs[ll].Feature];

MidaVex.GdtAnalysisSupport.GdtVerifiedFeature test_vf = sorted[test_subFtrs[ll].Feature];



if ( ref_vf.XControlled != test_vf.XControlled || ref_vf.YControlled != test_vf.YControlled || ref_vf.ZControlled != test_vf.ZControlled || 

ref_vf.RxControlled != test_vf.RxControlled || ref_vf.RyControlled != test_vf.RyControlled || ref_vf.RzControlled != test_vf.RzControlled)

{

combinedTols = false;

}

}

}

else

{

combinedTols = false;

}

}

}

else

{

combinedTols = false;

}

}

}

}	

}



// Combined: members are settled through the pattern, which stays open for dimensioning. Not
// combined: the pattern is completed and its members are dimensioned one by one.
if ( combinedTols)

{

for ( int kk=0; kk < subFtrs.Count; kk++)

{

bool patternFtrFound = false;



for ( int jj=0; !patternFtrFound && jj < sorted.Count; jj++)

{

if ( subFtrs[kk].Equals( sorted[jj].Feature))

{

// When the members' tolerances are the same, each member is completed. Otherwise each member is
// marked form and orientation controlled but not size controlled, and the pattern takes the size
// control.
if ( ptnTolsSame == false)

{

sorted[jj].FormControlled = true;

sorted[jj].SizeControlled = false;



// Without plus/minus location the members carry X, Y and Z control. With it, the pattern carries
// that control.
if ( ! _rules.PlusMinusForLocation)

{

sorted[jj].XControlled = true;

sorted[jj].YControlled = true;

sorted[jj].ZControlled = true;

}

else

{

sorted[ii].XControlled = true;

sorted[ii].YControlled = true;

sorted[ii].ZControlled = true;

}



sorted[jj].RxControlled = true;

sorted[jj].RyControlled = true;

sorted[jj].RzControlled = true;

sorted[ii].SizeControlled = true;

}

else

{

completed[jj] = true;

}

patternFtrFound = true;

}

}	

}

}

else

{

completed[ii] = true;

}

}

}

else

{

// A pattern that expands to no members is completed.
completed[ii] = true;

}

}

else if ( sorted[ii].Feature is GdtExtrude)

{

// An extrude's sub-features get their open axes marked controlled, so they do not receive separate
// location dimensions. This happens unless plus/minus location is used with a dimensioning type
// other than chain.
if ( ! _rules.PlusMinusForLocation || _rules.ExtrudeDimensioningType == GdtToleranceSchemeRules.DimensionType.Chain) 

{

GdtAppliedFeatureCollection subFtrs = ((GdtExtrude)sorted[ii].Feature).GetSubFeatures();



// feature does not have plusOrMinus tolerance, so set over constraint to disallow follow dimension

if ( subFtrs.Count > 0)

{

for ( int jj= 0; jj < subFtrs.Count; jj++)

{

bool found = false;



for ( int kk=0; ! found && kk < sorted.Count; kk++)

{

if ( subFtrs[jj].Feature.Equals( sorted[kk].Feature))

{

// A flag that is already true is kept. Otherwise a cylinder stays uncontrolled only when
// `_toleranceExtrudeCylinders` is set. For example, an open cylinder axis with that field true
// stays false, while a plane's open axis becomes true.
sorted[kk].XControlled = ( sorted[kk].XControlled) ? sorted[kk].XControlled : ! ( sorted[kk].Feature is GdtCylinder) || ! _toleranceExtrudeCylinders;

sorted[kk].YControlled = ( sorted[kk].YControlled) ? sorted[kk].YControlled : ! ( sorted[kk].Feature is GdtCylinder) || ! _toleranceExtrudeCylinders;

sorted[kk].ZControlled = ( sorted[kk].ZControlled) ? sorted[kk].ZControlled : ! ( sorted[kk].Feature is GdtCylinder) || ! _toleranceExtrudeCylinders;

// Size is marked controlled only when plus/minus location is off; otherwise the current value is
// kept.
sorted[kk].SizeControlled = ( sorted[kk].SizeControlled) ? sorted[kk].SizeControlled : ! _rules.PlusMinusForLocation;



found = true;

}

}

}

}

}

}

else if ( sorted[ii].Feature is GdtBestfitPlane)

{

GdtAppliedFeatureCollection subFtrs = ((GdtBestfitPlane)sorted[ii].Feature).GetSubFeatures();



if ( subFtrs.Count > 0)

{

for ( int jj=0; jj < subFtrs.Count; jj++)

{

bool found = false;



for ( int kk=0; ! found && kk < sorted.Count; kk++)

{

if ( subFtrs[jj].Feature.Equals( sorted[kk].Feature))

{

// Sub-features of a best-fit plane are marked located in X, Y and Z, but their size and
// orientation flags are left as they were.
sorted[kk].XControlled = true;

sorted[kk].YControlled = true;

sorted[kk].ZControlled = true;



found = true;

}

}

}

}

}

}

}

}



// Open features outside the group are completed here, after the main pass, so flags they set on
// other features still apply.
if ( _featureGroup != null)

{

for ( int ii=0; ii < sorted.Count; ii++)

{

if ( ! completed[ii] && ! _featureGroup.Contains( sorted[ii].Feature))

{

completed[ii] = true;

}

}

}



// Allow follow dimensions

// assign size tolerances to all excess features

for ( int ii=0; ii < sorted.Count; ii++)

{

// Extrudes are dimensioned first, so their constraint updates reach their sub-features before
// those sub-features are checked in the next loop.
if ( ! completed[ii] && sorted[ii].Feature is GdtExtrude)

{

CreateDimensions( ii, sorted);



completed[ii] = true;

}

}





for ( int ii=0; ii < sorted.Count; ii++)

{

if ( ! completed[ii])

{

CreateDimensions( ii, sorted);



completed[ii] = true;

}

}



}



/// <summary>
/// Adds size, depth and location annotations for `sorted[ii]` where its flags show the control is
/// missing, then refreshes its constraint status.
/// </summary>
void CreateDimensions( int ii, GdtVerifiedFeatureCollection sorted)

{

if ( _rules.ApplySize)

{

if ( ! ( sorted[ii].SizeControlled))

{

// A null result from `CreateSize` adds nothing.
GdtAnnotationCollection toAdd = CreateSize( sorted[ii]);



if ( null != toAdd)

{

for ( int ll=0; ll < toAdd.Count; ll++)

{

AddAnnotation( toAdd[ll]);

}

}

}





// Depth annotations are created under `ApplySize` even when the feature is already size
// controlled.
GdtAnnotationCollection dimFtrs = CreateDepth( sorted[ii].Feature);



if ( null != dimFtrs)

{

for ( int ll=0; ll < dimFtrs.Count; ll++)

{

AddAnnotation( dimFtrs[ll]);

}

}

}



GdtAppliedDatumCollection master1 = null;

GdtAppliedDatumCollection master2 = null;

GdtAppliedDatumCollection master3 = null;



// The three masters start null and are filled by reference with the datum order chosen for this
// feature.
DeduceDatumOrder( sorted[ii].Feature, _masterPrimary, _masterSecondary, _masterTertiary, ref master1, ref master2, ref master3);



if ( _rules.ApplyLocation)

{

// Location is created if any one of X, Y or Z is uncontrolled.
if ( ! ( sorted[ii].XControlled) || ! ( sorted[ii].YControlled) || ! ( sorted[ii].ZControlled))

{

GdtAnnotationCollection dimFtrs = CreateLocation( sorted[ii], master1, master2, master3, false);



if ( null != dimFtrs)

{

for ( int ll=0; ll < dimFtrs.Count; ll++)

{

AddAnnotation( dimFtrs[ll]);

}

}

}

}



// Refreshing here lets later features in the same loop see the controls this feature just
// received.
UpdateConstraintStatus( ii, sorted);

}



/// <summary>
/// Rebuilds the control lists of `sorted[ii]` from the annotations now applied to it. Extrudes and
/// patterns recurse into the sub-features found in `sorted`.
/// </summary>
void UpdateConstraintStatus( int ii, GdtVerifiedFeatureCollection sorted)

{

if ( sorted[ii].Feature is IMeasurePoints || sorted[ii].Feature is GdtCompoundClosedSlot3D || sorted[ii].Feature is GdtCompoundHole || sorted[ii].Feature is GdtCompoundNotch || sorted[ii].Feature is GdtCompoundWidth || sorted[ii].Feature is GdtCompoundWedge)

{

GdtObjectCollection featureTols = new GdtObjectCollection();



// Collects every tolerance now applied to the feature into `featureTols`.
MidaVex.GdtAnalysisSupport.GdtSinglePartToleranceVerification.AppliedTolerances( sorted[ii].Feature, featureTols);



sorted[ii].FormControls.Clear();														// Clear restrictions set from verification, featureTols contains control

sorted[ii].RxControls.Clear();														// Clear restrictions set from verification, featureTols contains control

sorted[ii].RyControls.Clear();														// Clear restrictions set from verification, featureTols contains control

sorted[ii].RzControls.Clear();														// Clear restrictions set from verification, featureTols contains control

sorted[ii].XControls.Clear();															// Clear restrictions set from verification, featureTols contains control

sorted[ii].YControls.Clear();															// Clear restrictions set from verification, featureTols contains control

sorted[ii].ZControls.Clear();															// Clear restrictions set from verification, featureTols contains control

sorted[ii].SizeControls.Clear();														// Clear restrictions set from verification, featureTols contains control



for ( int jj=0; jj < featureTols.Count; jj++)

{

// Each applied annotation is compared again on lists that were just cleared, so the lists hold
// only what the annotations impose.
_spv.OverControlCompare( sorted[ii], featureTols[jj] as GdtAnnotation);

}



_spv.FeatureConstraints( ii, null);



for ( int jj=0; jj < featureTols.Count; jj++)

{

if ( featureTols[jj] is GdtTangency)

{

GdtTangency tgc_ftr = featureTols[jj] as GdtTangency;



int index = -1;



// The partner is the side of the tangency that is not this feature. If both sides are this
// feature, `index` stays -1 and nothing is updated.
if ( ! sorted[ii].Feature.Equals( tgc_ftr.Feature))

{

index = sorted.IndexOf( tgc_ftr.Feature);

}

else if ( ! sorted[ii].Feature.Equals( tgc_ftr.OriginFeature))

{

index = sorted.IndexOf( tgc_ftr.OriginFeature);

}



if ( index >= 0)



_spv.FeatureConstraints( index, null);

}

}



// Computed again after the tangent partners are updated, so this feature's final status follows
// theirs.
_spv.FeatureConstraints( ii, null);

}

else if ( sorted[ii].Feature is GdtExtrude)

{

// Sub-features missing from `sorted` get -1 from `IndexOf` and are skipped.
foreach ( GdtAppliedFeature subFtr in ((GdtExtrude)sorted[ii].Feature).GetSubFeatures())

{

int index = sorted.IndexOf( subFtr.Feature);



if ( index >= 0)

{

UpdateConstraintStatus( index, sorted);

}

}

}

else if ( sorted[ii].Feature is GdtIntersectLine)

{

// Every intersect line from `ii` onward is reset, reinitialised with a null vector and
// re-evaluated, not only `sorted[ii]`.
for ( int jj=ii; jj < sorted.Count; jj++)

{

if ( sorted[jj].Feature is GdtIntersectLine)

{

GdtObjectCollection featureTols = new GdtObjectCollection();



MidaVex.GdtAnalysisSupport.GdtSinglePartToleranceVerification.AppliedTolerances( sorted[jj].Feature, featureTols);



sorted[jj].FormControls.Clear();														// Clear restrictions set from verification, featureTols contains control

sorted[jj].RxControls.Clear();														// Clear restrictions set from verification, featureTols contains control

sorted[jj].RyControls.Clear();														// Clear restrictions set from verification, featureTols contains control

sorted[jj].RzControls.Clear();														// Clear restrictions set from verification, featureTols contains control

sorted[jj].XControls.Clear();															// Clear restrictions set from verification, featureTols contains control

sorted[jj].YControls.Clear();															// Clear restrictions set from verification, featureTols contains control

sorted[jj].ZControls.Clear();															// Clear restrictions set from verification, featureTols contains control

sorted[jj].SizeControls.Clear();														// Clear restrictions set from verification, featureTols contains control



MidaVex.GdtAnalysisSupport.GdtSinglePartToleranceVerification.InitializeFeature( sorted[jj], (GeoVector)null);



for ( int kk=0; kk < featureTols.Count; kk++)

{

_spv.OverControlCompare( sorted[jj], featureTols[kk] as GdtAnnotation);

}



_spv.FeatureConstraints( jj, null);

}

}



// Returns at once; no other branch runs for an intersect line.
return;

}

else if ( sorted[ii].Feature is GdtPattern)

{

// Each pattern member found in `sorted` is refreshed through the same method.
foreach ( GdtAppliedFeature subFtr in ((GdtPattern)sorted[ii].Feature).GetSubFeatures())

{

int index = sorted.IndexOf( subFtr.Feature);



if ( index >= 0)

{

UpdateConstraintStatus( index, sorted);

}

}

}

}



	}

}
