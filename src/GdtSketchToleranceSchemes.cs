/*
 * Turns loops of sketch elements into a GDT part and produces tolerance annotations for it.
 * Callers build loops with AddLoop and AddEntityToLoop, set SketchUsage (and RevolveAxis for a
 * revolve), then call CreateTolerances with up to three datum elements. That call fits a plane
 * through the points of every element, merges similar neighbors in each loop, recognizes features
 * (an inner four-element loop may become one closed slot), and passes the new part and the datum
 * features to the shared generative engine. GetSketchObject maps a resulting feature back to the
 * element that made it. The datum list is kept so that merging and slot detection leave datum
 * elements intact.
 */
namespace MidaVex.GenerativeToleranceSchemes
{
    using MidaVex.Geometry;
    using MidaVex.GdtAnalysis;
    using MidaVex.GdtAnalysisSupport;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;


    [GuidAttribute("FDC61E4D-B97E-4EB2-BEF7-EBD7250E0D2F")]
    public class GdtSketchToleranceSchemes
    {
        #region -private variables-
        /// <summary>
        /// Parallel to _sketchLoopOuter: entry i of that list flags loop i as outer. AddLoop is the
        /// only shown code that adds to either list, and it adds to both, so they stay the same
        /// length.
        /// </summary>
        private List<List<GdtSketchObject>> _sketchLoops = new List<List<GdtSketchObject>>();
        private List<bool> _sketchLoopOuter = new List<bool>();
        private GdtSketchUsageType _usage;
        private GdtGenerativeToleranceSchemes _generative = new GdtGenerativeToleranceSchemes();
        private GdtSketchPlane _sketchPlane = new GdtSketchPlane();
        private GdtSketchLine _revolveAxis;
        /// <summary>
        /// One tolerance for lengths, radii, point distances and the perpendicularity test on dot
        /// products.
        /// </summary>
        internal const double Epsilon = 1e-5;
        /// <summary>
        /// Holds the datum elements of the latest CreateTolerances call, each at most once;
        /// ConcatenateSimilar and IsSlot check it.
        /// </summary>
        private List<GdtSketchObject> _datumObjects = new List<GdtSketchObject>();

        #endregion
        #region -public functions-
        /// <summary>returns the number of loops in the sketch.
        /// </summary>
        public int NumberOfLoops
        {
            get
            {
                return _sketchLoops.Count;
            }
        }

        /// <summary>
        /// Returns the index to pass to AddEntityToLoop; the first call returns 0, the next 1.
        /// </summary>
        public int AddLoop(bool isOuterLoop)
        {
            int newLoopIndex = _sketchLoops.Count;
            _sketchLoops.Add(new List<GdtSketchObject>());
            _sketchLoopOuter.Add(isOuterLoop);
            return newLoopIndex;
        }

        /// <summary>
        /// Elements should be added in order around the loop, because merging compares neighbors
        /// and slot detection reads positions 0 to 3. An index out of range returns false and
        /// changes nothing.
        /// </summary>
        public bool AddEntityToLoop(int loopIndex, GdtSketchObject obj)
        {
            bool wasAdded = false;
            if(loopIndex >= 0 && loopIndex < _sketchLoops.Count)
            {
                _sketchLoops[loopIndex].Add(obj);
                wasAdded = true;
            }

            return wasAdded;
        }


        public GdtSketchUsageType SketchUsage
        {
            get { return _usage; }
            set { _usage = value; }
        }
        /// <summary>
        /// Exposes the engine's rules so callers can adjust them before CreateTolerances.
        /// </summary>
        public GdtToleranceSchemeRules Rules
        {
            get { return _generative.Rules; }
        }

        public GdtSketchPlane SketchPlane
        {
            get { return _sketchPlane; }

        }


        public GdtSketchLine RevolveAxis
        {
            get
            {
                return _revolveAxis;
            }
            set
            {
                _revolveAxis = value;
            }
        }
        #endregion

