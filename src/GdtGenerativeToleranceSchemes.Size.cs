/*
 * Builds size and depth tolerance controls for a verified feature. It picks a branch on the
 * feature's runtime kind and fills each new control's tolerance type, decimal places and
 * plus/minus limits from the matching _rules settings. CreateSize checks vf.SizeControls through
 * the two ToleranceTypeExists overloads, one matching by exact type and one by exact type plus
 * reference feature, so that a control already present is not made again. Compound holes are split
 * into their sub-features, and patterns recurse into the sorted verified feature of their first
 * member. CreateDepth adds a single depth to blind cylinders and to features with a bottom, unless
 * one is already applied. Callers must handle both null and empty collections, since either means
 * nothing new was made.
 */
using System;
using MidaVex.GdtAnalysisSupport;
using System.Xml.Serialization;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GenerativeToleranceSchemes
{
public partial class GdtGenerativeToleranceSchemes
{
/// <summary>
/// Create new size tolerances on the given feature according to the rules set in the class
/// </summary>
/// <param name="vf">Feature on which to create size tolerances</param>
/// <returns>A collection of the new GDT size annotations</returns>
private GdtAnnotationCollection CreateSize(GdtVerifiedFeature vf)
{
  // The branches below are tested in order with "is", so a feature matching several listed kinds
  // takes the first. Most branches either return null when their only control already exists, or
  // return a collection that may be empty when every optional control already exists.
  GdtFeature f = vf.Feature;

  if (f is GdtSimpleCylinder)
  {
    // A cylinder gets exactly one diameter; if any GdtDiameter is already among its size controls,
    // the branch yields null rather than an empty collection.
    if (ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET")))
      return null;

    GdtDiameter d = new GdtDiameter();
    d.Feature = f;
    // Block versus plus/minus comes from one boolean per dimension kind. The same pattern repeats
    // for every control below, each drawing on its own Diameter, Length, Width, ConeAngle, Depth,
    // CounterBore, CounterSink, Radius or Chamfer rule set.
    d.Type = _rules.DiameterBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
    d.BlockToleranceDecimalPlaces = _rules.DiameterBlockToleranceDecimalPlaces;
    d.MinusTolerance = _rules.DiameterLower;
    d.PlusTolerance = _rules.DiameterUpper;
    // Nominal is set to 0 on each generated control in this method; nothing here reads the
    // feature's measured size.
    d.Nominal = 0;

    return new GdtAnnotationCollection() { d };
  }
  else if (f is GdtSimpleClosedSlot)
  {
    // A closed slot gets a length and a width independently. With only a length present, the
    // result holds just the width; with both present, it is an empty collection, not null.
    GdtAnnotationCollection ret = new GdtAnnotationCollection();
    if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtLength,GDTAnalysis.NET")))
    {
      GdtLength d = new GdtLength();
      d.Feature = f;
      d.Type = _rules.LengthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d.BlockToleranceDecimalPlaces = _rules.LengthBlockToleranceDecimalPlaces;
      d.MinusTolerance = _rules.LengthLower;
      d.PlusTolerance = _rules.LengthUpper;
      d.Nominal = 0;
      ret.Add(d);
    }

    if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET")))
    {
      GdtWidth d = new GdtWidth();
      d.Feature = f;
      d.Type = _rules.WidthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d.BlockToleranceDecimalPlaces = _rules.WidthBlockToleranceDecimalPlaces;
      d.MinusTolerance = _rules.WidthLower;
      d.PlusTolerance = _rules.WidthUpper;
      d.Nominal = 0;
      ret.Add(d);
    }

    return ret;
  }
  else if (f is GdtNotch)
  {
    // A notch gets its width whenever none exists; a length is added only when it passes the
    // open-side test below.
    GdtAnnotationCollection ret = new GdtAnnotationCollection();
    if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET")))
    {
      GdtWidth d = new GdtWidth();
      d.Feature = f;
      d.Type = _rules.WidthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d.BlockToleranceDecimalPlaces = _rules.WidthBlockToleranceDecimalPlaces;
      d.MinusTolerance = _rules.WidthLower;
      d.PlusTolerance = _rules.WidthUpper;
      d.Nominal = 0;
      ret.Add(d);
    }

    GdtNotch notch = f as GdtNotch;
    // Only a notch with an open-side reference feature is considered for a length; without one,
    // the result holds at most the width.
    if (notch != null && notch.GetOpenSideReferenceFeature() != null)
    {
      //If open notch and the sideways location is not in the same plane as the reference feature
      //apply length length
      GeoPoint pt = new GeoPoint();
      GeoUnitVector dir = new GeoUnitVector();
      // The reference feature reports its relation to the origin as a type, and dir is read
      // afterwards as the direction this call leaves in it.
      GdtFeature.GdtDistanceBetweenOriginType t = notch.GetOpenSideReferenceFeature().DistanceBetweenOriginData(GdtActualNominal.NOMINAL, pt, dir);
      GeoNotch axis = notch.GetNomNotch();
      // The notch axis is rebuilt from the I, J, K components of the nominal notch so its dot
      // product with dir can be taken.
      GeoUnitVector notchAxis = new GeoUnitVector(axis.I, axis.J, axis.K);
      // Because && binds tighter than ||, the test passes in any of three cases: ALONG_NORMAL with
      // |dot| below cos89, PARALLEL with |dot| above cos89, or COMPLEX at any angle. For axis
      // (1,0,0) and dir (0,0,1) the dot is 0, so an ALONG_NORMAL result qualifies whenever cos89
      // is positive, while a PARALLEL one does not.
      if ((t == GdtFeature.GdtDistanceBetweenOriginType.ALONG_NORMAL && Math.Abs(notchAxis.Dot(dir)) < cos89) ||
        (t == GdtFeature.GdtDistanceBetweenOriginType.PARALLEL && Math.Abs(notchAxis.Dot(dir)) > cos89 ||
        t == GdtFeature.GdtDistanceBetweenOriginType.COMPLEX))
      {
        if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtLength,GDTAnalysis.NET")))
        {
          GdtLength d = new GdtLength();
          d.Feature = f;
          d.Type = _rules.LengthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
          d.BlockToleranceDecimalPlaces = _rules.LengthBlockToleranceDecimalPlaces;
          d.MinusTolerance = _rules.LengthLower;
          d.PlusTolerance = _rules.LengthUpper;
          d.Nominal = 0;
          ret.Add(d);
        }
      }
    }
    return ret;
  }
  else if (f is GdtCompoundNotch)
  {
    // The compound notch follows the same width and open-side length logic as the simple notch,
    // using its own accessors for the reference feature and nominal notch.
    GdtAnnotationCollection ret = new GdtAnnotationCollection();
    if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET")))
    {
      GdtWidth d = new GdtWidth();
      d.Feature = f;
      d.Type = _rules.WidthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d.BlockToleranceDecimalPlaces = _rules.WidthBlockToleranceDecimalPlaces;
      d.MinusTolerance = _rules.WidthLower;
      d.PlusTolerance = _rules.WidthUpper;
      d.Nominal = 0;
      ret.Add(d);
    }

    GdtCompoundNotch notch = f as GdtCompoundNotch;
    if (notch != null && notch.GetOpenSideReferenceFeature() != null)
    {
      //If open notch and the sideways location is not in the same plane as the reference feature
      //apply length length
      GeoPoint pt = new GeoPoint();
      GeoUnitVector dir = new GeoUnitVector();
      GdtFeature.GdtDistanceBetweenOriginType t = notch.GetOpenSideReferenceFeature().DistanceBetweenOriginData(GdtActualNominal.NOMINAL, pt, dir);
      GeoNotch axis = notch.GetNomNotch();
      GeoUnitVector notchAxis = new GeoUnitVector(axis.I, axis.J, axis.K);
      if ((t == GdtFeature.GdtDistanceBetweenOriginType.ALONG_NORMAL && Math.Abs(notchAxis.Dot(dir)) < cos89) ||
        (t == GdtFeature.GdtDistanceBetweenOriginType.PARALLEL && Math.Abs(notchAxis.Dot(dir)) > cos89 ||
        t == GdtFeature.GdtDistanceBetweenOriginType.COMPLEX))
      {
        if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtLength,GDTAnalysis.NET")))
        {
          GdtLength d = new GdtLength();
          d.Feature = f;
          d.Type = _rules.LengthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
          d.BlockToleranceDecimalPlaces = _rules.LengthBlockToleranceDecimalPlaces;
          d.MinusTolerance = _rules.LengthLower;
          d.PlusTolerance = _rules.LengthUpper;
          d.Nominal = 0;
          ret.Add(d);
        }
      }
    }
    return ret;
  }
  else if (f is GdtSimpleEllipse)
  {
    // An ellipse is sized by a length and a width, handled like the closed slot, with each one
    // skipped independently when it already exists.
    GdtAnnotationCollection ret = new GdtAnnotationCollection();
    if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtLength,GDTAnalysis.NET")))
    {
      GdtLength d = new GdtLength();
      d.Feature = f;
      d.Type = _rules.LengthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d.BlockToleranceDecimalPlaces = _rules.LengthBlockToleranceDecimalPlaces;
      d.MinusTolerance = _rules.LengthLower;
      d.PlusTolerance = _rules.LengthUpper;
      d.Nominal = 0;
      ret.Add(d);
    }

    if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET")))
    {
      GdtWidth d = new GdtWidth();
      d.Feature = f;
      d.Type = _rules.WidthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d.BlockToleranceDecimalPlaces = _rules.WidthBlockToleranceDecimalPlaces;
      d.MinusTolerance = _rules.WidthLower;
      d.PlusTolerance = _rules.WidthUpper;
      d.Nominal = 0;
      ret.Add(d);
    }

    return ret;
  }
  else if (f is GdtSimpleCircle)
  {
    // Circles, and spheres below, mirror the cylinder: one diameter, or null if a diameter already
    // exists.
    if (ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET")))
      return null;
    GdtDiameter d = new GdtDiameter();
    d.Feature = f;
    d.Type = _rules.DiameterBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
    d.BlockToleranceDecimalPlaces = _rules.DiameterBlockToleranceDecimalPlaces;
    d.MinusTolerance = _rules.DiameterLower;
    d.PlusTolerance = _rules.DiameterUpper;
    d.Nominal = 0;
    return new GdtAnnotationCollection() { d };
  }
  else if (f is GdtSimpleSphere)
  {
    if (ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET")))
      return null;
    GdtDiameter d = new GdtDiameter();
    d.Feature = f;
    d.Type = _rules.DiameterBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
    d.BlockToleranceDecimalPlaces = _rules.DiameterBlockToleranceDecimalPlaces;
    d.MinusTolerance = _rules.DiameterLower;
    d.PlusTolerance = _rules.DiameterUpper;
    d.Nominal = 0;
    return new GdtAnnotationCollection() { d };
  }
  else if (f is GdtSimpleCone)
  {
    // A cone is sized only by its angle, not by a diameter; an existing GdtConeAngle makes the
    // branch return null.
    if (ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtConeAngle,GDTAnalysis.NET")))
      return null;

    GdtConeAngle angle = new GdtConeAngle();
    angle.Feature = f;
    angle.Type = _rules.ConeAngleBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
    angle.BlockToleranceDecimalPlaces = _rules.ConeAngleBlockToleranceDecimalPlaces;
    angle.MinusTolerance = _rules.ConeAngleLower;
    angle.PlusTolerance = _rules.ConeAngleUpper;
    angle.Nominal = 0;
    return new GdtAnnotationCollection() { angle };
  }
  else if (f is GdtOpenSlot)
  {
    // Open slots, and compound widths below, get a single width, or null when a width already
    // exists.
    if (ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET")))
      return null;
    GdtWidth d = new GdtWidth();
    d.Feature = f;
    d.Type = _rules.WidthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
    d.BlockToleranceDecimalPlaces = _rules.WidthBlockToleranceDecimalPlaces;
    d.MinusTolerance = _rules.WidthLower;
    d.PlusTolerance = _rules.WidthUpper;
    d.Nominal = 0;
    return new GdtAnnotationCollection() { d };
  }
  else if (f is GdtCompoundWidth)
  {
    if (ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET")))
      return null;
    GdtWidth d = new GdtWidth();
    d.Feature = f;
    d.Type = _rules.WidthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
    d.BlockToleranceDecimalPlaces = _rules.WidthBlockToleranceDecimalPlaces;
    d.MinusTolerance = _rules.WidthLower;
    d.PlusTolerance = _rules.WidthUpper;
    d.Nominal = 0;
    return new GdtAnnotationCollection() { d };
  }
  else if (f is GdtCompoundWedge)
  {
    GdtAnnotationCollection ret = new GdtAnnotationCollection();

    // A wedge always considers its angle. The width further down also requires the wedge to have
    // an intersect plane feature, besides having no existing width.
    if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtAngleSize,GDTAnalysis.NET")))
    {
      GdtAngleSize sAngle = new GdtAngleSize();
      sAngle.Feature = f;
      sAngle.Type = _rules.WedgeAngleBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      sAngle.BlockToleranceDecimalPlaces = _rules.WedgeAngleBlockToleranceDecimalPlaces;
      sAngle.MinusTolerance = _rules.WedgeAngleLower;
      sAngle.PlusTolerance = _rules.WedgeAngleUpper;
      sAngle.Nominal = 0;
      ret.Add(sAngle);
    }

    // With no intersect plane feature, the wedge result holds at most the angle size.
    if ((f as GdtCompoundWedge).GetIntersectPlaneFeature() != null && !ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET")))
    {
      GdtWidth d = new GdtWidth();
      d.Feature = f;
      d.Type = _rules.WidthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d.BlockToleranceDecimalPlaces = _rules.WidthBlockToleranceDecimalPlaces;
      d.MinusTolerance = _rules.WidthLower;
      d.PlusTolerance = _rules.WidthUpper;
      d.Nominal = 0;
      ret.Add(d);
    }
    return ret;
  }
  else if (f is GdtCompoundHole)
  {
    GdtCompoundHole hole = f as GdtCompoundHole;
    // Hole sizing works sub-feature by sub-feature. Cylinders become the main bore or
    // counterbores, non-bottom planes become depths, and non-bottom cones become countersinks.
    // Every control is attached to the compound hole as Feature, and, where a reference is set, to
    // the sub-feature as ReferenceFeature.
    GdtAppliedFeatureCollection subFeatures = hole.GetSubFeatures();
    GdtAnnotationCollection ret = new GdtAnnotationCollection();

    // The first pass finds the smallest nominal R among the cylinder sub-features. It starts from
    // 1e100, so the first cylinder always replaces that value.
    double minDiameter = 1e100;
    for (int i = 0; i < subFeatures.Count; i++)
    {
      if (subFeatures[i].Feature is GdtCylinder)
      {
        GeoCylinder cyl = (subFeatures[i].Feature as GdtCylinder).GetNomCylinder();
        if (cyl.R < minDiameter)
          minDiameter = cyl.R;
      }
    }
    // The reference feature decides whether depths are possible at all: with none, neither a bore
    // depth nor a plane depth is produced. A plane reference also supplies refAxis, while a point
    // reference leaves refAxis null.
    GdtFeature refFeat = hole.GetReferenceFeature();
    GeoPoint refPt = new GeoPoint();
    GeoUnitVector refAxis = null;
    if (refFeat != null)
    {
      if (refFeat is GdtSimplePoint)
        refPt = (refFeat as GdtSimplePoint).GetNomPoint();
      else if (refFeat is GdtSimplePlane)
      {
        GeoPlane p = (refFeat as GdtSimplePlane).GetNomPlane();
        refPt.XYZ(p.X, p.Y, p.Z);
        // refAxis holds the reference plane's normal; later it filters which sub-planes get a
        // depth.
        refAxis = new GeoUnitVector(p.I, p.J, p.K);
      }
    }

    for (int i = 0; i < subFeatures.Count; i++)
    {
      if (subFeatures[i].Feature is GdtCylinder)
      {
        GdtCylinder cyl = subFeatures[i].Feature as GdtCylinder;
        GeoCylinder nom = cyl.GetNomCylinder();
        GeoPlane nomBottom = cyl.GetNomBottom();
        // Cylinders within epsilon of the smallest R count as the main bore, and the rest as
        // counterbores. For radii 5, 5 and 8 with a small epsilon, both radius-5 cylinders take
        // the bore path and the radius-8 one takes the counterbore path.
        if (nom.R <= minDiameter + epsilon)
        {//Diameters
          // Threaded bores get no diameter here, though they can still get a depth.
          if (!cyl.IsThreaded)
          {
            // Checking ret as well as vf.SizeControls keeps the collection to one diameter even
            // when several cylinders qualify as the main bore, as in the 5, 5, 8 example.
            if ((!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET"))) &&
                (!ToleranceTypeExists(ret, Type.GetType("MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET"))))
            {
              GdtDiameter d = new GdtDiameter();
              d.Feature = f;
              d.Type = _rules.DiameterBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
              d.BlockToleranceDecimalPlaces = _rules.DiameterBlockToleranceDecimalPlaces;
              d.MinusTolerance = _rules.DiameterLower;
              d.PlusTolerance = _rules.DiameterUpper;
              d.Nominal = 0;
              ret.Add(d);
            }
          }
          //Depth
          if (hole.IsBlind && refFeat != null &&
            !ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET"), subFeatures[i].Feature))
          {
            // A bore depth needs the whole hole to be blind and a reference feature to exist. The
            // existing-control check is keyed on this cylinder, so each qualifying cylinder can
            // get its own depth.
            GdtDepth d = new GdtDepth();
            d.Feature = f;
            d.ReferenceFeature = subFeatures[i].Feature;
            d.Type = _rules.DepthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
            d.BlockToleranceDecimalPlaces = _rules.DepthBlockToleranceDecimalPlaces;
            d.MinusTolerance = _rules.DepthLower;
            d.PlusTolerance = _rules.DepthUpper;
            d.Nominal = 0;
            ret.Add(d);
          }
        }
        else
        {//CounterBore
          // The counterbore check is keyed on the sub-feature, so each larger cylinder gets at
          // most one counterbore.
          if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtCounterBore,GDTAnalysis.NET"), subFeatures[i].Feature))
          {
            // isCounterDrill is reassigned for every diameter on a compound hole found in the size
            // controls, so the last such annotation in the collection decides. With none, it stays
            // false and the counterbore is made.
            bool isCounterDrill = false;
            foreach (GdtAnnotation a in vf.SizeControls)
            {
              if (a is GdtDiameter && a.Feature is GdtCompoundHole)
                isCounterDrill = (a.Feature as GdtCompoundHole).CompoundType() == GdtCompoundHole.GdtCompoundHoleType.COUNTERDRILL;
            }
            if (!isCounterDrill)
            {
              GdtCounterBore c = new GdtCounterBore();
              c.Feature = f;
              c.ReferenceFeature = subFeatures[i].Feature;
              c.Type = _rules.CounterBoreBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
              c.BlockToleranceDecimalPlaces = _rules.CounterBoreBlockToleranceDecimalPlaces;
              c.MinusTolerance = _rules.CounterBoreLower;
              c.PlusTolerance = _rules.CounterBoreUpper;
              c.Nominal = 0;
              ret.Add(c);
            }
          }
          // A counterbore's depth depends on that cylinder being blind, not on the whole hole
          // being blind.
          if (cyl.IsBlind &&
            !ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET"), subFeatures[i].Feature))
          {
            GdtDepth d = new GdtDepth();
            d.Feature = f;
            d.ReferenceFeature = subFeatures[i].Feature;
            d.Type = _rules.DepthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
            d.BlockToleranceDecimalPlaces = _rules.DepthBlockToleranceDecimalPlaces;
            d.MinusTolerance = _rules.DepthLower;
            d.PlusTolerance = _rules.DepthUpper;
            d.Nominal = 0;
            ret.Add(d);
          }
        }
      }
      else if (subFeatures[i].Feature is GdtPlane && refFeat != null && !subFeatures[i].Feature.Equals(hole.GetBottomFeature()))
      {
        // Only planes other than the hole's bottom, and only when a reference feature exists,
        // reach this point.
        GeoPlane geo = (subFeatures[i].Feature as GdtPlane).GetNomPlane();
        // With a plane reference, a sub-plane qualifies only when |dot| of its normal with refAxis
        // exceeds cos1. For refAxis (0,0,1), a normal of (0,0,-1) gives 1 and qualifies, while
        // (1,0,0) gives 0 and does not. With a point reference, refAxis is null and every such
        // plane qualifies.
        if ((refAxis == null || Math.Abs(refAxis.Dot(new GeoUnitVector(geo.I, geo.J, geo.K))) > cos1) &&
          !ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET"), subFeatures[i].Feature))
        {
          GdtDepth d = new GdtDepth();
          d.Feature = f;
          d.ReferenceFeature = subFeatures[i].Feature;
          d.Type = _rules.DepthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
          d.BlockToleranceDecimalPlaces = _rules.DepthBlockToleranceDecimalPlaces;
          d.MinusTolerance = _rules.DepthLower;
          d.PlusTolerance = _rules.DepthUpper;
          d.Nominal = 0;
          ret.Add(d);
        }
      }
      else if (subFeatures[i].Feature is GdtCone && !subFeatures[i].Feature.Equals(hole.GetBottomFeature()))
      {
        // Each cone other than the bottom can yield a countersink angle and a countersink
        // diameter, each checked separately against existing controls on that same cone.
        if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtCounterSinkAngle,GDTAnalysis.NET"), subFeatures[i].Feature))
        {
          GeoCone cone = (subFeatures[i].Feature as GdtCone).GetNomCone();
          GdtCounterSinkAngle d = new GdtCounterSinkAngle();
          d.Feature = f;
          d.ReferenceFeature = subFeatures[i].Feature;
          d.Type = _rules.CounterSinkAngleBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
          d.BlockToleranceDecimalPlaces = _rules.CounterSinkAngleBlockToleranceDecimalPlaces;
          d.MinusTolerance = _rules.CounterSinkAngleLower;
          d.PlusTolerance = _rules.CounterSinkAngleUpper;
          d.Nominal = 0;
          ret.Add(d);
        }

        if (!ToleranceTypeExists(vf.SizeControls, Type.GetType("MidaVex.GdtAnalysis.GdtCounterSinkDiameter,GDTAnalysis.NET"), subFeatures[i].Feature))
        {
          GdtCounterSinkDiameter d = new GdtCounterSinkDiameter();
          d.Feature = f;
          d.ReferenceFeature = subFeatures[i].Feature;
          d.Type = _rules.CounterSinkDiameterBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
          d.BlockToleranceDecimalPlaces = _rules.CounterSinkDiameterBlockToleranceDecimalPlaces;
          d.MinusTolerance = _rules.CounterSinkDiameterLower;
          d.PlusTolerance = _rules.CounterSinkDiameterUpper;
          d.Nominal = 0;
          ret.Add(d);
        }
      }
    }
    // The collection is returned even when empty, never null, for compound holes.
    return ret;
  }
  else if (f is GdtFillet)
  {
    // When location rules apply without plus/minus and IsInExtrude is true, the fillet gets no
    // radius; otherwise it gets a new radius.
    if (Rules.ApplyLocation && !Rules.PlusMinusForLocation && IsInExtrude(f))
      return null;

    GdtRadius r = new GdtRadius();
    r.Feature = f;
    r.Type = _rules.RadiusBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
    r.BlockToleranceDecimalPlaces = _rules.RadiusBlockToleranceDecimalPlaces;
    r.MinusTolerance = _rules.RadiusLower;
    r.PlusTolerance = _rules.RadiusUpper;
    r.Nominal = 0;
    return new GdtAnnotationCollection() { r };
  }
  else if (f is GdtChamfer)
  {
    GdtChamfer chamfer = f as GdtChamfer;
    // Only NORMAL_CHAMFER and ASYMMETRIC are handled; any other chamfer type drops out of the
    // chain to the final null.
    if (chamfer.Type == GdtChamfer.GdtChamferType.NORMAL_CHAMFER)
    {
      GdtChamferDimension d = new GdtChamferDimension();
      d.Feature = f;
      d.ChamferType = GdtChamferDimension.GdtChamferDimensionType.NORMAL;
      d.Type = _rules.ChamferBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d.BlockToleranceDecimalPlaces = _rules.ChamferBlockToleranceDecimalPlaces;
      d.MinusTolerance = _rules.ChamferLower;
      d.PlusTolerance = _rules.ChamferUpper;

      // The first control of a normal chamfer measures the NORMAL distance with the Chamfer rules;
      // this second one is an ANGLE_ADJACENT angle using the ChamferAngle rules.
      GdtChamferDimension a = new GdtChamferDimension();
      a.Feature = f;
      a.ChamferType = GdtChamferDimension.GdtChamferDimensionType.ANGLE_ADJACENT;
      a.Type = _rules.ChamferAngleBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      a.BlockToleranceDecimalPlaces = _rules.ChamferAngleBlockToleranceDecimalPlaces;
      a.MinusTolerance = _rules.ChamferAngleLower;
      a.PlusTolerance = _rules.ChamferAngleUpper;
      return new GdtAnnotationCollection() { d, a };
    }
    else if (chamfer.Type == GdtChamfer.GdtChamferType.ASYMMETRIC)
    {
      GdtChamferDimension d1 = new GdtChamferDimension();
      d1.Feature = f;
      d1.ChamferType = GdtChamferDimension.GdtChamferDimensionType.NORMAL;
      d1.Type = _rules.ChamferBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d1.BlockToleranceDecimalPlaces = _rules.ChamferBlockToleranceDecimalPlaces;
      d1.MinusTolerance = _rules.ChamferLower;
      d1.PlusTolerance = _rules.ChamferUpper;

      // An asymmetric chamfer gets two distances, NORMAL and NORMAL_ADJACENT, both limited by the
      // same Chamfer rules.
      GdtChamferDimension d2 = new GdtChamferDimension();
      d2.Feature = f;
      d2.ChamferType = GdtChamferDimension.GdtChamferDimensionType.NORMAL_ADJACENT;
      d2.Type = _rules.ChamferBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
      d2.BlockToleranceDecimalPlaces = _rules.ChamferBlockToleranceDecimalPlaces;
      d2.MinusTolerance = _rules.ChamferLower;
      d2.PlusTolerance = _rules.ChamferUpper;

      return new GdtAnnotationCollection() { d1, d2 };
    }
  }
  else if (f is GdtTorus)
  {
    //If using +/- for location then apply a diameter and radius
    if (_rules.PlusMinusForLocation)
    {
      // Torus controls are told apart by TorusDimensionType rather than by class: a GdtDiameter or
      // GdtRadius counts as the diameter or the radius according to that field.
      bool foundDiameter = false;
      bool foundRadius = false;
      foreach (GdtAnnotation a in vf.SizeControls)
      {
        if (a is GdtDiameter)
        {
          GdtDiameter dia = a as GdtDiameter;
          if (dia.TorusDimensionType == GdtDimensionTolerance.GdtTorusDimensionType.DIAMETER)
            foundDiameter = true;
          else if (dia.TorusDimensionType == GdtDimensionTolerance.GdtTorusDimensionType.RADIUS)
            foundRadius = true;
        }
        else if (a is GdtRadius)
        {
          GdtRadius rad = a as GdtRadius;
          if (rad.TorusDimensionType == GdtDimensionTolerance.GdtTorusDimensionType.DIAMETER)
            foundDiameter = true;
          else if (rad.TorusDimensionType == GdtDimensionTolerance.GdtTorusDimensionType.RADIUS)
            foundRadius = true;
        }
      }

      // Only the missing ones are added. With both found, the branch falls to null, and it also
      // yields null when PlusMinusForLocation is off.
      if (!foundDiameter || !foundRadius)
      {
        GdtAnnotationCollection ret = new GdtAnnotationCollection();
        if (!foundDiameter)
        {
          GdtDiameter d = new GdtDiameter();
          d.Feature = f;
          d.TorusDimensionType = GdtDimensionTolerance.GdtTorusDimensionType.DIAMETER;
          d.Type = _rules.DiameterBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
          d.BlockToleranceDecimalPlaces = _rules.DiameterBlockToleranceDecimalPlaces;
          d.MinusTolerance = _rules.DiameterLower;
          d.PlusTolerance = _rules.DiameterUpper;
          d.Nominal = 0;
          ret.Add(d);
        }
        if (!foundRadius)
        {
          // The torus radius is made as a GdtDiameter marked RADIUS and takes the Diameter rules.
          GdtDiameter d = new GdtDiameter();
          d.Feature = f;
          d.TorusDimensionType = GdtDimensionTolerance.GdtTorusDimensionType.RADIUS;
          d.Type = _rules.DiameterBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
          d.BlockToleranceDecimalPlaces = _rules.DiameterBlockToleranceDecimalPlaces;
          d.MinusTolerance = _rules.DiameterLower;
          d.PlusTolerance = _rules.DiameterUpper;
          d.Nominal = 0;
          ret.Add(d);
        }
        return ret;
      }
    }
    return null;
  }
  else if (f is GdtPattern)
  {
    GdtPattern pattern = f as GdtPattern;
    GdtAppliedFeatureCollection subs = pattern.GetSubFeatures();
    if (subs != null && subs.Count > 0)
    {
      GdtVerifiedFeature subVf = null;
      // The loop stops at the first sorted verified feature equal to the pattern's first
      // sub-feature; only that member is sized, and its controls stand for the whole pattern.
      for (int j = 0; subVf == null && j < _spv.SortedFeatures.Count; j++)
      {
        if (_spv.SortedFeatures[j].Feature.Equals(subs[0].Feature))
          subVf = _spv.SortedFeatures[j];
      }

      // The recursive call returns null when its feature already has the controls or matches no
      // kind, so the pattern then ends at the final null as well, as it does without subVf.
      GdtAnnotationCollection ret = subVf != null ? CreateSize(subVf) : null;
      if (ret != null)
      {
        // Each returned control is moved onto the pattern as its Feature. Any ReferenceFeature set
        // by the member's branch, such as a hole's sub-cylinder, is left as it was.
        for (int j = 0; j < ret.Count; j++)
          ret[j].Feature = f;
        return ret;
      }
    }
  }
  // Reached by a chamfer of another type, by a pattern with no sub-features or no matched or sized
  // member, and by any feature of no listed kind.
  return null;
}

/// <summary>
/// True when the collection already holds a control of that type.
/// </summary>
private bool ToleranceTypeExists(GdtAnnotationCollection controls, Type toleranceType)
{
  // Matching is by exact runtime type, so a control whose class derives from toleranceType does
  // not count.
  foreach (GdtAnnotation a in controls)
  {
    if (a.GetType() == toleranceType)
      return true;
  }
  return false;
}

/// <summary>
/// True when the collection already holds a control of that type whose ReferenceFeature is
/// referenceFeature.
/// </summary>
private bool ToleranceTypeExists(GdtAnnotationCollection controls, Type toleranceType, GdtFeature referenceFeature)
{
  foreach (GdtAnnotation a in controls)
  {
    // ReferenceFeature is read by reflection from the type passed in, so callers must pass only
    // types that declare that property. referenceFeature must not be null, since Equals is called
    // on it.
    if (a.GetType() == toleranceType && referenceFeature.Equals(toleranceType.GetProperty("ReferenceFeature").GetValue(a)))
      return true;
  }
  return false;
}

/// <summary>
/// Creates the depth of a blind hole, pocket or slot from its bottom, unless it has one already.
/// Compound holes get their depths with their sizes in CreateSize.
/// </summary>
private GdtAnnotationCollection CreateDepth(GdtFeature feature)
{
  GdtFeature bottom = null;
  bool blind = false;
  // A cylinder counts through IsBlind and keeps a null bottom, so its depth gets no
  // ReferenceFeature. The other three kinds need a bottom feature, and blind stays false for them.
  if (feature is GdtCylinder)
    blind = (feature as GdtCylinder).IsBlind;
  else if (feature is GdtExtrude)
    bottom = (feature as GdtExtrude).GetBottomFeature();
  else if (feature is GdtCompoundClosedSlot3D)
    bottom = (feature as GdtCompoundClosedSlot3D).GetBottomFeature();
  else if (feature is GdtCompoundNotch)
    bottom = (feature as GdtCompoundNotch).GetBottomFeature();
  // Features of any other kind, non-blind cylinders and features without a bottom all get null.
  if (!blind && bottom == null)
    return null;
  GdtObjectCollection applied = feature.GetAppliedAnnotations();
  for (int i = 0; i < applied.Count; i++)
  {
    // Any depth already applied with this exact feature as its Feature stops creation; the
    // comparison is by reference.
    if (applied[i] is GdtDepth && (applied[i] as GdtDepth).Feature == feature)
      return null;
  }
  // At most one depth results per call, referenced to the bottom feature where one exists.
  GdtDepth d = new GdtDepth();
  d.Feature = feature;
  d.ReferenceFeature = bottom;
  d.Type = _rules.DepthBlockTolerance ? GdtDimensionTolerance.GdtDimensionType.BLOCK : GdtDimensionTolerance.GdtDimensionType.PLUS_MINUS;
  d.BlockToleranceDecimalPlaces = _rules.DepthBlockToleranceDecimalPlaces;
  d.MinusTolerance = _rules.DepthLower;
  d.PlusTolerance = _rules.DepthUpper;
  d.Nominal = 0;
  return new GdtAnnotationCollection() { d };
}
}//class
}//namespace
