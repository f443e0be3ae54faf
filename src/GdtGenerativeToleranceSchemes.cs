/*
 * Generates tolerance annotations for the part in Part. A run checks that at least one assembly
 * feature set has a valid assembly method, then picks the valid set whose primary features have
 * the largest nominal area. It makes or reuses datums for that set's primary, secondary and
 * tertiary features and may mark them for MMC. It then calls the master and dependent tolerance
 * steps, optionally deletes unused datums and names the annotations. Part must be set before
 * CreateTolerances. _undoList holds the annotations that Undo later detaches and removes from the
 * part.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;

namespace MidaVex.GenerativeToleranceSchemes
{
	[
    Guid("A7307CA1-2DCE-4FE5-8F22-C71D0959562F"),
	]
	public partial class GdtGenerativeToleranceSchemes
	{
		private bool _partRotatedAboutAxis = false;
		private GdtPart _part = null;
		private GdtSinglePartToleranceVerification _spv = null;
		/// <summary>
		/// Cosines of 1, 10, 45, 80 and 89 degrees. A dot product of two unit vectors above cos1
		/// means they are within 1 degree of parallel, and one below cos89 means they are within 1
		/// degree of perpendicular.
		/// </summary>
		private const double cos1 = 0.9998476951563913;
		private const double cos10 = 0.984807753012208;
		private const double cos45 = 0.7071067811865476;
		private const double cos80 = 0.17364817766693036;
		private const double cos89 = 0.01745240643728351;
		private const double epsilon = 0.0001;
		/// <summary>
		/// Set by both CreateTolerances overloads before each run. The overload without a group
		/// sets it to null.
		/// </summary>
		private GdtFeatureCollection _featureGroup = null;
		private bool _reassignDatumFeatureNames = false;
		private GdtObject.GdtStandard _standard;
		private GeoTransform _2dAnnotationView = null;
		/// <summary>
		/// When true, a run fails unless AnnotationView2D has been set.
		/// </summary>
		private bool _do2d = false;
		private bool _toleranceExtrudeCylinders = false;
		private GdtAssemblyFeaturesCollection _assemblyFeatures = new GdtAssemblyFeaturesCollection();
		private GdtToleranceSchemeRules _rules = new GdtToleranceSchemeRules();
		/// <summary>
		/// The datum reference frame chosen by AssignMasterDatumSet. All three collections are
		/// cleared and refilled on every call.
		/// </summary>
		private GdtAppliedDatumCollection _masterPrimary = new GdtAppliedDatumCollection();
		private GdtAppliedDatumCollection _masterSecondary = new GdtAppliedDatumCollection();
		private GdtAppliedDatumCollection _masterTertiary = new GdtAppliedDatumCollection();
		/// <summary>
		/// Tighter cosine thresholds than the constants above: a cosine above cosSmall is
		/// practically parallel, and an absolute cosine below cosBig is practically perpendicular.
		/// </summary>
		private double cosSmall = 0.99999999;
		private double cosBig = 1e-08;
		private GdtAnnotationCollection _allDatums = new GdtAnnotationCollection();
		/// <summary>
		/// Cleared at the start of every run and whenever Part is assigned. It is also exposed
		/// through AddAnnotations and consumed by Undo.
		/// </summary>
		private GdtAnnotationCollection _undoList = new GdtAnnotationCollection();
		/// <summary>
		/// After the tolerance steps of a run, each entry has its Feature set to null and the
		/// collection is emptied.
		/// </summary>
		private GdtAnnotationCollection _inProcessDatums = new GdtAnnotationCollection();
		/// <summary>
		/// Rebuilt from the part's annotations at the start of every run. No state carries over
		/// between runs.
		/// </summary>
		private ArrayList _existingAnnotationNames = new ArrayList();
		private ArrayList _nameGenerators = new ArrayList();

    public GdtGenerativeToleranceSchemes()
    {
    }

    /// <summary>
    /// Returns the live _undoList object itself. A later run or Undo clears the same collection the
    /// caller holds.
    /// </summary>
    public GdtAnnotationCollection AddAnnotations
    {
      get { return _undoList; }
    }

    public bool IsIn2DMode
    {
      get { return _do2d; }
      set { _do2d = value; }
    }

    public GeoTransform AnnotationView2D
    {
      get { return _2dAnnotationView; }
      set { _2dAnnotationView = value; }
    }

    public bool PartRotatedAboutAxis
    {
      get { return _partRotatedAboutAxis; }
      set { _partRotatedAboutAxis = value; }
    }

    public GdtPart Part
    {
      get { return _part; }
      // Assigning a part discards the undo list. Undo only searches the current part's
      // annotations, so annotations generated on an earlier part cannot be undone after the
      // switch.
      set
      {
        _part = value;
        _undoList.Clear();
      }
    }

    public GdtAssemblyFeaturesCollection AssemblyFeatures
    {
      get { return _assemblyFeatures; }
    }

    public GdtToleranceSchemeRules Rules
    {
      get { return _rules; }
    }

    public GdtObject.GdtStandard Standard
    {
      get { return _standard; }
      set { _standard = value; }
    }

    public bool ToleranceExtrudeCylinders
    {
      get { return _toleranceExtrudeCylinders; }
      set { _toleranceExtrudeCylinders = value; }
    }

    public bool CreateTolerances()
    {
      _featureGroup = null;
      return PrivateCreateTolerances();
    }

    /// <summary>
    /// Stores the group for the later steps of the run. The plain overload clears any group left by
    /// an earlier grouped call.
    /// </summary>
    public bool CreateTolerances(GdtFeatureCollection group)
    {
      _featureGroup = group;
      return PrivateCreateTolerances();
    }

    /// <summary>
    /// Works through every recorded annotation from last to first. Any annotation no longer on the
    /// part is skipped, though it is still dropped when the list is cleared. Each removed
    /// annotation has its Feature and origin feature references set to null.
    /// </summary>
    public void Undo()
    {
      for (int i = _undoList.Count - 1; i >= 0; i--)
      {
				if (_part.Annotations.Contains(_undoList[i]))
				{
					_part.Annotations.Remove(_undoList[i]);
					_undoList[i].Feature = null;
					if (_undoList[i] is GdtAngleBetween)
					{
						(_undoList[i] as GdtAngleBetween).OriginFeature = null;
					}
					else
					if (_undoList[i] is GdtDistanceBetween)
					{
						(_undoList[i] as GdtDistanceBetween).OriginFeature = null;
					}
					else
					if (_undoList[i] is GdtCompositeDistanceBetween)
					{
						// A composite distance carries two origin references, and both are
						// detached.
						GdtCompositeDistanceBetween cdb = (_undoList[i] as GdtCompositeDistanceBetween);
						cdb.OriginFeature = null;
						cdb.OriginFeatureIntraFeature = null;
					}
				}
			}
      _undoList.Clear();
    }

    /// <summary>
    /// Runs the whole generation pipeline. It returns false, without touching the part tolerance or
    /// annotations, when no assembly method is valid or when 2D mode has no view.
    /// </summary>
    private bool PrivateCreateTolerances()
    {
      _undoList.Clear();
      _inProcessDatums.Clear();
      _existingAnnotationNames.Clear();
      _nameGenerators.Clear();
      // Every existing annotation advances the name generator for its own type by one. For
      // example, a part already holding two GdtDatum annotations advances the datum generator
      // twice.
      foreach (GdtAnnotation ann in _part.Annotations)
      {
        _existingAnnotationNames.Add(ann.Name);
        NameGenerator ng = FindOrCreateNameGenerator(ann.GetType());
        ng.Index++;
      }

      bool retVal = false;
      // Make sure there is a valid assembly method
      for (int i = 0; i < _assemblyFeatures.Count; i++)
      {
        if (IsAssemblyMethodValid(_assemblyFeatures[i]))
        {
          retVal = true;
        }
      }
      if (retVal && IsIn2DMode && AnnotationView2D == null) retVal = false;
      if (!retVal) return retVal;

      // temporarily remove the Part Tolerance so it does
      // not interfere
      GdtAnnotation tempPartTol = null;
      if (_part.PartTolerance != null)
      {
        tempPartTol = _part.PartTolerance;
        _part.PartTolerance = null;
      }

      // The verifier is built after the part tolerance has been detached, so it sees the part
      // without it.
      _spv = new GdtSinglePartToleranceVerification(_part);
      _spv.RequireDatumsAsOrigin = true;

      // AssignMasterDatumSet clears and refills the three master datum collections before the two
      // tolerance steps run.
      AssignMasterDatumSet();
      AssignMasterDatumTolerances();
      AssignDependentTolerances();
      // In-process datums are detached from their features before the list is discarded, so none
      // stays attached after the run.
      for (int i = 0; i < _inProcessDatums.Count; i++)
      {
        _inProcessDatums[i].Feature = null;
      }
      _inProcessDatums.Clear();

      // Unused datums are deleted only when location is given as plus/minus.
      if (Rules.PlusMinusForLocation)
      {
        DeleteUnusedDatums();
      }
      
      NameAnnotations();

      // Add the Part Tolerance back.
      _part.PartTolerance = tempPartTol;

      // Once the validity checks pass, the result is true whatever the later steps did.
      return true;
    }

    /// <summary>
    /// Chooses the valid assembly feature set with the largest summed primary-feature area. For
    /// example, valid sets with primary areas 50 and 120 select the second set. Ties keep the
    /// earlier set because the comparison is strict. Starting maxArea at -1 lets a valid set with
    /// zero area still be chosen.
    /// </summary>
    private void AssignMasterDatumSet()
    {
      double maxArea = -1;
      int maxAreaIndex = 0;
      for (int i = 0; i < _assemblyFeatures.Count; i++)
      {
        GdtAssemblyFeatures af = _assemblyFeatures[i];
        if (IsAssemblyMethodValid(af))
        {
          double area = 0.0;
          for (int j = 0; j < af.PrimaryFeatures.Count; j++)
          {
            area += ComputeArea(af.PrimaryFeatures[j]);
          }
          if (area > maxArea)
          {
            maxArea = area;
            maxAreaIndex = i;
          }
        }
      }
      _masterPrimary.Clear();
      _masterSecondary.Clear();
      _masterTertiary.Clear();
      FindAllDatums();

      // di is shared by the primary, secondary and tertiary loops, so letters keep advancing
      // through all three.
      int di = 0;
      GdtAssemblyFeatures afMax = _assemblyFeatures[maxAreaIndex];
      // Without ApplyLocation no datums are created, the master collections stay empty, and the
      // ApplyDatumModifier calls below change nothing.
      if (Rules.ApplyLocation)
      {
        for (int i = 0; i < afMax.PrimaryFeatures.Count; i++)
        {
          // A feature that already carries a datum reuses it, keeping its letter and name.
          GdtDatum d = IsFeatureAlreadyDatum(afMax.PrimaryFeatures[i]);
          if (d == null)
          {
            d = new GdtDatum();
            d.Feature = afMax.PrimaryFeatures[i];
            // Starts at letter di and skips letters IsDatumLetterUsed reports. For example, with A
            // taken and di at 0, the datum gets B and di moves to 2. di never passes 25, so
            // letters stay within A to Z.
            string dLetter = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(di, 1);
            while (IsDatumLetterUsed(dLetter) && di < 25)
            {
              di++;
              dLetter = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(di, 1);
            }
            d.DatumIdentifier = dLetter;
            d.Name = d.ToString() + d.DatumIdentifier;
            if (di < 25) di++;
          }
          _masterPrimary.Add(new GdtAppliedDatum(d));
          // Only datums not yet on the part are added. A reused datum is only entered into the
          // master collection.
          if (!_part.Annotations.Contains(d))
          {
            if (_reassignDatumFeatureNames)
            {
              string name = d.ToString() + d.DatumIdentifier;
              // A clash with another feature is resolved by appending 1, 2 and so on until the
              // name is free. For example, if name and name+"1" both exist, the feature is renamed
              // name+"2". A name already held by this same feature is kept as is.
              if (_part.Features[name] != null && !_part.Features[name].Equals(d.Feature))
              {
                int j = 1;
                name = d.ToString() + d.DatumIdentifier + j.ToString();
                while (_part.Features[name] != null)
                {
                  j++;
                  name = d.ToString() + d.DatumIdentifier + j.ToString();
                }
              }
              d.Feature.Name = name;
            }
            AddAnnotation(d);
          }
        }
        // The secondary features get the same datum, letter and naming treatment, with letters
        // continuing from the primary loop.
        for (int i = 0; i < afMax.SecondaryFeatures.Count; i++)
        {
          GdtDatum d = IsFeatureAlreadyDatum(afMax.SecondaryFeatures[i]);
          if (d == null)
          {
            d = new GdtDatum();
            d.Feature = afMax.SecondaryFeatures[i];
            string dLetter = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(di, 1);
            while (IsDatumLetterUsed(dLetter) && di < 25)
            {
              di++;
              dLetter = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(di, 1);
            }
            d.DatumIdentifier = dLetter;
            if (di < 25) di++;
            d.Name = d.ToString() + d.DatumIdentifier;
          }
          _masterSecondary.Add(new GdtAppliedDatum(d));
          if (!_part.Annotations.Contains(d))
          {
            if (_reassignDatumFeatureNames)
            {
              string name = d.ToString() + d.DatumIdentifier;
              if (_part.Features[name] != null && !_part.Features[name].Equals(d.Feature))
              {
                int j = 1;
                name = d.ToString() + d.DatumIdentifier + j.ToString();
                while (_part.Features[name] != null)
                {
                  j++;
                  name = d.ToString() + d.DatumIdentifier + j.ToString();
                }
              }
              d.Feature.Name = name;
            }
            AddAnnotation(d);
          }
        }
        // The tertiary features are handled the same way, with letters continuing from the
        // secondary loop.
        for (int i = 0; i < afMax.TertiaryFeatures.Count; i++)
        {
          GdtDatum d = IsFeatureAlreadyDatum(afMax.TertiaryFeatures[i]);
          if (d == null)
          {
            d = new GdtDatum();
            d.Feature = afMax.TertiaryFeatures[i];
            string dLetter = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(di, 1);
            while (IsDatumLetterUsed(dLetter) && di < 25)
            {
              di++;
              dLetter = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(di, 1);
            }
            d.DatumIdentifier = dLetter;
            if (di < 25) di++;
            d.Name = d.ToString() + d.DatumIdentifier;
          }
          _masterTertiary.Add(new GdtAppliedDatum(d));
          if (!_part.Annotations.Contains(d))
          {
            if (_reassignDatumFeatureNames)
            {
              string name = d.ToString() + d.DatumIdentifier;
              if (_part.Features[name] != null && !_part.Features[name].Equals(d.Feature))
              {
                int j = 1;
                name = d.ToString() + d.DatumIdentifier + j.ToString();
                while (_part.Features[name] != null)
                {
                  j++;
                  name = d.ToString() + d.DatumIdentifier + j.ToString();
                }
              }
              d.Feature.Name = name;
            }
            AddAnnotation(d);
          }
        }
      }
      
      // Applied only after all three collections are built, so reused and newly created datums are
      // treated alike.
      ApplyDatumModifier(_masterPrimary);
      ApplyDatumModifier(_masterSecondary);
      ApplyDatumModifier(_masterTertiary);
    }

    /// <summary>
    /// Returns a nominal area used only to rank feature sets. Plane types give length times width,
    /// and slot, compound width and wedge types give length times height. Null and unlisted types
    /// give 0.
    /// </summary>
    private double ComputeArea(GdtFeature feat)
    {
      double area = 0.0;
      if (feat == null) return area;
      if (feat is GdtPlane)
      {
        GdtPlane p = feat as GdtPlane;
        area = p.NomLength * p.NomWidth;
      }
      else
      if (feat is GdtBestfitPlane)
      {
        GdtBestfitPlane p = feat as GdtBestfitPlane;
        area = p.NomLength * p.NomWidth;
      }
      else
      if (feat is GdtReferencePlane)
      {
        GdtReferencePlane p = feat as GdtReferencePlane;
        area = p.NomLength * p.NomWidth;
      }
      else
      if (feat is GdtMidPlane)
      {
        GdtMidPlane p = feat as GdtMidPlane;
        area = p.NomLength * p.NomWidth;
      }
      else
      if (feat is GdtOffsetPlane)
      {
        GdtOffsetPlane p = feat as GdtOffsetPlane;
        area = p.NomLength * p.NomWidth;
      }
      else
      if (feat is GdtOpenSlot)
      {
        GdtOpenSlot nc = feat as GdtOpenSlot;
        area = nc.NomLength * nc.NomHeight;
      }
      else
      if (feat is GdtCompoundWidth)
      {
        GdtCompoundWidth cw = feat as GdtCompoundWidth;
        area = cw.NomLength * cw.NomHeight;
      }
      else
      if (feat is GdtCompoundWedge)
      {
        GdtCompoundWedge cw = feat as GdtCompoundWedge;
        area = cw.NomLength * cw.NomHeight;
      }
      else
      if (feat is GdtPerpendicularPlane)
      {
        GdtPerpendicularPlane cw = feat as GdtPerpendicularPlane;
        area = cw.NomLength * cw.NomWidth;
      }
      else
      if (feat is GdtParallelPlane)
      {
        GdtParallelPlane cw = feat as GdtParallelPlane;
        area = cw.NomLength * cw.NomWidth;
      }
      else
      if (feat is GdtTangentPlane)
      {
        GdtTangentPlane cw = feat as GdtTangentPlane;
        area = cw.NomLength * cw.NomWidth;
      }
      else
      if (feat is GdtCylinder)
      {
        GdtCylinder c = feat as GdtCylinder;
        GeoCylinder geoCyl = c.GetNomCylinder();
        GeoPlane top = c.GetNomTop();
        GeoPlane bottom = c.GetNomBottom();
        GeoLine axisLine = new GeoLine();
        // The axis runs through the cylinder's stored point along its direction. The top and
        // bottom planes cut it to give the axial length.
        axisLine.XYZIJK(geoCyl.X, geoCyl.Y, geoCyl.Z, geoCyl.I, geoCyl.J, geoCyl.K);
        if (top != null && bottom != null)
        {
          GeoPoint topPoint = GeoPoint.Intersect(axisLine, top);
          GeoPoint botPoint = GeoPoint.Intersect(axisLine, bottom);
          if (topPoint != null && botPoint != null)
          {
            // The result is diameter times axial length, which is the projected area rather than
            // the curved surface area. For example, R 5 and length 20 give 5 * 2 * 20 = 200. If
            // either end plane is missing or does not meet the axis, the area stays 0.
            area = geoCyl.R * 2 * topPoint.Distance(botPoint);
          }
        }
      }
      else
      if (feat is GdtBestfitCylinder)
      {
        GdtBestfitCylinder c = feat as GdtBestfitCylinder;
        GeoCylinder geoCyl = c.GetNomCylinder();
        GeoPlane top = c.GetNomTop();
        GeoPlane bottom = c.GetNomBottom();
        GeoLine axisLine = new GeoLine();
        axisLine.XYZIJK(geoCyl.X, geoCyl.Y, geoCyl.Z, geoCyl.I, geoCyl.J, geoCyl.K);
        if (top != null && bottom != null)
        {
          GeoPoint topPoint = GeoPoint.Intersect(axisLine, top);
          GeoPoint botPoint = GeoPoint.Intersect(axisLine, bottom);
          if (topPoint != null && botPoint != null)
          {
            area = geoCyl.R * 2 * topPoint.Distance(botPoint);
          }
        }
      }
      else
      if (feat is GdtCone)
      {
        GdtCone c = feat as GdtCone;
        GeoCone geoCone = c.GetNomCone();
        GeoPlane top = c.GetNomTop();
        GeoPlane bottom = c.GetNomBottom();
        GeoLine axisLine = new GeoLine();
        GeoPoint apex = new GeoPoint(geoCone.X, geoCone.Y, geoCone.Z);
        axisLine.XYZIJK(geoCone.X, geoCone.Y, geoCone.Z, geoCone.I, geoCone.J, geoCone.K);
        if (top!=null && bottom != null)
        {
          GeoPoint topPoint = GeoPoint.Intersect(axisLine, top);
          GeoPoint botPoint = GeoPoint.Intersect(axisLine, bottom);
          if (topPoint != null && botPoint != null)
          {
            // Apex-to-top distance along the axis times tan(half angle) is the radius at the top
            // plane, so this is the diameter at the top times the axial length. Example: apex 10
            // from top, full angle 90 degrees, length 4 gives 10 * 1 * 2 * 4 = 80.
            area = apex.Distance(topPoint) * Math.Tan(geoCone.FullAngle / 2) * 2 * topPoint.Distance(botPoint);
          }
        }
      }
      else
      if (feat is GdtBestfitCone)
      {
        GdtBestfitCone c = feat as GdtBestfitCone;
        GeoCone geoCone = c.GetNomCone();
        GeoPlane top = c.GetNomTop();
        GeoPlane bottom = c.GetNomBottom();
        GeoLine axisLine = new GeoLine();
        GeoPoint apex = new GeoPoint(geoCone.X, geoCone.Y, geoCone.Z);
        axisLine.XYZIJK(geoCone.X, geoCone.Y, geoCone.Z, geoCone.I, geoCone.J, geoCone.K);
        if (top != null && bottom != null)
        {
          GeoPoint topPoint = GeoPoint.Intersect(axisLine, top);
          GeoPoint botPoint = GeoPoint.Intersect(axisLine, bottom);
          if (topPoint != null && botPoint != null)
          {
            area = apex.Distance(topPoint) * Math.Tan(geoCone.FullAngle / 2) * 2 * topPoint.Distance(botPoint);
          }
        }
      }
      else
      if (feat is GdtCompoundHole)
      {
        // Take the area of the smallest cylindrical subfeature
        GdtAppliedFeatureCollection cfc = (feat as GdtCompoundHole).GetSubFeatures();
        // Only cylinder subfeatures count. Area 0 marks "none found yet", so the first measurable
        // cylinder is always taken and smaller ones replace it.
        for (int i = 0; i < cfc.Count; i++)
        {
          if (cfc[i].Feature is GdtCylinder)
          {
            GdtCylinder c = cfc[i].Feature as GdtCylinder;
            GeoCylinder geoCyl = c.GetNomCylinder();
            GeoPlane top = c.GetNomTop();
            GeoPlane bottom = c.GetNomBottom();
            GeoLine axisLine = new GeoLine();
            axisLine.XYZIJK(geoCyl.X, geoCyl.Y, geoCyl.Z, geoCyl.I, geoCyl.J, geoCyl.K);
            if (top != null && bottom != null)
            {
              GeoPoint topPoint = GeoPoint.Intersect(axisLine, top);
              GeoPoint botPoint = GeoPoint.Intersect(axisLine, bottom);
              if (topPoint != null && botPoint != null)
              {
                double sarea = geoCyl.R * 2 * topPoint.Distance(botPoint);
                if (sarea < area || area == 0)
                {
                  area = sarea;
                }
              }
            }
          }
        }
      }
      return area;
    }

    /// <summary>
    /// Returns true only for the listed feature-of-size types. Any other type, including null,
    /// gives false.
    /// </summary>
    private bool IsFeatureOfSize(GdtFeature feat)
    {
      bool retVal = false;
      if (feat is GdtSimpleCircle)
      {
        retVal = true;
      }
      else
      if (feat is GdtSimpleClosedSlot)
      {
        retVal = true;
      }
      else
      if (feat is GdtSimpleCylinder)
      {
        retVal = true;
      }
      else
      if (feat is GdtSimpleEllipse)
      {
        retVal = true;
      }
      else
      if (feat is GdtSimpleSphere)
      {
        retVal = true;
      }
      else
      if (feat is GdtOpenSlot)
      {
        retVal = true;
      }
      else
      if (feat is GdtCompoundWidth)
      {
        retVal = true;
      }
      else
      if (feat is GdtNotch)
      {
        retVal = true;
      }
      else
      if (feat is GdtCompoundNotch)
      {
        retVal = true;
      }
      else
      if (feat is GdtCompoundHole)
      {
        retVal = true;
      }
      return retVal;
    }

    /// <summary>
    /// Decides whether a feature may be referenced at maximum material condition. Threaded circles
    /// and cylinders are excluded, the other listed types are accepted, and anything else gives
    /// false.
    /// </summary>
    private bool CanHaveMMC(GdtFeature feat)
    {
      bool retVal = false;
      if (feat is GdtCircle)
      {
        if (!(feat as GdtCircle).IsThreaded)
        {
          retVal = true;
        }
      }
      else
      if (feat is GdtClosedSlot)
      {
        retVal = true;
      }
      else
      if (feat is GdtClosedSlot3D)
      {
        retVal = true;
      }
      else
      if (feat is GdtCompoundClosedSlot3D)
      {
        retVal = true;
      }
      else
      if (feat is GdtCylinder)
      {
        if (!(feat as GdtCylinder).IsThreaded)
        {
          retVal = true;
        }
      }
      else
      if (feat is GdtEllipse)
      {
        retVal = true;
      }
      else
      if (feat is GdtSphere)
      {
        retVal = true;
      }
      else
      if (feat is GdtArc)
      {
        retVal = true;
      }
      else
      if (feat is GdtOpenSlot)
      {
        retVal = true;
      }
      else
      if (feat is GdtCompoundWidth)
      {
        retVal = true;
      }
      else
      if (feat is GdtCompoundHole)
      {
        // allow MMC on a compound hole if the innermost subfeature is a cylinder.
        GdtAppliedFeatureCollection cfc = (feat as GdtCompoundHole).GetSubFeatures();
        // The comparison uses radii despite the variable's name. The radius is compared only to
        // find the innermost cylinder, and whether that cylinder is threaded decides the result.
        double smallestDiameter = 1E100;
        GdtCylinder smallestCylinder = null;
        for (int i = 0; i < cfc.Count; i++)
        {
          if (cfc[i].Feature is GdtCylinder)
          {
            GdtCylinder c = cfc[i].Feature as GdtCylinder;
            GeoCylinder geoCyl = c.GetNomCylinder();
            if (geoCyl.R < smallestDiameter)
            {
              smallestDiameter = geoCyl.R;
              smallestCylinder = c;
            }
          }
        }
        if (smallestCylinder != null)
        {
          if (!smallestCylinder.IsThreaded)
          {
            retVal = true;
          }
        }
      }
      else
      if (feat is GdtNotch)
      {
        retVal = true;
      }
      else
      if (feat is GdtCompoundNotch)
      {
        retVal = true;
      }
      else
      if (feat is GdtPattern)
      {
        // A pattern can have MMC if its first sub-feature can
        GdtAppliedFeatureCollection cfc = (feat as GdtPattern).GetSubFeatures();
        // An empty pattern gives false. Otherwise the answer is the one for its first subfeature,
        // found recursively.
        if (cfc.Count > 0)
        {
          retVal = CanHaveMMC(cfc[0].Feature);
        }
      }
      return retVal;
    }

    /// <summary>
    /// Only when both ApplySize and DatumsReferencedAtMMC are on, replaces each MMC-capable entry
    /// with an applied datum for the same datum carrying the MMC symbol.
    /// </summary>
    private void ApplyDatumModifier(GdtAppliedDatumCollection dats)
    {
      for (int i = 0; i < dats.Count; i++)
      {
				if (CanHaveMMC(dats[i].Datum.Feature))
				{
					if (Rules.ApplySize && Rules.DatumsReferencedAtMMC)
					{
						// The entry in the collection is replaced, not changed in place, so the
						// collection passed in holds the MMC version afterwards.
						dats[i] = new MidaVex.GdtAnalysis.GdtAppliedDatum(dats[i].Datum, GdtMCM.MMCSymbol);
					}
				}
      }
    }
	}
}