        #region -functions-
        /// <summary>
        /// Each call builds a new part, so features from earlier calls are not carried over. The
        /// result is empty when recognition yields no features (an invalid plane, a usage that is
        /// neither Extrude nor Revolve, or a revolve without a valid axis) or when the engine
        /// reports failure. A datum element whose Feature is still null after recognition adds no
        /// datum feature.
        /// </summary>
        public GdtAnnotationCollection CreateTolerances(GdtSketchObject pri, GdtSketchObject sec, GdtSketchObject ter)
        {
            GdtAnnotationCollection annos = new GdtAnnotationCollection();
            // The datum list must be filled before FeatureRecognition, since merging and slot
            // detection consult it. Passing the same element as primary and secondary stores it
            // once.
            _datumObjects.Clear();

            if(pri != null)
            {
                _datumObjects.Add(pri);
            }
            if(sec != null)
            {
                if (!_datumObjects.Contains(sec))
                    _datumObjects.Add(sec);
            }
            if(ter != null)
            {
                if (!_datumObjects.Contains(ter))
                    _datumObjects.Add(ter);
            }

            GdtPart part = new GdtPart();
            FeatureRecognition(part);
            if(part.Features.Count > 0)
            {
                GdtAssemblyFeatures af = new GdtAssemblyFeatures();
                if(pri != null && pri.Feature != null)
                {
                    af.PrimaryFeatures.Add(pri.Feature);
                }
                if(sec != null && sec.Feature != null)
                {
                    af.SecondaryFeatures.Add(sec.Feature);
                }
                if(ter != null && ter.Feature != null)
                {
                    af.TertiaryFeatures.Add(ter.Feature);
                }
                // Only this call's datum features make the assembly method; those of an earlier
                // call belong to features no longer in the part.
                _generative.AssemblyFeatures.Clear();
                _generative.AssemblyFeatures.Add(af);

                _generative.Part = part;

                // Annotations are copied only when the engine reports success.
                if(_generative.CreateTolerances())
                {
                    foreach(GdtAnnotation anno in _generative.AddAnnotations)
                    {
                        annos.Add(anno);
                    }
                }
            }

            return annos;
        }

        /// <summary>
        /// Returns the element whose Feature equals feat, checking the sketch plane first and
        /// ignoring start for it. With start null, the first match in loop order wins. Otherwise
        /// matches are skipped until start itself is met, and the next match is returned; this
        /// steps through elements that share a slot feature. Example: slot elements line0, arc1,
        /// line2, arc3 with start arc1 return line2. If start does not carry feat, the result is
        /// null.
        /// </summary>
        public GdtSketchObject GetSketchObject(GdtFeature feat, GdtSketchObject start)
        {
            GdtSketchObject result = null;
            if(feat != null)
            {
                if(feat.Equals(_sketchPlane.Feature))
                {
                    result = _sketchPlane;
                }
                else
                {
                    bool bfound = start == null;
                    foreach(List<GdtSketchObject> sketchLoop in _sketchLoops)
                    {
                        foreach(GdtSketchObject sketchObject in sketchLoop)
                        {
                            if(feat.Equals(sketchObject.Feature))
                            {
                                if(bfound)
                                {
                                    result = sketchObject;
                                    break;
                                }
                                else
                                {
                                    bfound = sketchObject.Equals(start);
                                }
                            }
                        }
                        // The break above leaves only the inner loop, so this one stops the outer
                        // loop.
                        if(result != null)
                            break;
                    }
                }
            }
            return result;
        }
        #endregion

        #region -private functions-
        /// <summary>
        /// create GDT features and add them to the "part" given as input
        /// </summary>
        private void FeatureRecognition(GdtAnalysisSupport.GdtPart part)
        {
            // Any other usage value adds nothing, so the part stays empty and CreateTolerances
            // returns no annotations.
            switch(_usage)
            {
                case GdtSketchUsageType.Extrude:
                    FeatureRecognitionExtrude(part);
                    break;
                case GdtSketchUsageType.Revolve:
                    FeatureRecognitionRevolve(part);
                    break;
            }
        }

