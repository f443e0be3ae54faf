// Stand-in for the maker's GD&T analysis library (namespace MidaVex.GdtAnalysis): annotations,
// datums, dimensions and patterns. They hold what is set on them; Check, the nominal datum frame,
// its degrees of freedom, nominal distances and circular patterns are computed from the features.
using System;
using System.Collections;
using System.Collections.Generic;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysis
{
    public enum GdtMCM { eNone = 0, msNone = 0, NONE_APPLIES = 0, RFS = 1, MMC = 2, msMaximum = 2, MMCSymbol = 2, LMC = 3 }

    public class GdtAnnotationCollection : IEnumerable
    {
        private readonly List<GdtAnnotation> _items = new List<GdtAnnotation>();
        public int Count { get { return _items.Count; } }
        public GdtAnnotation this[int index] { get { return _items[index]; } }
        public void Add(GdtAnnotation annotation) { _items.Add(annotation); }
        public void Remove(GdtAnnotation annotation) { _items.Remove(annotation); }
        public void Remove(int index) { _items.RemoveAt(index); }
        public bool Contains(GdtAnnotation annotation) { return _items.Contains(annotation); }
        public void Clear() { _items.Clear(); }
        /// <summary>Puts every annotation of this collection into target at position index.</summary>
        public void CopyTo(GdtAnnotationCollection target, int index)
        {
            target._items.InsertRange(index, _items);
        }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public abstract class GdtAnnotation : GdtObject
    {
        private GdtFeature _feature;

        /// <summary>The toleranced feature; setting it links this annotation to the feature.</summary>
        public GdtFeature Feature
        {
            get { return _feature; }
            set { GdtFeature old = _feature; _feature = value; Relink(old, value); }
        }

        /// <summary>Called once a reference has changed from old to now: links now, and unlinks old
        /// when this annotation no longer refers to it at all.</summary>
        protected void Relink(GdtObject old, GdtObject now)
        {
            if (now != null)
                now.Link(this);
            if (old != null && old != now && !References(old))
                old.Unlink(this);
        }

        /// <summary>True when this annotation still refers to obj as feature, origin or datum.</summary>
        internal virtual bool References(GdtObject obj) { return obj == _feature; }

        internal virtual void Release()
        {
            Feature = null;
        }

        /// <summary>True when the annotation is complete enough to be evaluated.</summary>
        public virtual bool Check() { return _feature != null; }

        /// <summary>The features that this annotation is measured from.</summary>
        public virtual GdtFeatureCollection GetControllingFeatures() { return new GdtFeatureCollection(); }

        /// <summary>A short label of the annotation's kind, such as "Flatness".</summary>
        public override string ToString()
        {
            string name = GetType().Name;
            return name.StartsWith("Gdt") ? name.Substring(3) : name;
        }
    }

    // ---- datums ----

    public class GdtDatum : GdtAnnotation
    {
        public string DatumIdentifier { get; set; }
    }

    public class GdtAppliedDatum
    {
        public GdtAppliedDatum(GdtDatum datum) : this(datum, GdtMCM.RFS) { }
        public GdtAppliedDatum(GdtDatum datum, GdtMCM modifier)
        {
            Datum = datum;
            Modifier = modifier;
        }
        public GdtDatum Datum { get; private set; }
        public GdtMCM Modifier { get; private set; }
    }

    public class GdtCommonDatumGroup : IEnumerable
    {
        private readonly List<GdtAppliedDatum> _items = new List<GdtAppliedDatum>();
        internal GdtCommonDatumGroup(IEnumerable<GdtAppliedDatum> datums) { _items.AddRange(datums); }
        public GdtAppliedDatum this[int index] { get { return _items[index]; } }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class GdtAppliedDatumCollection
    {
        private readonly List<GdtAppliedDatum> _items = new List<GdtAppliedDatum>();
        public int Count { get { return _items.Count; } }
        public GdtAppliedDatum this[int index] { get { return _items[index]; } set { _items[index] = value; } }
        public void Add(GdtAppliedDatum datum) { _items.Add(datum); }
        public void Clear() { _items.Clear(); }
        internal bool Contains(GdtObject datum) { return _items.Exists(d => d.Datum == datum); }
        /// <summary>Two or more datums in one tier make a common datum (such as A-B).</summary>
        public bool IsUsingCommonDatumGroup { get { return _items.Count > 1; } }
        public List<GdtCommonDatumGroup> CommonDatumGroup
        {
            get
            {
                List<GdtCommonDatumGroup> ret = new List<GdtCommonDatumGroup>();
                if (IsUsingCommonDatumGroup)
                    ret.Add(new GdtCommonDatumGroup(_items));
                return ret;
            }
        }
    }

    /// <summary>An annotation with a datum reference frame of up to three tiers.</summary>
    public abstract class GdtWithDatums : GdtAnnotation
    {
        private GdtAppliedDatumCollection _pri = new GdtAppliedDatumCollection();
        private GdtAppliedDatumCollection _sec = new GdtAppliedDatumCollection();
        private GdtAppliedDatumCollection _ter = new GdtAppliedDatumCollection();

        public void SetPrimaryDatums(GdtAppliedDatumCollection datums) { GdtAppliedDatumCollection old = _pri; _pri = datums ?? new GdtAppliedDatumCollection(); Relink(old, _pri); }
        public void SetSecondaryDatums(GdtAppliedDatumCollection datums) { GdtAppliedDatumCollection old = _sec; _sec = datums ?? new GdtAppliedDatumCollection(); Relink(old, _sec); }
        public void SetTertiaryDatums(GdtAppliedDatumCollection datums) { GdtAppliedDatumCollection old = _ter; _ter = datums ?? new GdtAppliedDatumCollection(); Relink(old, _ter); }
        public GdtAppliedDatumCollection GetPrimaryDatums() { return _pri; }
        public GdtAppliedDatumCollection GetSecondaryDatums() { return _sec; }
        public GdtAppliedDatumCollection GetTertiaryDatums() { return _ter; }

        private void Relink(GdtAppliedDatumCollection old, GdtAppliedDatumCollection now)
        {
            for (int i = 0; i < now.Count; i++)
                Relink(null, now[i].Datum);
            for (int i = 0; i < old.Count; i++)
                Relink(old[i].Datum, null);
        }

        private IEnumerable<GdtAppliedDatumCollection> Tiers() { yield return _pri; yield return _sec; yield return _ter; }

        internal override bool References(GdtObject obj)
        {
            foreach (GdtAppliedDatumCollection tier in Tiers())
                if (tier.Contains(obj))
                    return true;
            return base.References(obj);
        }

        internal override void Release()
        {
            SetPrimaryDatums(null);
            SetSecondaryDatums(null);
            SetTertiaryDatums(null);
            base.Release();
        }

        /// <summary>Complete when it has a feature and every datum it references sits on a feature.</summary>
        public override bool Check()
        {
            foreach (GdtAppliedDatumCollection tier in Tiers())
                for (int i = 0; i < tier.Count; i++)
                    if (tier[i] == null || tier[i].Datum == null || tier[i].Datum.Feature == null)
                        return false;
            return base.Check();
        }

        public override GdtFeatureCollection GetControllingFeatures()
        {
            GdtFeatureCollection ret = new GdtFeatureCollection();
            foreach (GdtAppliedDatumCollection tier in Tiers())
                for (int i = 0; i < tier.Count; i++)
                    if (tier[i].Datum.Feature != null && !ret.Contains(tier[i].Datum.Feature))
                        ret.Add(tier[i].Datum.Feature);
            return ret;
        }

        /// <summary>
        /// The nominal datum reference frame: z from the primary's normal or axis, x fixed by the
        /// next tier that orients it, the origin where the datum features meet. Null without a
        /// primary, or when a tier that is set fixes nothing the tiers before it left free.
        /// </summary>
        public GeoTransform VerifyNominalDatums()
        {
            DatumFrame f = DatumFrame.Build(Tiers());
            return f == null ? null : f.Frame;
        }

        /// <summary>
        /// In the datum frame's axes: each flag true where that degree of freedom is still free
        /// under the datums set so far, false where they fix it. Without a frame every flag is true.
        /// </summary>
        public void NominalDOFs(ref bool x, ref bool y, ref bool z, ref bool rx, ref bool ry, ref bool rz)
        {
            bool[] free = DatumFrame.FreeDOFs(Tiers());
            x = free[0]; y = free[1]; z = free[2]; rx = free[3]; ry = free[4]; rz = free[5];
        }
    }

    /// <summary>
    /// The frame and degrees of freedom that datum features make. Each datum feature gives
    /// linear constraints on a small rigid motion (t, w), a point p moving by t + w x p: a plane
    /// keeps its points on it, an axis keeps its points on the axis, a point stays put.
    /// </summary>
    internal class DatumFrame
    {
        internal GeoTransform Frame;
        private readonly List<double[]> _rows = new List<double[]>();

        private static List<List<GdtFeature>> FeatureTiers(IEnumerable<GdtAppliedDatumCollection> tiers)
        {
            List<List<GdtFeature>> ret = new List<List<GdtFeature>>();
            foreach (GdtAppliedDatumCollection tier in tiers)
            {
                List<GdtFeature> feats = new List<GdtFeature>();
                for (int i = 0; tier != null && i < tier.Count; i++)
                    if (tier[i] != null && tier[i].Datum != null && tier[i].Datum.Feature != null)
                        feats.Add(tier[i].Datum.Feature);
                if (feats.Count == 0)
                    break;
                ret.Add(feats);
            }
            return ret;
        }

        internal static bool[] FreeDOFs(IEnumerable<GdtAppliedDatumCollection> tiers)
        {
            DatumFrame f = Build(tiers);
            bool[] free = { true, true, true, true, true, true };
            if (f == null)
                return free;
            GeoTransform t = f.Frame;
            GeoVector o = new GeoVector(t.X, t.Y, t.Z);
            GeoVector[] axes = { t.XAxis, t.YAxis, t.ZAxis };
            for (int k = 0; k < 3; k++)
            {
                free[k] = f.Allows(axes[k], new GeoVector(0, 0, 0));
                // A rotation about the frame axis through the frame origin.
                free[k + 3] = f.Allows(o.Cross(axes[k]), axes[k]);
            }
            return free;
        }

        private bool Allows(GeoVector t, GeoVector w)
        {
            foreach (double[] r in _rows)
                if (Math.Abs(r[0] * t.I + r[1] * t.J + r[2] * t.K + r[3] * w.I + r[4] * w.J + r[5] * w.K) > 1e-6)
                    return false;
            return true;
        }

        private void Row(GeoVector a, GeoVector b)
        {
            _rows.Add(new[] { a.I, a.J, a.K, b.I, b.J, b.K });
        }

        /// <summary>Adds the feature's constraints; false when the feature gives nothing to hold.</summary>
        private bool Constrain(GdtFeature feat, List<double[]> locate)
        {
            GeoPoint p;
            GeoVector v;
            GdtFeature.GdtDistanceBetweenOriginType type = feat.OriginData(out p, out v);
            if (p == null)
                return false;
            GeoVector pv = new GeoVector(p.X, p.Y, p.Z);
            GeoVector n = v == null ? null : new GeoUnitVector(v.I, v.J, v.K);
            if (type == GdtFeature.GdtDistanceBetweenOriginType.Plane)
            {
                GeoUnitVector u = ((GeoUnitVector)n).PerpVector();
                GeoVector w = n.Cross(u);
                Row(n, pv.Cross(n));
                Row(new GeoVector(0, 0, 0), u.Cross(n));
                Row(new GeoVector(0, 0, 0), w.Cross(n));
                locate.Add(new[] { n.I, n.J, n.K, n.Dot(pv) });
                return true;
            }
            if (type == GdtFeature.GdtDistanceBetweenOriginType.Line)
            {
                GeoUnitVector a = ((GeoUnitVector)n).PerpVector();
                GeoVector b = n.Cross(a);
                foreach (GeoVector d in new[] { (GeoVector)a, b })
                {
                    Row(d, pv.Cross(d));
                    Row(new GeoVector(0, 0, 0), n.Cross(d));
                    locate.Add(new[] { d.I, d.J, d.K, d.Dot(pv) });
                }
                return true;
            }
            foreach (GeoVector d in new[] { new GeoVector(1, 0, 0), new GeoVector(0, 1, 0), new GeoVector(0, 0, 1) })
            {
                Row(d, pv.Cross(d));
                locate.Add(new[] { d.I, d.J, d.K, d.Dot(pv) });
            }
            return true;
        }

        internal static DatumFrame Build(IEnumerable<GdtAppliedDatumCollection> tiers)
        {
            List<List<GdtFeature>> feats = FeatureTiers(tiers);
            if (feats.Count == 0)
                return null;
            DatumFrame f = new DatumFrame();
            List<double[]> locate = new List<double[]>();
            List<GeoVector> dirs = new List<GeoVector>();
            List<GeoPoint> points = new List<GeoPoint>();
            int rank = 0;
            foreach (List<GdtFeature> tier in feats)
            {
                foreach (GdtFeature feat in tier)
                {
                    GeoPoint p;
                    GeoVector v;
                    feat.OriginData(out p, out v);
                    if (!f.Constrain(feat, locate))
                        return null;
                    dirs.Add(v);
                    points.Add(p);
                }
                int now = f.Rank();
                if (now == rank)
                    return null;
                rank = now;
            }
            GeoPoint origin = Solve(locate, points[0]);
            // z: the first direction given; x: the next direction, or the way to the next
            // point, that is not along z.
            GeoUnitVector z = null, x = null;
            for (int i = 0; i < dirs.Count && x == null; i++)
            {
                GeoVector c = dirs[i] ?? new GeoVector(origin, points[i]);
                if (z == null)
                {
                    if (c.Length() > 1e-9)
                        z = new GeoUnitVector(c.I, c.J, c.K);
                    continue;
                }
                if (dirs[i] != null && z.Cross(new GeoUnitVector(c.I, c.J, c.K)).Length() < 1e-6)
                    c = new GeoVector(new GeoPoint(origin.X, origin.Y, origin.Z), points[i]);
                GeoVector inPlane = new GeoVector(c.I - z.Dot(c) * z.I, c.J - z.Dot(c) * z.J, c.K - z.Dot(c) * z.K);
                if (inPlane.Length() > 1e-6)
                    x = new GeoUnitVector(inPlane.I, inPlane.J, inPlane.K);
            }
            z = z ?? new GeoUnitVector(0, 0, 1);
            x = x ?? z.PerpVector();
            f.Frame = new GeoTransform(origin, x, z.Cross(x));
            return f;
        }

        private int Rank()
        {
            double[][] m = _rows.ConvertAll(r => (double[])r.Clone()).ToArray();
            int rank = 0;
            for (int c = 0; c < 6 && rank < m.Length; c++)
            {
                int piv = rank;
                for (int r = rank; r < m.Length; r++)
                    if (Math.Abs(m[r][c]) > Math.Abs(m[piv][c]))
                        piv = r;
                if (Math.Abs(m[piv][c]) < 1e-9)
                    continue;
                double[] tmp = m[piv]; m[piv] = m[rank]; m[rank] = tmp;
                for (int r = 0; r < m.Length; r++)
                {
                    if (r == rank)
                        continue;
                    double fct = m[r][c] / m[rank][c];
                    for (int k = 0; k < 6; k++)
                        m[r][k] -= fct * m[rank][k];
                }
                rank++;
            }
            return rank;
        }

        /// <summary>The point nearest to start that best meets every n . o = d.</summary>
        private static GeoPoint Solve(List<double[]> eqs, GeoPoint start)
        {
            const double eps = 1e-9;
            double[,] a = { { eps, 0, 0 }, { 0, eps, 0 }, { 0, 0, eps } };
            double[] b = { eps * start.X, eps * start.Y, eps * start.Z };
            foreach (double[] e in eqs)
                for (int r = 0; r < 3; r++)
                {
                    for (int c = 0; c < 3; c++)
                        a[r, c] += e[r] * e[c];
                    b[r] += e[r] * e[3];
                }
            double det = Det(a);
            double[] o = new double[3];
            for (int k = 0; k < 3; k++)
            {
                double[,] m = (double[,])a.Clone();
                for (int r = 0; r < 3; r++)
                    m[r, k] = b[r];
                o[k] = Det(m) / det;
            }
            return new GeoPoint(o[0], o[1], o[2]);
        }

        private static double Det(double[,] m)
        {
            return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        }
    }

    // ---- geometric tolerances ----

    public class GdtPosition : GdtWithDatums
    {
        public enum GdtPositionZoneType { Cylindrical, Spherical, Planar, Planar_LoDOF, Rectangular, OrthonormalPlane, SymmetricalPlane }
        private GeoVector _zoneVector;
        public double Tolerance { get; set; }
        public GdtMCM Modifier { get; set; }
        public GdtPositionZoneType ZoneType { get; set; }
        public bool ProjectedZoneEnabled { get; set; }
        public double ProjectedZoneValue { get; set; }
        public void SetPlanarZoneVector(GeoVector vector) { _zoneVector = vector; }
        public GeoVector GetPlanarZoneVector() { return _zoneVector; }
        /// <summary>The planar zone's direction, for a planar zone that has one set.</summary>
        public GeoVector GetResolvedPlanarZoneVector()
        {
            return ZoneType == GdtPositionZoneType.Cylindrical || ZoneType == GdtPositionZoneType.Spherical ? null : _zoneVector;
        }
        public override bool Check() { return Tolerance > 0 && base.Check(); }
    }

    public class GdtCompositePosition : GdtPosition
    {
        public double ToleranceLowerTier { get; set; }
        public GdtMCM ModifierLowerTier { get; set; }
        public bool PrimaryInLowerTier { get; set; }
        public bool SecondaryInLowerTier { get; set; }
        public bool TertiaryInLowerTier { get; set; }
    }

    public abstract class GdtOrientation : GdtWithDatums
    {
        public enum GdtOrientationZoneType { Planar, CylindricalOrSpherical }
        private GeoVector _zoneVector;
        public double Tolerance { get; set; }
        public GdtMCM Modifier { get; set; }
        public GdtOrientationZoneType ZoneType { get; set; }
        public void SetPlanarZoneVector(GeoVector vector) { _zoneVector = vector; }
        public GeoVector GetResolvedPlanarZoneVector() { return ZoneType == GdtOrientationZoneType.Planar ? _zoneVector : null; }
        public override bool Check() { return Tolerance > 0 && base.Check(); }
    }

    public class GdtAngularity : GdtOrientation { }
    public class GdtParallelism : GdtOrientation { }
    public class GdtPerpendicularity : GdtOrientation { }

    public abstract class GdtProfile : GdtWithDatums
    {
        public double Tolerance { get; set; }
        public override bool Check() { return Tolerance > 0 && base.Check(); }
    }

    public class GdtSurfaceProfile : GdtProfile
    {
        public double OuterToleranceValue { get; set; }
    }

    public class GdtCompositeSurfaceProfile : GdtSurfaceProfile
    {
        public double ToleranceLowerTier { get; set; }
        public double OuterToleranceValueLowerTier { get; set; }
        public bool PrimaryInLowerTier { get; set; }
        public bool SecondaryInLowerTier { get; set; }
        public bool TertiaryInLowerTier { get; set; }
    }

    public class GdtCircularRunout : GdtWithDatums
    {
        public double Tolerance { get; set; }
        public override bool Check() { return Tolerance > 0 && base.Check(); }
    }

    public class GdtTotalRunout : GdtWithDatums
    {
        public double Tolerance { get; set; }
        public override bool Check() { return Tolerance > 0 && base.Check(); }
    }

    /// <summary>A form tolerance: no datums, one tolerance value.</summary>
    public abstract class GdtFormTolerance : GdtAnnotation
    {
        public double Tolerance { get; set; }
        public override bool Check() { return Tolerance > 0 && base.Check(); }
    }

    public class GdtFlatness : GdtFormTolerance { }
    public class GdtCircularity : GdtFormTolerance { }
    public class GdtCylindricity : GdtFormTolerance { }

    public class GdtStraightness : GdtFormTolerance
    {
        public enum GdtStraightnessZoneType { Cylindrical, Planar }
        public GdtStraightnessZoneType ZoneType { get; set; }
        public GeoVector PlanarZoneVector { get; private set; }
        public void SetPlanarZoneVector(GeoVector vector) { PlanarZoneVector = vector; }
    }

    public class GdtTangency : GdtAnnotation
    {
        private GdtFeature _origin;
        public GdtFeature OriginFeature { get { return _origin; } set { GdtFeature old = _origin; _origin = value; Relink(old, value); } }
        internal override bool References(GdtObject obj) { return obj == _origin || base.References(obj); }
    }

    // ---- dimensions ----

    public abstract class GdtDimensionTolerance : GdtAnnotation
    {
        public enum GdtDimensionType { BLOCK = 0, Block = 0, BlockTolerance = 0, PLUS_MINUS = 1, Bilateral = 1, NonBlockTolerance = 1, Location = 2, RFS = 3 }
        public enum GdtPatternTreatmentType { None, CompositeOnePerPattern }
        public enum GdtTorusDimensionType { DIAMETER, RADIUS }
        public GdtDimensionType Type { get; set; }
        public double PlusTolerance { get; set; }
        public double MinusTolerance { get; set; }
        public int BlockToleranceDecimalPlaces { get; set; }
        public double Nominal { get; set; }
        public GdtPatternTreatmentType PatternTreatment { get; set; }
    }

    public class GdtDiameter : GdtDimensionTolerance { public GdtTorusDimensionType TorusDimensionType { get; set; } }
    public class GdtRadius : GdtDimensionTolerance { public GdtTorusDimensionType TorusDimensionType { get; set; } }
    public class GdtWidth : GdtDimensionTolerance { }
    public class GdtLength : GdtDimensionTolerance { }
    public class GdtDepth : GdtDimensionTolerance { public GdtFeature ReferenceFeature { get; set; } }
    public class GdtAngleSize : GdtDimensionTolerance { }
    public class GdtConeAngle : GdtDimensionTolerance { }
    public class GdtCounterBore : GdtDimensionTolerance { public GdtFeature ReferenceFeature { get; set; } }
    public class GdtCounterSinkAngle : GdtDimensionTolerance { public GdtFeature ReferenceFeature { get; set; } }
    public class GdtCounterSinkDiameter : GdtDimensionTolerance { public GdtFeature ReferenceFeature { get; set; } }

    public class GdtChamferDimension : GdtDimensionTolerance
    {
        public enum GdtChamferDimensionType { NORMAL, NORMAL_ADJACENT, ANGLE_ADJACENT }
        public GdtChamferDimensionType ChamferType { get; set; }
    }

    /// <summary>A dimension measured from an origin feature to the feature.</summary>
    public abstract class GdtOriginDimension : GdtDimensionTolerance
    {
        private GdtFeature _origin;
        public GdtFeature OriginFeature { get { return _origin; } set { GdtFeature old = _origin; _origin = value; Relink(old, value); } }
        internal override bool References(GdtObject obj) { return obj == _origin || base.References(obj); }
        internal override void Release() { OriginFeature = null; base.Release(); }
        public override bool Check() { return _origin != null && base.Check(); }

        public override GdtFeatureCollection GetControllingFeatures()
        {
            GdtFeatureCollection ret = new GdtFeatureCollection();
            if (_origin != null)
                ret.Add(_origin);
            return ret;
        }
    }

    public class GdtDistanceBetween : GdtOriginDimension
    {
        public enum GdtDistanceBetweenDirection { DstBtwn_NormalTo, PointOnLine, gdbTheX, gdbTheY, gdbTheZ }
        public enum GdtDistanceDimension { Linear, Dstbtwn_Joint }
        private GeoUnitVector _direction;

        public GdtDistanceDimension Dimension { get; set; }
        public GdtDistanceBetweenDirection Direction { get; set; }
        public bool NormalTo { get; set; }
        public int ComputeAnswerBy { get; set; }
        public int FeatureFosUsage { get; set; }
        public int OriginFeatureFosUsage { get; set; }
        public bool IsFreeState { get; set; }
        public bool IsStatistical { get; set; }
        public bool IsSuppressed { get; set; }
        public bool IsToBeInspected { get; set; }
        public void SetDirectionVector(GeoUnitVector vector) { _direction = vector; }
        /// <summary>The direction set on the dimension, or null.</summary>
        public GeoUnitVector GetDirectionVector() { return _direction; }

        /// <summary>
        /// The nominal distance from the origin feature to the feature: along the direction set,
        /// else along the named axis, else along the origin plane's normal, else square to the
        /// origin's axis, else point to point.
        /// </summary>
        public double ComputeNominal()
        {
            if (Feature == null || OriginFeature == null)
                return 0;
            GeoPoint pf, po;
            GeoVector vf, vo;
            Feature.OriginData(out pf, out vf);
            GdtFeature.GdtDistanceBetweenOriginType to = OriginFeature.OriginData(out po, out vo);
            if (pf == null || po == null)
                return 0;
            GeoVector d = new GeoVector(po, pf);
            GeoVector dir = DirectionFor(to, vo);
            if (dir != null)
                return Math.Abs(d.Dot(dir));
            if (to == GdtFeature.GdtDistanceBetweenOriginType.Line)
                return d.Cross(new GeoUnitVector(vo.I, vo.J, vo.K)).Length();
            return d.Length();
        }

        internal GeoUnitVector DirectionFor(GdtFeature.GdtDistanceBetweenOriginType originType, GeoVector originDirection)
        {
            if (_direction != null && _direction.Length() > 0)
                return _direction;
            if (Direction == GdtDistanceBetweenDirection.gdbTheX)
                return new GeoUnitVector(1, 0, 0);
            if (Direction == GdtDistanceBetweenDirection.gdbTheY)
                return new GeoUnitVector(0, 1, 0);
            if (Direction == GdtDistanceBetweenDirection.gdbTheZ)
                return new GeoUnitVector(0, 0, 1);
            if (originType == GdtFeature.GdtDistanceBetweenOriginType.Plane)
                return new GeoUnitVector(originDirection.I, originDirection.J, originDirection.K);
            return null;
        }
    }

    public class GdtCompositeDistanceBetween : GdtDistanceBetween
    {
        public GdtFeature OriginFeatureIntraFeature { get; set; }
        public GdtDimensionType TypeIntraFeature { get; set; }
        public double PlusToleranceIntraFeature { get; set; }
        public double MinusToleranceIntraFeature { get; set; }
        public int BlockToleranceDecimalPlacesIntraFeature { get; set; }
        public int FeatureFosUsageIntraFeature { get; set; }
        public int OriginFeatureFosUsageIntraFeature { get; set; }
    }

    /// <summary>An angle measured from an origin feature to the feature, in degrees.</summary>
    public class GdtAngleBetween : GdtOriginDimension
    {
        public enum GdtAngleBetweenDirection { Angl_FromstobOut, Angl_FromstobIn }
        public enum GdtAngleDimension { Angle }
        private GeoUnitVector _direction;
        public GdtAngleDimension Dimension { get; set; }
        public GdtAngleBetweenDirection Direction { get; set; }
        public void SetDirectionVector(GeoUnitVector vector) { _direction = vector; }

        /// <summary>The angle between the two features' nominal directions, in degrees (0 to 90).</summary>
        public double ComputeNominal()
        {
            if (Feature == null || OriginFeature == null)
                return 0;
            GeoUnitVector a = new GeoUnitVector(), b = new GeoUnitVector();
            if (Feature.AngleBetweenOriginData(GdtActualNominal.Nominal, a) == GdtFeature.GdtAngleBetweenOriginType.EUSIN_NONE ||
                OriginFeature.AngleBetweenOriginData(GdtActualNominal.Nominal, b) == GdtFeature.GdtAngleBetweenOriginType.EUSIN_NONE)
                return 0;
            return Math.Acos(Math.Min(1, Math.Abs(a.Dot(b)))) * 180.0 / Math.PI;
        }
    }

    /// <summary>The angles between the members of a circular pattern.</summary>
    public class GdtPatternAngleBetween : GdtAngleBetween
    {
        /// <summary>
        /// Fills the two chains from the members of the circular pattern taken in order about its
        /// circle: chain1[i] is a member and chain2[i] the member before it, which it is measured from.
        /// </summary>
        public void SortChain(GdtObjectCollection chain1, GdtObjectCollection chain2)
        {
            GdtPattern pattern = Feature as GdtPattern;
            GeoCircle circle = new GeoCircle();
            if (pattern == null || !pattern.IsCircularPattern(circle))
                return;
            GeoUnitVector n = new GeoUnitVector(circle.I, circle.J, circle.K);
            GeoUnitVector u = n.PerpVector();
            GeoVector w = n.Cross(u);
            List<GdtFeature> items = new List<GdtFeature>();
            foreach (GdtAppliedFeature f in pattern.GetSubFeatures())
                items.Add(f.Feature);
            items.Sort((p, q) => Angle(p, circle, u, w).CompareTo(Angle(q, circle, u, w)));
            for (int i = 1; i < items.Count; i++)
            {
                chain1.Add(items[i]);
                chain2.Add(items[i - 1]);
            }
        }

        private static double Angle(GdtObject o, GeoCircle c, GeoVector u, GeoVector w)
        {
            GeoPoint p;
            GeoVector v;
            ((GdtFeature)o).OriginData(out p, out v);
            GeoVector d = new GeoVector(new GeoPoint(c.X, c.Y, c.Z), p);
            return Math.Atan2(d.Dot(w), d.Dot(u));
        }
    }

    // ---- patterns ----

    public class GdtPattern : GdtFeature
    {
        public enum GdtPatternType
        {
            FeaturesInPattern, Linear_Pattern, Matrix_Pattern, Circular_Pattern, Polar_Pattern,
            Unequally_Spaced_Polar_Pattern, Circular_Surface_Pattern, Spherical_Pattern, Grouped_Pattern,
            CompositePosition3DPattern
        }
        private readonly GdtAppliedFeatureCollection _subs;
        private GdtPatternType _type;
        public GdtPattern() { _subs = SubFeatures(new GdtAppliedFeatureCollection()); }
        public GdtAppliedFeatureCollection GetSubFeatures() { return _subs; }
        public GdtPatternType PatternType() { return _type; }
        public void SetPatternType(GdtPatternType type) { _type = type; }

        /// <summary>
        /// True when the members' axes are parallel and their centres lie on one circle, which is
        /// then filled in (centre, the axes' direction, radius).
        /// </summary>
        public bool IsCircularPattern(GeoCircle circle)
        {
            List<GeoPoint> pts = new List<GeoPoint>();
            GeoUnitVector axis = null;
            foreach (GdtAppliedFeature f in _subs)
            {
                GeoPoint p;
                GeoVector v;
                if (f.Feature.OriginData(out p, out v) != GdtDistanceBetweenOriginType.Line)
                    return false;
                GeoUnitVector a = new GeoUnitVector(v.I, v.J, v.K);
                if (axis == null)
                    axis = a;
                else if (Math.Abs(axis.Dot(a)) < 1 - 1e-9)
                    return false;
                // Centres taken in one plane square to the axes.
                double s = new GeoVector(p.X, p.Y, p.Z).Dot(axis);
                pts.Add(new GeoPoint(p.X - s * axis.I, p.Y - s * axis.J, p.Z - s * axis.K));
            }
            if (pts.Count < 3)
                return false;
            // The centre is where the perpendicular bisectors of the first three centres meet.
            GeoVector ab = new GeoVector(pts[0], pts[1]), ac = new GeoVector(pts[0], pts[2]);
            GeoVector abxac = ab.Cross(ac);
            double den = 2 * abxac.Dot(abxac);
            if (den < 1e-12)
                return false;
            GeoVector t1 = abxac.Cross(ab), t2 = ac.Cross(abxac);
            double f1 = ac.Dot(ac) / den, f2 = ab.Dot(ab) / den;
            GeoPoint c = new GeoPoint(pts[0].X + t1.I * f1 + t2.I * f2, pts[0].Y + t1.J * f1 + t2.J * f2, pts[0].Z + t1.K * f1 + t2.K * f2);
            double r = c.Distance(pts[0]);
            foreach (GeoPoint p in pts)
                if (Math.Abs(c.Distance(p) - r) > Geo.Tolerance * Math.Max(1, r))
                    return false;
            circle.XYZIJKR(c.X, c.Y, c.Z, axis.I, axis.J, axis.K, r);
            return true;
        }

        /// <summary>A pattern is measured from the centre of its members.</summary>
        internal override GdtDistanceBetweenOriginType OriginData(out GeoPoint origin, out GeoVector direction)
        {
            GeoCircle c = new GeoCircle();
            if (IsCircularPattern(c))
                return Axis(c, out origin, out direction);
            return base.OriginData(out origin, out direction);
        }
    }

    /// <summary>The pattern code the composite 3D position scheme compares a pattern's type with.</summary>
    public static class GdtPatternTypeCode
    {
        public const GdtPattern.GdtPatternType CompositePosition3DPattern = GdtPattern.GdtPatternType.CompositePosition3DPattern;
    }
}
