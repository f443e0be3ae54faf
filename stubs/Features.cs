// Stand-in for the maker's GD&T analysis library (namespace MidaVex.GdtAnalysis): the objects and
// features that src/ uses. Each holds what a host sets on it and hands it back; what is derived
// (origin data, links between features and annotations) is computed from that.
using System;
using System.Collections;
using System.Collections.Generic;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysis
{
    /// <summary>Marks the features that are measured by points on their own surface.</summary>
    public interface IMeasurePoints { }

    public enum GdtActualNominal { GdtNominal = 0, NOMINAL = 0, Nominal = 0, _ACTUAL = 1 }

    public class GdtObject
    {
        private readonly List<GdtObject> _appliedAnnotations = new List<GdtObject>();

        public enum GdtStandard { ASME, ISO }

        public string Name { get; set; }
        public int Tag { get; set; }

        /// <summary>The annotations that are applied to this object (as feature, origin or datum).</summary>
        public GdtObjectCollection GetAppliedAnnotations()
        {
            GdtObjectCollection ret = new GdtObjectCollection();
            foreach (GdtObject o in _appliedAnnotations)
                if (((GdtAnnotation)o).References(this))
                    ret.Add(o);
            return ret;
        }

        internal void Link(GdtAnnotation annotation)
        {
            if (!_appliedAnnotations.Contains(annotation))
                _appliedAnnotations.Add(annotation);
        }

        internal void Unlink(GdtAnnotation annotation)
        {
            _appliedAnnotations.Remove(annotation);
        }
    }

    public abstract class GdtFeature : GdtObject
    {
        private readonly List<GdtObject> _usedBy = new List<GdtObject>();

        // Synonyms from older names share one value: 1 a direction to measure along, 2 an axis,
        // 3 a point, 4 a point with a direction, 0 nothing to measure from.
        public enum GdtDistanceBetweenOriginType
        {
            DstBtwn_None = 0, COMPLEX = 0,
            DstBtwn_True_Dir = 1, Plane = 1, ALONG_NORMAL = 1,
            DstBtwn_Arb_Dir = 2, Line = 2, DBO_POINT_LINE = 2, PARALLEL = 2,
            DBO_POINT_POINT = 3,
            PointOnLine = 4
        }

        /// <summary>An axis gives its direction (EUSIN_ACTUAL), a plane its normal (EUSIN_NORMAL).</summary>
        public enum GdtAngleBetweenOriginType { EUSIN_NONE, EUSIN_ACTUAL, EUSIN_NORMAL }

        /// <summary>
        /// Fills origin and direction with the nominal point and direction that distances are
        /// measured from, and returns what kind of origin the feature is.
        /// </summary>
        public GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal an, GeoPoint origin, GeoUnitVector direction)
        {
            GeoPoint p;
            GeoVector v;
            GdtDistanceBetweenOriginType type = OriginData(out p, out v);
            if (p != null)
                origin.XYZ(p.X, p.Y, p.Z);
            if (v != null)
                direction.IJK(v.I, v.J, v.K);
            return type;
        }

        public GdtAngleBetweenOriginType AngleBetweenOriginData(GdtActualNominal an, GeoUnitVector direction)
        {
            GeoPoint p;
            GeoVector v;
            GdtDistanceBetweenOriginType type = OriginData(out p, out v);
            if (v == null || (type != GdtDistanceBetweenOriginType.Line && type != GdtDistanceBetweenOriginType.Plane))
                return GdtAngleBetweenOriginType.EUSIN_NONE;
            direction.IJK(v.I, v.J, v.K);
            return type == GdtDistanceBetweenOriginType.Line ? GdtAngleBetweenOriginType.EUSIN_ACTUAL : GdtAngleBetweenOriginType.EUSIN_NORMAL;
        }

        /// <summary>The nominal shape of a feature with an axis (cylinder, cone, slot, ...), or null.</summary>
        protected GeoAxisShape NomShape { get; set; }

        /// <summary>A feature with an axis is measured from its axis; one with no geometry from nothing.</summary>
        internal virtual GdtDistanceBetweenOriginType OriginData(out GeoPoint origin, out GeoVector direction)
        {
            return Axis(NomShape, out origin, out direction);
        }

        internal static GdtDistanceBetweenOriginType Along(GeoPlane p, out GeoPoint origin, out GeoVector direction)
        {
            origin = p == null ? null : new GeoPoint(p.X, p.Y, p.Z);
            direction = p == null ? null : new GeoVector(p.I, p.J, p.K);
            return p == null ? GdtDistanceBetweenOriginType.DstBtwn_None : GdtDistanceBetweenOriginType.Plane;
        }

        internal static GdtDistanceBetweenOriginType Axis(GeoAxisShape a, out GeoPoint origin, out GeoVector direction)
        {
            origin = a == null ? null : new GeoPoint(a.X, a.Y, a.Z);
            direction = a == null ? null : new GeoVector(a.I, a.J, a.K);
            return a == null ? GdtDistanceBetweenOriginType.DstBtwn_None : GdtDistanceBetweenOriginType.Line;
        }

        /// <summary>The composite features (extrudes, patterns, intersections, ...) this feature is part of.</summary>
        public GdtObjectCollection GetAppliedFeatures()
        {
            GdtObjectCollection ret = new GdtObjectCollection();
            foreach (GdtObject o in _usedBy)
                ret.Add(o);
            return ret;
        }

        internal void UsedBy(GdtFeature composite)
        {
            if (!_usedBy.Contains(composite))
                _usedBy.Add(composite);
        }

        /// <summary>Adds a sub-feature to this composite feature.</summary>
        protected GdtAppliedFeatureCollection SubFeatures(GdtAppliedFeatureCollection col)
        {
            col.Owner = this;
            return col;
        }

        protected T Part<T>(T feature) where T : GdtFeature
        {
            if (feature != null)
                feature.UsedBy(this);
            return feature;
        }
    }

    public class GdtAppliedFeature
    {
        public GdtAppliedFeature(GdtFeature feature, GdtActualNominal actualNominal)
        {
            Feature = feature;
        }
        public GdtFeature Feature { get; private set; }
    }

    public class GdtAppliedFeatureCollection : IEnumerable
    {
        private readonly List<GdtAppliedFeature> _items = new List<GdtAppliedFeature>();
        internal GdtFeature Owner { get; set; }
        public int Count { get { return _items.Count; } }
        public GdtAppliedFeature this[int index] { get { return _items[index]; } }
        /// <summary>Adds a sub-feature; the feature then lists the owner among its applied features.</summary>
        public void Add(GdtFeature feature)
        {
            _items.Add(new GdtAppliedFeature(feature, GdtActualNominal.Nominal));
            if (Owner != null)
                feature.UsedBy(Owner);
        }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class GdtObjectCollection : IEnumerable
    {
        private readonly List<GdtObject> _items = new List<GdtObject>();
        public int Count { get { return _items.Count; } }
        public GdtObject this[int index] { get { return _items[index]; } }
        public void Add(GdtObject obj) { _items.Add(obj); }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class GdtFeatureCollection : IEnumerable
    {
        private readonly List<GdtFeature> _items = new List<GdtFeature>();
        public int Count { get { return _items.Count; } }
        public GdtFeature this[int index] { get { return _items[index]; } }
        /// <summary>The feature of that name, or null.</summary>
        public GdtFeature this[string name] { get { return _items.Find(f => f.Name == name); } }
        public void Add(GdtFeature feature) { _items.Add(feature); }
        public void Clear() { _items.Clear(); }
        public bool Contains(GdtFeature feature) { return _items.Contains(feature); }
        public void RemoveAt(int index) { _items.RemoveAt(index); }
        public int IndexOf(GdtFeature feature) { return _items.IndexOf(feature); }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    // ---- planes ----

    public class GdtSimplePlane : GdtFeature
    {
        private GeoPlane _plane;
        public GeoPlane GetNomPlane() { return _plane; }
        public void SetNomPlane(GeoPlane plane) { _plane = plane; }
        internal override GdtDistanceBetweenOriginType OriginData(out GeoPoint origin, out GeoVector direction)
        {
            return Along(_plane, out origin, out direction);
        }
    }

    public class GdtPlane : GdtSimplePlane, IMeasurePoints
    {
        public double NomLength { get; set; }
        public double NomWidth { get; set; }
        public GeoPoint NomOrigin { get; private set; }
        public GeoUnitVector NomLongitude { get; private set; }
        public void SetNomOrigin(GeoPoint origin) { NomOrigin = origin; }
        public void SetNomLongitude(GeoUnitVector longitude) { NomLongitude = longitude; }
    }

    public class GdtBestfitPlane : GdtSimplePlane
    {
        private readonly GdtAppliedFeatureCollection _subs;
        public GdtBestfitPlane() { _subs = SubFeatures(new GdtAppliedFeatureCollection()); }
        public double NomLength { get; set; }
        public double NomWidth { get; set; }
        public GdtAppliedFeatureCollection GetSubFeatures() { return _subs; }
    }

    public class GdtReferencePlane : GdtSimplePlane { public double NomLength { get; set; } public double NomWidth { get; set; } }
    public class GdtMidPlane : GdtSimplePlane { public double NomLength { get; set; } public double NomWidth { get; set; } }
    public class GdtOffsetPlane : GdtSimplePlane { public double NomLength { get; set; } public double NomWidth { get; set; } }
    public class GdtPerpendicularPlane : GdtSimplePlane { public double NomLength { get; set; } public double NomWidth { get; set; } }
    public class GdtParallelPlane : GdtSimplePlane { public double NomLength { get; set; } public double NomWidth { get; set; } }
    public class GdtTangentPlane : GdtSimplePlane { public double NomLength { get; set; } public double NomWidth { get; set; } }

    // ---- cylinders, cones, spheres, tori ----

    /// <summary>A feature of revolution bounded by a top and a bottom plane.</summary>
    public abstract class GdtEndedFeature : GdtFeature
    {
        private GeoPlane _top, _bottom;
        public GeoPlane GetNomTop() { return _top; }
        public GeoPlane GetNomBottom() { return _bottom; }
        public void SetNomTop(GeoPlane top) { _top = top; }
        public void SetNomBottom(GeoPlane bottom) { _bottom = bottom; }
    }

    public class GdtSimpleCylinder : GdtEndedFeature
    {
        public GeoCylinder GetNomCylinder() { return (GeoCylinder)NomShape; }
        public void SetNomCylinder(GeoCylinder cylinder) { NomShape = cylinder; }
    }

    public class GdtCylinder : GdtSimpleCylinder, IMeasurePoints
    {
        public bool IsInner { get; set; }
        public bool IsThreaded { get; set; }
        public bool IsBlind { get; set; }
    }

    public class GdtBestfitCylinder : GdtSimpleCylinder { }

    public class GdtSimpleCone : GdtEndedFeature
    {
        public GeoCone GetNomCone() { return (GeoCone)NomShape; }
        public void SetNomCone(GeoCone cone) { NomShape = cone; }
    }

    public class GdtCone : GdtSimpleCone, IMeasurePoints
    {
        public bool IsInner { get; set; }
    }

    public class GdtBestfitCone : GdtSimpleCone { }

    public class GdtSimpleSphere : GdtFeature
    {
        private GeoSphere _sphere;
        public GeoSphere GetNomSphere() { return _sphere; }
        public void SetNomSphere(GeoSphere sphere) { _sphere = sphere; }
        internal override GdtDistanceBetweenOriginType OriginData(out GeoPoint origin, out GeoVector direction)
        {
            origin = _sphere == null ? null : new GeoPoint(_sphere.X, _sphere.Y, _sphere.Z);
            direction = null;
            return _sphere == null ? GdtDistanceBetweenOriginType.DstBtwn_None : GdtDistanceBetweenOriginType.DBO_POINT_POINT;
        }
    }

    public class GdtSphere : GdtSimpleSphere, IMeasurePoints
    {
        public bool IsInner { get; set; }
    }

    public class GdtSimpleTorus : GdtFeature
    {
        public GeoTorus GetNomTorus() { return (GeoTorus)NomShape; }
        public void SetNomTorus(GeoTorus torus) { NomShape = torus; }
    }

    public class GdtTorus : GdtSimpleTorus, IMeasurePoints { }

    public class GdtSurfaceOfRevolution : GdtFeature, IMeasurePoints
    {
        private GeoLine _axis;
        public GeoLine GetNomAxis() { return _axis; }
        public void SetNomAxis(GeoLine axis) { _axis = axis; }
    }

    // ---- circles, ellipses, lines, points ----

    public class GdtSimpleCircle : GdtFeature
    {
        public GeoCircle GetNomCircle() { return (GeoCircle)NomShape; }
        public void SetNomCircle(GeoCircle circle) { NomShape = circle; }
    }

    public class GdtCircle : GdtSimpleCircle, IMeasurePoints
    {
        public bool IsThreaded { get; set; }
    }

    public class GdtArc : GdtSimpleCircle, IMeasurePoints { }
    public class GdtIntersectCircle : GdtSimpleCircle { }

    public class GdtSimpleEllipse : GdtFeature
    {
        public GeoEllipse GetNomEllipse() { return (GeoEllipse)NomShape; }
        public void SetNomEllipse(GeoEllipse ellipse) { NomShape = ellipse; }
    }

    public class GdtEllipse : GdtSimpleEllipse, IMeasurePoints { }

    public class GdtSimpleLine : GdtFeature
    {
        private GeoLine _line;
        public GeoLine GetNomLine() { return _line; }
        public void SetNomLine(GeoLine line) { _line = line; }
        internal override GdtDistanceBetweenOriginType OriginData(out GeoPoint origin, out GeoVector direction)
        {
            origin = _line == null ? null : new GeoPoint(_line.X, _line.Y, _line.Z);
            direction = _line == null ? null : new GeoVector(_line.I, _line.J, _line.K);
            return _line == null ? GdtDistanceBetweenOriginType.DstBtwn_None : GdtDistanceBetweenOriginType.Line;
        }
    }

    public class GdtLine : GdtSimpleLine, IMeasurePoints
    {
        private GeoUnitVector _normal;
        public GeoUnitVector GetNomNormal() { return _normal; }
        public void SetNomNormal(GeoUnitVector normal) { _normal = normal; }
    }

    /// <summary>The line where two planes meet.</summary>
    public class GdtIntersectLine : GdtSimpleLine
    {
        private GdtAppliedFeature _f1, _f2;
        public GdtAppliedFeature GetPlaneFeature1() { return _f1; }
        public GdtAppliedFeature GetPlaneFeature2() { return _f2; }
        public void SetPlaneFeatures(GdtFeature plane1, GdtFeature plane2)
        {
            _f1 = new GdtAppliedFeature(Part(plane1), GdtActualNominal.Nominal);
            _f2 = new GdtAppliedFeature(Part(plane2), GdtActualNominal.Nominal);
        }
    }

    public class GdtSimplePoint : GdtFeature
    {
        private GeoPoint _point;
        private GeoUnitVector _vector;
        public GeoPoint GetNomPoint() { return _point; }
        public GeoUnitVector GetNomVector() { return _vector; }
        public void SetNomPoint(GeoPoint point) { _point = point; }
        public void SetNomVector(GeoUnitVector vector) { _vector = vector; }
        internal override GdtDistanceBetweenOriginType OriginData(out GeoPoint origin, out GeoVector direction)
        {
            origin = _point;
            direction = _vector;
            if (_point == null)
                return GdtDistanceBetweenOriginType.DstBtwn_None;
            return _vector == null ? GdtDistanceBetweenOriginType.DBO_POINT_POINT : GdtDistanceBetweenOriginType.PointOnLine;
        }
    }

    public class GdtPoint : GdtSimplePoint, IMeasurePoints { }

    /// <summary>The point where two features meet.</summary>
    public class GdtIntersectPoint : GdtSimplePoint
    {
        public void SetFeature1(GdtAppliedFeature feature) { Part(feature.Feature); }
        public void SetFeature2(GdtAppliedFeature feature) { Part(feature.Feature); }
    }

    // ---- surfaces, fillets, chamfers ----

    public class GdtCurve : GdtFeature, IMeasurePoints { }
    public class GdtSurface : GdtFeature, IMeasurePoints { }

    public class GdtFillet : GdtFeature, IMeasurePoints
    {
        public bool IsInner { get; set; }
        public double Radius { get; set; }
    }

    public class GdtChamfer : GdtFeature, IMeasurePoints
    {
        public enum GdtChamferType { NORMAL_CHAMFER, ASYMMETRIC }
        public GdtChamferType Type { get; set; }
    }

    // ---- slots and notches ----

    public class GdtSimpleClosedSlot : GdtEndedFeature
    {
        public GeoClosedSlot GetNomClosedSlot() { return (GeoClosedSlot)NomShape; }
        public void SetNomClosedSlot(GeoClosedSlot slot) { NomShape = slot; }
    }

    public class GdtClosedSlot : GdtSimpleClosedSlot, IMeasurePoints { }

    public class GdtClosedSlot3D : GdtSimpleClosedSlot, IMeasurePoints
    {
        public bool IsInner { get; set; }
    }

    public class GdtOpenSlot : GdtFeature, IMeasurePoints
    {
        public GeoOpenSlot GetNomOpenSlot() { return (GeoOpenSlot)NomShape; }
        public void SetNomOpenSlot(GeoOpenSlot slot) { NomShape = slot; }
        public double NomLength { get; set; }
        public double NomHeight { get; set; }
    }

    public class GdtSimpleNotch : GdtFeature
    {
        public GeoNotch GetNomNotch() { return (GeoNotch)NomShape; }
        public void SetNomNotch(GeoNotch notch) { NomShape = notch; }
    }

    public class GdtNotch : GdtSimpleNotch, IMeasurePoints
    {
        private GdtFeature _openSide;
        public GdtFeature GetOpenSideReferenceFeature() { return _openSide; }
        public void SetOpenSideReferenceFeature(GdtFeature feature) { _openSide = Part(feature); }
    }

    // ---- compound features and extrudes ----

    /// <summary>A feature made of sub-features, with an optional bottom when it is blind.</summary>
    public abstract class GdtCompoundFeature : GdtFeature
    {
        private readonly GdtAppliedFeatureCollection _subs;
        private GdtFeature _bottom;
        protected GdtCompoundFeature() { _subs = SubFeatures(new GdtAppliedFeatureCollection()); }
        public GdtAppliedFeatureCollection GetSubFeatures() { return _subs; }
        public GdtFeature GetBottomFeature() { return _bottom; }
        public void SetBottomFeature(GdtFeature bottom) { _bottom = Part(bottom); }
        public bool IsBlind { get { return _bottom != null; } }
    }

    public class GdtCompoundHole : GdtCompoundFeature
    {
        public enum GdtCompoundHoleType { MatingInternalFeature, COUNTERDRILL, COUNTERBORE, COUNTERSINK }
        private GdtCompoundHoleType _type;
        private GdtFeature _reference;
        public GdtCompoundHoleType CompoundType() { return _type; }
        public void SetCompoundType(GdtCompoundHoleType type) { _type = type; }
        public GdtFeature GetReferenceFeature() { return _reference; }
        public void SetReferenceFeature(GdtFeature feature) { _reference = Part(feature); }
        internal override GdtDistanceBetweenOriginType OriginData(out GeoPoint origin, out GeoVector direction)
        {
            foreach (GdtAppliedFeature f in GetSubFeatures())
                if (f.Feature is GdtSimpleCylinder || f.Feature is GdtSimpleCone)
                    return f.Feature.OriginData(out origin, out direction);
            return base.OriginData(out origin, out direction);
        }
    }

    /// <summary>A compound feature bounded by two side planes.</summary>
    public abstract class GdtTwoPlaneFeature : GdtCompoundFeature
    {
        private GdtPlane _p1, _p2;
        public GdtPlane GetPlaneFeature1() { return _p1; }
        public GdtPlane GetPlaneFeature2() { return _p2; }
        public void SetPlaneFeatures(GdtPlane plane1, GdtPlane plane2) { _p1 = Part(plane1); _p2 = Part(plane2); }
        public double NomLength { get; set; }
        public double NomHeight { get; set; }
    }

    public class GdtCompoundClosedSlot3D : GdtTwoPlaneFeature
    {
        private GeoPlane _top, _bottomPlane;
        private IMeasurePoints _end1, _end2;
        public GeoClosedSlot GetNomClosedSlot() { return (GeoClosedSlot)NomShape; }
        public void SetNomClosedSlot(GeoClosedSlot slot) { NomShape = slot; }
        public GeoPlane GetNomTop() { return _top; }
        public GeoPlane GetNomBottom() { return _bottomPlane; }
        public void SetNomTop(GeoPlane top) { _top = top; }
        public void SetNomBottom(GeoPlane bottom) { _bottomPlane = bottom; }
        public IMeasurePoints GetEndFeature1() { return _end1; }
        public IMeasurePoints GetEndFeature2() { return _end2; }
        public void SetEndFeatures(GdtFeature end1, GdtFeature end2) { _end1 = (IMeasurePoints)Part(end1); _end2 = (IMeasurePoints)Part(end2); }
    }

    public class GdtCompoundNotch : GdtTwoPlaneFeature
    {
        private GdtFeature _openSide;
        private IMeasurePoints _closedEnd;
        public GeoNotch GetNomNotch() { return (GeoNotch)NomShape; }
        public void SetNomNotch(GeoNotch notch) { NomShape = notch; }
        public GdtFeature GetOpenSideReferenceFeature() { return _openSide; }
        public void SetOpenSideReferenceFeature(GdtFeature feature) { _openSide = Part(feature); }
        public IMeasurePoints GetClosedEndFeature() { return _closedEnd; }
        public void SetClosedEndFeature(GdtFeature feature) { _closedEnd = (IMeasurePoints)Part(feature); }
    }

    public class GdtCompoundWedge : GdtTwoPlaneFeature
    {
        private GdtFeature _intersect;
        public GeoWedge GetNomCompoundWedge() { return (GeoWedge)NomShape; }
        public void SetNomCompoundWedge(GeoWedge wedge) { NomShape = wedge; }
        public GdtFeature GetIntersectPlaneFeature() { return _intersect; }
        public void SetIntersectPlaneFeature(GdtFeature feature) { _intersect = Part(feature); }
    }

    public class GdtCompoundWidth : GdtTwoPlaneFeature
    {
        public GeoOpenSlot GetNomCompoundWidth() { return (GeoOpenSlot)NomShape; }
        public void SetNomCompoundWidth(GeoOpenSlot width) { NomShape = width; }
    }

    public class GdtExtrude : GdtCompoundFeature
    {
        private GeoUnitVector _normal;
        public GeoUnitVector GetNomNormal() { return _normal; }
        public void SetNomNormal(GeoUnitVector normal) { _normal = normal; }
        /// <summary>An extrude is measured along its normal from its first sub-feature.</summary>
        internal override GdtDistanceBetweenOriginType OriginData(out GeoPoint origin, out GeoVector direction)
        {
            GeoVector v;
            origin = null;
            if (GetSubFeatures().Count > 0)
                GetSubFeatures()[0].Feature.OriginData(out origin, out v);
            direction = _normal == null ? null : new GeoVector(_normal.I, _normal.J, _normal.K);
            return _normal == null ? GdtDistanceBetweenOriginType.DstBtwn_None : GdtDistanceBetweenOriginType.Plane;
        }
    }
}