        private void FeatureRecognitionExtrude(GdtAnalysisSupport.GdtPart part)
        {
            // get the plane for this sketch
            GeoPlane plane = FindSketchPlane();
            // The fitted plane is stored even when invalid; features are made only for a valid
            // one.
            _sketchPlane.Plane = plane;
            if(plane.IsValid)
            {
                GdtPlane gdtPlane = new GdtPlane();
                // The plane becomes the first feature of the part and is remembered on
                // _sketchPlane so GetSketchObject can map it back.
                gdtPlane.Name = "SketchPlane";
                gdtPlane.SetNomPlane(plane);
                part.Features.Add(gdtPlane);
                _sketchPlane.Feature = gdtPlane;

                // Every element receives the same plane normal, built from the plane's I, J, K.
                GeoUnitVector plnnormal = new GeoUnitVector(plane.I, plane.J, plane.K);

                //then go through each loop and create features
                for(int i = 0; i < _sketchLoops.Count; i++)
                {
                    CreateExtrudeFeatures(part, plnnormal, _sketchLoopOuter[i], _sketchLoops[i]);
                }
            }
        }

        /// <summary>
        /// Create features from the elements of the loop, except the revolve axis, and append them to the part
        /// </summary>
        private void CreateRevolveFeatures(GdtAnalysisSupport.GdtPart part, GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            // Merging runs first, so a merged element produces one feature instead of one per
            // fragment.
            ConcatenateSimilar(loop);
            foreach(GdtSketchObject so in loop)
            {
                // The axis element is in a loop but is only the axis, so it gets no feature of its
                // own.
                if(so.Equals(_revolveAxis))
                {
                    continue;
                }
                GdtFeature feature = so.CreateRevolveFeature(_revolveAxis, plnnormal, isOuterLoop, loop);
                if(feature != null)
                {
                    part.Features.Add(feature);
                }
            }


        }

        private void FeatureRecognitionRevolve(GdtAnalysisSupport.GdtPart part)
        {
            // get the plane for this sketch
            GeoPlane plane = FindSketchPlane();
            _sketchPlane.Plane = plane;
            // Unlike the extrude path, no plane feature is added here; features come only from the
            // loop elements.
            if(plane.IsValid && _revolveAxis != null && _revolveAxis.Line.IsValid)
            {
                GeoUnitVector plnnormal = new GeoUnitVector(plane.I, plane.J, plane.K);

                //then go through each loop and create features
                for(int i = 0; i < _sketchLoops.Count; i++)
                {
                    CreateRevolveFeatures(part, plnnormal, _sketchLoopOuter[i], _sketchLoops[i]);
                }
            }
        }

        private void CreateExtrudeFeatures(GdtAnalysisSupport.GdtPart part, GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop)
        {
            // The loop list itself is changed here: merged elements are removed from it.
            ConcatenateSimilar(loop);

            GdtFeature feature;
            // Only inner loops are tested for slots; outer loops always go through per-element
            // creation.
            if(!isOuterLoop) //inner
            {
                if(IsSlot(loop, out feature))
                {
                    if(feature != null)
                    {
                        part.Features.Add(feature);
                    }
                    // Returning here keeps the slot's elements from also becoming separate
                    // features.
                    return;
                }
            }
            foreach(GdtSketchObject so in loop)
            {
                feature = so.CreateExtrudeFeature(plnnormal, isOuterLoop, loop);
                if(feature != null)
                {
                    part.Features.Add(feature);
                }
            }
        }

