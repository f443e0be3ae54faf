// Stand-in for the maker's GD&T analysis library (namespace MidaVex.GdtAnalysisSupport): the part.
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
    /// <summary>A part: its features and the annotations applied to them.</summary>
    public class GdtPart
    {
        private readonly GdtFeatureCollection _features = new GdtFeatureCollection();
        private readonly GdtAnnotationCollection _annotations = new GdtAnnotationCollection();
        public string Name { get; set; }
        public GdtFeatureCollection Features { get { return _features; } }
        public GdtAnnotationCollection Annotations { get { return _annotations; } }
        public GdtAnnotation PartTolerance { get; set; }

        /// <summary>Takes the annotation out of the part; it keeps its feature and datums.</summary>
        public void RemoveAnnotation(GdtAnnotation annotation)
        {
            _annotations.Remove(annotation);
        }

        /// <summary>Drops the links an annotation holds to features and datums.</summary>
        public static void ReleaseGdtObject(GdtObject obj)
        {
            GdtAnnotation annotation = obj as GdtAnnotation;
            if (annotation != null)
                annotation.Release();
        }
    }
}
