/*
 * Abstract base for sketch elements. Each element holds a numeric Id, an untyped geometry object
 * and the GDT feature recognized from it. Subclasses supply the hooks the tolerance-scheme builder
 * calls: adding points for fitting the sketch plane, counting crossings with a directed line, and
 * creating extrude or revolve features from the plane normal, the loop's outer flag and the whole
 * loop for context.
 */
namespace MidaVex.GenerativeToleranceSchemes
{
    using MidaVex.Geometry;
    using MidaVex.GdtAnalysis;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;


    /// <summary>
    /// Base class for GdtSketchLine, GdtSketchArc, ... Defines the common interface and state. Each Sketch is composed of Sketch Elements.
    /// </summary>
    [GuidAttribute("460D768E-7A3D-44F2-830D-DBB613203447")]
    public abstract class GdtSketchObject
    {
        #region -public functions-
        #endregion
        #region -internal functions-

        internal abstract void PlanePoints(GeoPointCollection pts);
        /// <summary>
        /// The shown callers add the result to the part only when it is not null, so returning null
        /// means the element yields no feature.
        /// </summary>
        internal abstract GdtFeature CreateExtrudeFeature(GeoUnitVector plnnormal, bool isOuterLoop, List<GdtSketchObject> loop);
        internal abstract int DirectedLineIntersections(GeoLine directedLine);
        internal abstract GdtFeature CreateRevolveFeature(GdtSketchLine revolveAxis, GeoUnitVector plnnormal,
                bool isOuterLoop, List<GdtSketchObject> loop);

        #endregion
        #region -properties-
        /// <summary>
        /// Kept out of COM and untyped, so only subclasses and this assembly interpret the stored
        /// geometry.
        /// </summary>
        [ComVisible(false)]
        protected internal object MathObject
        {
            get
            {
                return _math;
            }
            set
            {
                _math = value;
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        /// <summary>
        /// Links the element to its recognized feature. Slot detection gives all four slot elements
        /// the same feature. CreateTolerances reads it to turn datum elements into datum features,
        /// and GetSketchObject reads it to map features back to elements.
        /// </summary>
        internal MidaVex.GdtAnalysis.GdtFeature Feature
        {
            get
            {
                return _feature;
            }
            set
            {
                _feature = value;
            }
        }
        #endregion
        #region -private storage-
        private object _math;
        private int _id;
        private MidaVex.GdtAnalysis.GdtFeature _feature;
        #endregion
    }
}