        /// <summary>
        /// Recognizes a four-element loop with no datum elements as one closed slot, in three
        /// layouts: four lines (rectangular), line-arc-line-arc, or arc-line-arc-line (rounded
        /// ends). Returns true only when a slot feature was built; otherwise the caller falls back
        /// to per-element features.
        /// </summary>
        private bool IsSlot(List<GdtSketchObject> loop, out GdtFeature feature)
        {
            feature = null;
            if(loop.Count == 4
                && !_datumObjects.Contains(loop[0])
                && !_datumObjects.Contains(loop[1])
                && !_datumObjects.Contains(loop[2])
                && !_datumObjects.Contains(loop[3]))
            {
                if(loop[0] is GdtSketchLine && loop[1] is GdtSketchLine && loop[2] is GdtSketchLine && loop[3] is GdtSketchLine)
                {
                    GdtSketchLine line0 = loop[0] as GdtSketchLine;
                    GdtSketchLine line1 = loop[1] as GdtSketchLine;
                    GdtSketchLine line2 = loop[2] as GdtSketchLine;
                    GdtSketchLine line3 = loop[3] as GdtSketchLine;

                    // Opposite sides must be parallel in either sense (|dot| above 0.99999), line0
                    // and line1 perpendicular (|dot| below Epsilon), and opposite sides equal in
                    // length within Epsilon. These tests treat the line directions as unit
                    // vectors.
                    if(Math.Abs(new GeoVector(line0.Line.I, line0.Line.J, line0.Line.K).Dot(new GeoVector(line2.Line.I, line2.Line.J, line2.Line.K))) > 0.99999 &&
                        Math.Abs(new GeoVector(line1.Line.I, line1.Line.J, line1.Line.K).Dot(new GeoVector(line3.Line.I, line3.Line.J, line3.Line.K))) > 0.99999 &&
                        Math.Abs(new GeoVector(line0.Line.I, line0.Line.J, line0.Line.K).Dot(new GeoVector(line1.Line.I, line1.Line.J, line1.Line.K))) < Epsilon &&
                        Math.Abs(line0.LineLength - line2.LineLength) < Epsilon &&
                        Math.Abs(line1.LineLength - line3.LineLength) < Epsilon)    //creates rectangular slot
                    {
                        // distance1 is the longer side and distance2 the shorter; sides of 10 and
                        // 4 give 10 and 4.
                        double distance1 = (line0.LineLength > line1.LineLength) ? line0.LineLength : line1.LineLength,
                            distance2 = (line0.LineLength > line1.LineLength) ? line1.LineLength : line0.LineLength;
                        GeoClosedSlot slot = new GeoClosedSlot();
                        // The slot normal is the cross product of the two side directions.
                        GeoVector normal = new GeoVector(line0.Line.I, line0.Line.J, line0.Line.K).Cross(new GeoVector(line1.Line.I, line1.Line.J, line1.Line.K));
                        // The center is line0's start plus half of each side along its own
                        // direction; the slot axis follows the longer side. Example: line0 from
                        // (0,0,0) along (1,0,0) with length 10, and line1 along (0,1,0) with
                        // length 4, give center (5,2,0) and axis (1,0,0).
                        slot.XYZIJK(GeoClosedSlot.GdtClosedSlotType.gdtCSTRectangular, line0.Line.X + line0.Line.I * line0.LineLength / 2 + line1.Line.I * line1.LineLength / 2, line0.Line.Y + line0.Line.J * line0.LineLength / 2 + line1.Line.J * line1.LineLength / 2, line0.Line.Z + line0.Line.K * line0.LineLength / 2 + line1.Line.K * line1.LineLength / 2, normal.I, normal.J, normal.K,
                            line0.LineLength > line1.LineLength ? line0.Line.I : line1.Line.I, line0.LineLength > line1.LineLength ? line0.Line.J : line1.Line.J, line0.LineLength > line1.LineLength ? line0.Line.K : line1.Line.K, distance1, distance2);
                        GdtClosedSlot3D closedSlot = new GdtClosedSlot3D();
                        // Name and Tag come from line0's Id, and all four elements share the one
                        // feature.
                        closedSlot.Name = line0.Id.ToString();
                        closedSlot.Tag = line0.Id;
                        closedSlot.IsInner = true;
                        closedSlot.SetNomClosedSlot(slot);
                        line0.Feature = closedSlot;
                        line1.Feature = closedSlot;
                        line2.Feature = closedSlot;
                        line3.Feature = closedSlot;
                        feature = closedSlot;
                    }
                }
                else if(loop[0] is GdtSketchLine && loop[1] is GdtSketchArc && loop[2] is GdtSketchLine && loop[3] is GdtSketchArc)
                {
                    GdtSketchLine line0 = loop[0] as GdtSketchLine;
                    GdtSketchArc arc1 = loop[1] as GdtSketchArc;
                    GdtSketchLine line2 = loop[2] as GdtSketchLine;
                    GdtSketchArc arc3 = loop[3] as GdtSketchArc;

                    // distance is the gap between the straight sides, measured from line0 to
                    // line2's start point. Crossing line0's direction with the vector toward line2
                    // gives the plane normal, and crossing back gives an in-plane unit vector
                    // perpendicular to line0, pointing toward line2.
                    double distance = line0.Line.Distance(new GeoPoint(line2.Line.X, line2.Line.Y, line2.Line.Z));
                    GeoUnitVector normp = new GeoUnitVector(line2.Line.X - line0.Line.X, line2.Line.Y - line0.Line.Y, line2.Line.Z - line0.Line.Z); 
                    GeoUnitVector norm2 = new GeoUnitVector(line0.Line.I, line0.Line.J, line0.Line.K);
                    GeoUnitVector normal = norm2.Cross(normp);
                    normp = normal.Cross(norm2);

                    // Example: line0 from (0,0,0) along (1,0,0) with length 6, and line2 starting
                    // at (6,4,0): distance 4, normp (0,1,0), center (3,2,0). The arcs must then
                    // have radius 2, and the slot gets length 10 and width 4.
                    GeoPoint center = new GeoPoint(line0.Line.X + line0.Line.I * line0.LineLength / 2 + normp.I * distance / 2,
                        line0.Line.Y + line0.Line.J * line0.LineLength / 2 + normp.J * distance / 2, line0.Line.Z + line0.Line.K * line0.LineLength / 2 + normp.K * distance / 2);

                    GeoUnitVector vec2 = new GeoUnitVector(arc1.Arc.X - center.X, arc1.Arc.Y - center.Y, arc1.Arc.Z - center.Z);
                    GeoUnitVector vec3 = new GeoUnitVector(center, arc1.StartPt);
                    // The sign of this value, taken about the plane normal, must agree with the
                    // arc's Ccw flag (negative for clockwise, positive for counterclockwise). A
                    // value of exactly zero fails both cases.
                    double cross = vec3.Cross(vec2).Dot(normal);

                    // The straight sides must be parallel and of equal length, both radii must be
                    // equal, the gap must equal one diameter, and both arcs must turn the same
                    // way.
                    if(Math.Abs(new GeoVector(line0.Line.I, line0.Line.J, line0.Line.K).Dot(new GeoVector(line2.Line.I, line2.Line.J, line2.Line.K))) > 0.99999 &&
                        Math.Abs(line0.LineLength - line2.LineLength) < Epsilon &&
                        Math.Abs(arc1.Arc.R - arc3.Arc.R) < Epsilon &&
                        Math.Abs(distance - arc1.Arc.R * 2) < Epsilon &&
                        arc1.Ccw == arc3.Ccw &&
                        ((cross < 0 && !arc1.Ccw) || (cross > 0 && arc1.Ccw)))        //creates simple closed Slot
                    {
                        GeoClosedSlot slot = new GeoClosedSlot();
                        // Length is the straight length plus the gap (the two end radii), width is
                        // the gap, and the axis is line0's direction.
                        slot.XYZIJK(GeoClosedSlot.GdtClosedSlotType.gdtCSTSimple, center.X, center.Y, center.Z, normal.I, normal.J, normal.K, norm2.I, norm2.J, norm2.K, line0.LineLength + distance, distance);
                        GdtClosedSlot3D closedSlot = new GdtClosedSlot3D();
                        closedSlot.Name = line0.Id.ToString();
                        closedSlot.Tag = line0.Id;
                        closedSlot.IsInner = true;
                        closedSlot.SetNomClosedSlot(slot);
                        line0.Feature = closedSlot;
                        line2.Feature = closedSlot;
                        arc1.Feature = closedSlot;
                        arc3.Feature = closedSlot;
                        feature = closedSlot;
                    }
                }
                else if(loop[0] is GdtSketchArc && loop[1] is GdtSketchLine && loop[2] is GdtSketchArc && loop[3] is GdtSketchLine) 
                {
                    // Same tests as the branch above, with the lines at positions 1 and 3; arc0
                    // supplies the turning test and line1 supplies the name.
                    GdtSketchArc arc0 = loop[0] as GdtSketchArc;
                    GdtSketchLine line1 = loop[1] as GdtSketchLine;
                    GdtSketchArc arc2 = loop[2] as GdtSketchArc;
                    GdtSketchLine line3 = loop[3] as GdtSketchLine;

                    double distance = line1.Line.Distance(new GeoPoint(line3.Line.X, line3.Line.Y, line3.Line.Z));
                    GeoUnitVector normp = new GeoUnitVector(line3.Line.X - line1.Line.X, line3.Line.Y - line1.Line.Y, line3.Line.Z - line1.Line.Z);
                    GeoUnitVector norm2 = new GeoUnitVector(line1.Line.I, line1.Line.J, line1.Line.K);
                    GeoUnitVector normal = norm2.Cross(normp);
                    normp = normal.Cross(norm2);

                    GeoPoint center = new GeoPoint(line1.Line.X + line1.Line.I * line1.LineLength / 2 + normp.I * distance / 2,
                        line1.Line.Y + line1.Line.J * line1.LineLength / 2 + normp.J * distance / 2, line1.Line.Z + line1.Line.K * line1.LineLength / 2 + normp.K * distance / 2);

                    GeoUnitVector vec2 = new GeoUnitVector(arc0.Arc.X - center.X, arc0.Arc.Y - center.Y, arc0.Arc.Z - center.Z);
                    GeoUnitVector vec3 = new GeoUnitVector(center, arc0.StartPt);
                    double cross = vec3.Cross(vec2).Dot(normal);

                    if(Math.Abs(new GeoVector(line1.Line.I, line1.Line.J, line1.Line.K).Dot(new GeoVector(line3.Line.I, line3.Line.J, line3.Line.K))) > 0.99999 &&
                        Math.Abs(line1.LineLength - line3.LineLength) < Epsilon &&
                        Math.Abs(arc0.Arc.R - arc2.Arc.R) < Epsilon &&
                        Math.Abs(distance - arc0.Arc.R * 2) < Epsilon &&
                        arc0.Ccw == arc2.Ccw &&
                        ((cross < 0 && !arc0.Ccw) || (cross > 0 && arc0.Ccw)))        //creates simple closed Slot
                    {
                        GeoClosedSlot slot = new GeoClosedSlot();
                        slot.XYZIJK(GeoClosedSlot.GdtClosedSlotType.gdtCSTSimple, center.X, center.Y, center.Z, normal.I, normal.J, normal.K, norm2.I, norm2.J, norm2.K, line1.LineLength + distance, distance);
                        GdtClosedSlot3D closedSlot = new GdtClosedSlot3D();
                        closedSlot.Name = line1.Id.ToString();
                        closedSlot.Tag = line1.Id;
                        closedSlot.IsInner = true;
                        closedSlot.SetNomClosedSlot(slot);
                        line1.Feature = closedSlot;
                        line3.Feature = closedSlot;
                        arc0.Feature = closedSlot;
                        arc2.Feature = closedSlot;
                        feature = closedSlot;
                    }
                }
            }

            return feature != null;
        }

