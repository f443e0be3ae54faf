// Stand-in for the maker's GD&T analysis library (namespace MidaVex.GdtAnalysisSupport): the
// single-part tolerance verification. It wraps the part's features, sorts the tolerances applied
// to each into the degrees of freedom they control, and works out which are controlled.
using System;
using System.Collections;
using System.Collections.Generic;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysisSupport
{
    /// <summary>A feature with the tolerances that control each of its degrees of freedom.</summary>
    public class GdtVerifiedFeature
    {
        public GdtVerifiedFeature() { }
        internal GdtVerifiedFeature(GdtFeature feature) { Feature = feature; }

        public GdtFeature Feature { get; private set; }
        /// <summary>The feature's own frame: its origin, z along its normal or axis.</summary>
        public GeoTransform FeatureReferenceFrame { get; internal set; }
        public bool XControlled { get; set; }
        public bool YControlled { get; set; }
        public bool ZControlled { get; set; }
        public bool RxControlled { get; set; }
        public bool RyControlled { get; set; }
        public bool RzControlled { get; set; }
        public bool SizeControlled { get; set; }
        public bool FormControlled { get; set; }
        public bool XOriginConstraint { get; internal set; }
        public bool YOriginConstraint { get; internal set; }
        public bool ZOriginConstraint { get; internal set; }
        public bool RxOriginConstraint { get; internal set; }
        public bool RyOriginConstraint { get; internal set; }
        public bool RzOriginConstraint { get; internal set; }
        public GdtAnnotationCollection XControls { get; } = new GdtAnnotationCollection();
        public GdtAnnotationCollection YControls { get; } = new GdtAnnotationCollection();
        public GdtAnnotationCollection ZControls { get; } = new GdtAnnotationCollection();
        public GdtAnnotationCollection RxControls { get; } = new GdtAnnotationCollection();
        public GdtAnnotationCollection RyControls { get; } = new GdtAnnotationCollection();
        public GdtAnnotationCollection RzControls { get; } = new GdtAnnotationCollection();
        public GdtAnnotationCollection SizeControls { get; } = new GdtAnnotationCollection();
        public GdtAnnotationCollection FormControls { get; } = new GdtAnnotationCollection();
        /// <summary>The kinds of size tolerance the feature needs.</summary>
        public ArrayList RequiredSizeConstraint { get; } = new ArrayList();

        internal GdtAnnotationCollection[] Locations { get { return new[] { XControls, YControls, ZControls, RxControls, RyControls, RzControls }; } }
    }

    public class GdtVerifiedFeatureCollection
    {
        private readonly List<GdtVerifiedFeature> _items = new List<GdtVerifiedFeature>();
        public int Count { get { return _items.Count; } }
        public GdtVerifiedFeature this[int index] { get { return _items[index]; } }
        /// <summary>The verified feature of that feature, or null.</summary>
        public GdtVerifiedFeature this[GdtFeature feature] { get { int i = IndexOf(feature); return i < 0 ? null : _items[i]; } }
        /// <summary>The index of the feature's verified feature, -1 when absent.</summary>
        public int IndexOf(GdtFeature feature) { return _items.FindIndex(v => v.Feature == feature); }
        internal void Add(GdtVerifiedFeature vf) { _items.Add(vf); }
        internal void Clear() { _items.Clear(); }
    }

    public class GdtSinglePartToleranceVerification
    {
        private readonly GdtPart _part;
        private readonly GdtVerifiedFeatureCollection _sorted = new GdtVerifiedFeatureCollection();

        public GdtSinglePartToleranceVerification(GdtPart part) { _part = part; }

        public bool RequireDatumsAsOrigin { get; set; }
        public GdtVerifiedFeatureCollection SortedFeatures { get { return _sorted; } }

        /// <summary>
        /// Wraps every feature of the part, and the members of its patterns and compound features,
        /// and fills each one's controls from the tolerances already applied to it.
        /// </summary>
        public void Verify()
        {
            _sorted.Clear();
            for (int i = 0; i < _part.Features.Count; i++)
                Wrap(_part.Features[i]);
            for (int i = 0; i < _sorted.Count; i++)
            {
                GdtVerifiedFeature vf = _sorted[i];
                InitializeFeature(vf, null);
                GdtObjectCollection tols = new GdtObjectCollection();
                AppliedTolerances(vf.Feature, tols);
                foreach (GdtObject t in tols)
                    OverControlCompare(vf, t as GdtAnnotation);
                FeatureConstraints(i, null);
            }
        }

        private void Wrap(GdtFeature feature)
        {
            if (feature == null || _sorted.IndexOf(feature) >= 0)
                return;
            _sorted.Add(new GdtVerifiedFeature(feature));
            GdtAppliedFeatureCollection subs = SubFeatures(feature);
            for (int i = 0; subs != null && i < subs.Count; i++)
                Wrap(subs[i].Feature);
        }

        private static GdtAppliedFeatureCollection SubFeatures(GdtFeature feature)
        {
            if (feature is GdtPattern)
                return ((GdtPattern)feature).GetSubFeatures();
            if (feature is GdtCompoundFeature)
                return ((GdtCompoundFeature)feature).GetSubFeatures();
            return null;
        }

        /// <summary>
        /// Fills tolerances with the annotations applied to the feature, and to the patterns and
        /// compound features it is a member of.
        /// </summary>
        public static void AppliedTolerances(GdtFeature feature, GdtObjectCollection tolerances)
        {
            GdtObjectCollection own = feature.GetAppliedAnnotations();
            foreach (GdtObject o in own)
                tolerances.Add(o);
            foreach (GdtObject composite in feature.GetAppliedFeatures())
                if (composite is GdtPattern || composite is GdtCompoundHole)
                    foreach (GdtObject o in ((GdtFeature)composite).GetAppliedAnnotations())
                        if (((GdtAnnotation)o).Feature == composite)
                            tolerances.Add(o);
        }

        /// <summary>Resets the feature's controls and sets its frame and required size tolerances.</summary>
        public static void InitializeFeature(GdtVerifiedFeature vf, GeoVector vector)
        {
            GeoPoint p;
            GeoVector v;
            vf.Feature.OriginData(out p, out v);
            p = p ?? new GeoPoint(0, 0, 0);
            GeoUnitVector z = v != null ? new GeoUnitVector(v.I, v.J, v.K) : vector != null ? new GeoUnitVector(vector.I, vector.J, vector.K) : new GeoUnitVector(0, 0, 1);
            GeoUnitVector x = z.PerpVector();
            vf.FeatureReferenceFrame = new GeoTransform(p, x, z.Cross(x));
            foreach (GdtAnnotationCollection c in vf.Locations)
                c.Clear();
            vf.SizeControls.Clear();
            vf.FormControls.Clear();
            vf.RequiredSizeConstraint.Clear();
            foreach (Type t in SizeKinds(vf.Feature))
                vf.RequiredSizeConstraint.Add(t);
        }

        private static Type[] SizeKinds(GdtFeature f)
        {
            if (f is GdtPattern && ((GdtPattern)f).GetSubFeatures().Count > 0)
                return SizeKinds(((GdtPattern)f).GetSubFeatures()[0].Feature);
            if (f is GdtSimpleCylinder || f is GdtSimpleCircle || f is GdtSimpleSphere || f is GdtSimpleTorus)
                return new[] { typeof(GdtDiameter) };
            if (f is GdtSimpleCone)
                return new[] { typeof(GdtConeAngle) };
            if (f is GdtSimpleClosedSlot || f is GdtSimpleNotch || f is GdtSimpleEllipse || f is GdtCompoundClosedSlot3D || f is GdtCompoundNotch)
                return new[] { typeof(GdtWidth), typeof(GdtLength) };
            if (f is GdtOpenSlot || f is GdtCompoundWidth)
                return new[] { typeof(GdtWidth) };
            if (f is GdtCompoundWedge)
                return new[] { typeof(GdtAngleSize) };
            if (f is GdtFillet)
                return new[] { typeof(GdtRadius) };
            return new Type[0];
        }

        /// <summary>
        /// The direction a distance is measured along: the one set on it, else the named axis,
        /// else the origin plane's normal, else from the origin square to its axis to the feature.
        /// </summary>
        public static GeoUnitVector DistanceBetweenDirectionVector(GdtDistanceBetween distanceBetween)
        {
            GeoPoint po = null, pf = null;
            GeoVector vo = null, vf;
            GdtFeature.GdtDistanceBetweenOriginType type = GdtFeature.GdtDistanceBetweenOriginType.DstBtwn_None;
            if (distanceBetween.OriginFeature != null)
                type = distanceBetween.OriginFeature.OriginData(out po, out vo);
            GeoUnitVector dir = distanceBetween.DirectionFor(type, vo);
            if (dir != null)
                return dir;
            if (distanceBetween.Feature != null)
                distanceBetween.Feature.OriginData(out pf, out vf);
            if (po == null || pf == null)
                return new GeoUnitVector();
            GeoVector d = new GeoVector(po, pf);
            if (vo != null)
            {
                GeoUnitVector a = new GeoUnitVector(vo.I, vo.J, vo.K);
                double s = d.Dot(a);
                d = new GeoVector(d.I - s * a.I, d.J - s * a.J, d.K - s * a.K);
            }
            return new GeoUnitVector(d.I, d.J, d.K);
        }

        /// <summary>Puts the tolerance into the controls of vf that it constrains.</summary>
        public void OverControlCompare(GdtVerifiedFeature vf, GdtAnnotation annotation)
        {
            if (annotation == null || annotation is GdtDatum)
                return;
            GdtDistanceBetween db = annotation as GdtDistanceBetween;
            if (db != null)
            {
                GeoUnitVector d = DistanceBetweenDirectionVector(db);
                GeoTransform t = vf.FeatureReferenceFrame;
                GeoVector[] axes = { t.XAxis, t.YAxis, t.ZAxis };
                int best = 0;
                for (int k = 1; k < 3; k++)
                    if (Math.Abs(axes[k].Dot(d)) > Math.Abs(axes[best].Dot(d)))
                        best = k;
                if (annotation.Feature == vf.Feature || IsMember(vf.Feature, annotation.Feature))
                    vf.Locations[best].Add(annotation);
                else if (db.OriginFeature == vf.Feature)
                    SetOriginConstraint(vf, best);
                return;
            }
            if (annotation.Feature != vf.Feature && !IsMember(vf.Feature, annotation.Feature))
                return;
            if (annotation is GdtDimensionTolerance)
            {
                vf.SizeControls.Add(annotation);
                return;
            }
            GdtWithDatums wd = annotation as GdtWithDatums;
            bool located = annotation is GdtPosition || annotation is GdtCircularRunout || annotation is GdtTotalRunout
                || (annotation is GdtProfile && wd.GetPrimaryDatums().Count > 0);
            bool oriented = located || annotation is GdtOrientation || annotation is GdtAngleBetween || annotation is GdtTangency;
            GdtAnnotationCollection[] loc = vf.Locations;
            for (int k = 0; k < 3; k++)
            {
                if (located)
                    loc[k].Add(annotation);
                if (oriented)
                    loc[k + 3].Add(annotation);
            }
            if (!(annotation is GdtPosition))
                vf.FormControls.Add(annotation);
        }

        private static bool IsMember(GdtFeature feature, GdtFeature composite)
        {
            return composite != null && feature.GetAppliedFeatures().Count > 0 && Contains(feature.GetAppliedFeatures(), composite);
        }

        private static bool Contains(GdtObjectCollection col, GdtObject o)
        {
            foreach (GdtObject x in col)
                if (x == o)
                    return true;
            return false;
        }

        private static void SetOriginConstraint(GdtVerifiedFeature vf, int axis)
        {
            if (axis == 0) vf.XOriginConstraint = true;
            if (axis == 1) vf.YOriginConstraint = true;
            if (axis == 2) vf.ZOriginConstraint = true;
        }

        /// <summary>
        /// Sets the controlled flags of the feature at index: a direction is controlled when a
        /// tolerance controls it or when it does not matter for the feature's kind (along a plane,
        /// along and about an axis).
        /// </summary>
        public void FeatureConstraints(int index, object arg)
        {
            GdtVerifiedFeature vf = _sorted[index];
            GeoPoint p;
            GeoVector v;
            GdtFeature.GdtDistanceBetweenOriginType type = vf.Feature.OriginData(out p, out v);
            bool plane = type == GdtFeature.GdtDistanceBetweenOriginType.Plane;
            bool axis = type == GdtFeature.GdtDistanceBetweenOriginType.Line;
            bool point = type == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_POINT || type == GdtFeature.GdtDistanceBetweenOriginType.PointOnLine;
            bool[] matters =
            {
                axis || point, axis || point, plane || point,
                plane || axis, plane || axis, false,
            };
            GdtAnnotationCollection[] loc = vf.Locations;
            bool[] controlled = new bool[6];
            for (int k = 0; k < 6; k++)
                controlled[k] = loc[k].Count > 0 || !matters[k];
            vf.XControlled = controlled[0];
            vf.YControlled = controlled[1];
            vf.ZControlled = controlled[2];
            vf.RxControlled = controlled[3];
            vf.RyControlled = controlled[4];
            vf.RzControlled = controlled[5];
            vf.SizeControlled = vf.SizeControls.Count > 0 || vf.RequiredSizeConstraint.Count == 0;
            vf.FormControlled = vf.FormControls.Count > 0;
        }
    }
}