        /// <summary>
        /// Merges neighboring arcs with the same center and direction, and neighboring collinear
        /// lines that join end to start. When one of the pair is a datum, the other one is removed
        /// and the datum is stretched over both. A pair where both are datums is never merged. The
        /// first and last elements are not compared
        /// with each other.
        /// </summary>
        private void ConcatenateSimilar(List<GdtSketchObject> loop)
        {
            // After a merge, i is decreased so the survivor is compared with its new neighbor;
            // three collinear lines joined end to start therefore become one line.
            for(int i = 1; i < loop.Count; i++)
            {
                if (loop[i - 1] is GdtSketchArc && loop[i] is GdtSketchArc)
                {
                    GdtSketchArc arc1 = loop[i - 1] as GdtSketchArc,
                        arc2 = loop[i] as GdtSketchArc;

                    if ((_datumObjects.Contains(arc1) && _datumObjects.Contains(arc2)) == false)
                    {
                        // Arcs merge when their centers coincide, the first ends where the second
                        // starts, and both turn the same way; radii are not compared.
                        if (new GeoPoint(arc1.Arc.X, arc1.Arc.Y, arc1.Arc.Z).Distance(new GeoPoint(arc2.Arc.X, arc2.Arc.Y, arc2.Arc.Z)) < Epsilon &&
                            arc1.EndPt.Distance(arc2.StartPt) < Epsilon &&
                            arc1.Ccw == arc2.Ccw)
                        {
                            if (_datumObjects.Contains(arc2))
                            {
                                // The datum arc keeps its place and identity by taking over the
                                // start point of its neighbor, which is removed.
                                arc2.StartPt.XYZ(arc1.StartPt.X, arc1.StartPt.Y, arc1.StartPt.Z);
                                loop.RemoveAt(i - 1);
                            }
                            else
                            {
                                arc1.EndPt.XYZ(arc2.EndPt.X, arc2.EndPt.Y, arc2.EndPt.Z);
                                loop.RemoveAt(i);
                            }
                            i--;
                        }
                    }
                }
                else if (loop[i - 1] is GdtSketchLine && loop[i] is GdtSketchLine)
                {
                    GdtSketchLine line1 = loop[i - 1] as GdtSketchLine,
                        line2 = loop[i] as GdtSketchLine;
                    if ((_datumObjects.Contains(line1) && _datumObjects.Contains(line2)) == false)
                    {
                        // line1's end point is its start plus length times direction; it must meet
                        // line2's start, and the directions must point the same way. Example: a
                        // line from (0,0,0) along (1,0,0) with length 3, followed by one from
                        // (3,0,0) with length 2, becomes one line of length 5.
                        if (new GeoPoint(line1.Line.X + line1.Line.I * line1.LineLength, line1.Line.Y + line1.Line.J * line1.LineLength, line1.Line.Z + line1.Line.K * line1.LineLength).Distance
                            (new GeoPoint(line2.Line.X, line2.Line.Y, line2.Line.Z)) < Epsilon
                            && new GeoVector(line1.Line.I, line1.Line.J, line1.Line.K).Dot(new GeoVector(line2.Line.I, line2.Line.J, line2.Line.K)) > 0.99999)
                        {
                            if (_datumObjects.Contains(line2))
                            {
                                // The datum line is reset to run from line1's start to its own
                                // end, so it covers both lines.
                                line2.SetLine(line1.Line.X, line1.Line.Y, line1.Line.Z,
                                    line2.Line.X + line2.Line.I * line2.LineLength, line2.Line.Y + line2.Line.J * line2.LineLength, line2.Line.Z + line2.Line.K * line2.LineLength);
                                loop.RemoveAt(i - 1);
                            }
                            else
                            {
                                line1.LineLength += line2.LineLength;
                                loop.RemoveAt(i);
                            }
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every element of every loop adds its points, the revolve axis element included, and a
        /// least-squares plane is fitted through them. Callers check IsValid before using the
        /// result.
        /// </summary>
        private GeoPlane FindSketchPlane()
        {
            //loop through all geo curves and collect the points

            GeoPlane gPlane = new GeoPlane();
            LeastSquares lsq = new LeastSquares();
            GeoPointCollection points = new GeoPointCollection();

            foreach (List<GdtSketchObject> loop in _sketchLoops)
            {
                foreach (GdtSketchObject so in loop)
                {
                    so.PlanePoints(points);
                }
            }
            lsq.Plane(points, gPlane);
            return gPlane;
        }
        #endregion
    }
}
