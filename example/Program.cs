// Plays the host CAD program: builds two sketches, asks the library for their tolerance schemes
// and prints what comes back.
using System;
using MidaVex.GdtAnalysis;
using MidaVex.GenerativeToleranceSchemes;
using MidaVex.Geometry;

internal static class Program
{
    /// <summary>
    /// Shared counter for element ids. Each helper pre-increments it, so ids start at 1 and keep
    /// rising across both sketches, and Print shows them. For example, bottom gets 1 and left gets
    /// 2, then the right and top edges get 3 and 4.
    /// </summary>
    private static int _id;

    private static GdtSketchLine Line(double x1, double y1, double x2, double y2)
    {
        return new GdtSketchLine(x1, y1, 0, x2, y2, 0) { Id = ++_id };
    }

    private static GdtSketchArc Arc(double cx, double cy, double r, double x1, double y1, double x2, double y2)
    {
        return new GdtSketchArc(cx, cy, 0, 0, 0, 1, r, new GeoPoint(x1, y1, 0), new GeoPoint(x2, y2, 0), true) { Id = ++_id };
    }

    private static void Print(string title, GdtSketchToleranceSchemes sketch, GdtAnnotationCollection annotations)
    {
        Console.WriteLine(title + ": " + annotations.Count + " annotations");
        foreach (GdtAnnotation a in annotations)
        {
            GdtSketchObject element = sketch.GetSketchObject(a.Feature, null);
            // GdtDistanceBetween derives from GdtDimensionTolerance, so it must be tested first or
            // it would print plus/minus instead of its nominal. Types not listed print an empty
            // string.
            string value =
                a is GdtDatum d ? "datum " + d.DatumIdentifier :
                a is GdtDistanceBetween db ? "nominal " + db.ComputeNominal().ToString("0.###") + " from " + db.OriginFeature.GetType().Name + " " + db.OriginFeature.Name :
                a is GdtDimensionTolerance dt ? "+" + dt.PlusTolerance + " / " + dt.MinusTolerance :
                a is GdtPosition p ? "tolerance " + p.Tolerance :
                a is GdtOrientation o ? "tolerance " + o.Tolerance :
                a is GdtFlatness f ? "tolerance " + f.Tolerance : "";
            // An annotation whose feature has no matching sketch element prints "-" for the
            // element id.
            Console.WriteLine("  {0,-20} {1,-18} on {2} {3} (sketch element {4})  {5}", a.GetType().Name, a.Name,
                a.Feature.GetType().Name, a.Feature.Name, element == null ? "-" : element.Id.ToString(), value);
        }
    }

    private static void Main()
    {
        // Extrude: a 100 x 60 rectangle with a round hole and a slot of two lines and two arcs.
        GdtSketchToleranceSchemes extrude = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Extrude };
        // The outer boundary is opened with true, and the hole and slot loops with false.
        int outer = extrude.AddLoop(true);
        GdtSketchLine bottom = Line(0, 0, 100, 0), left = Line(0, 60, 0, 0);
        // The edges run head to tail: (0,0) to (100,0) to (100,60) to (0,60) and back to (0,0).
        foreach (GdtSketchObject so in new GdtSketchObject[] { bottom, Line(100, 0, 100, 60), Line(100, 60, 0, 60), left })
            extrude.AddEntityToLoop(outer, so);
        extrude.AddEntityToLoop(extrude.AddLoop(false), new GdtSketchCircle(20, 15, 0, 0, 0, 1, 3) { Id = ++_id });
        int slot = extrude.AddLoop(false);
        // The slot runs from (60,35) to (80,35), over an arc about (80,40) to (80,45), back to
        // (60,45), and over an arc about (60,40) to (60,35). That makes a closed slot 10 wide with
        // centres 20 apart.
        foreach (GdtSketchObject so in new GdtSketchObject[] { Line(60, 35, 80, 35), Arc(80, 40, 5, 80, 35, 80, 45), Line(80, 45, 60, 45), Arc(60, 40, 5, 60, 45, 60, 35) })
            extrude.AddEntityToLoop(slot, so);
        Print("Extrude, datums sketch plane | left edge | bottom edge", extrude, extrude.CreateTolerances(extrude.SketchPlane, left, bottom));

        // Revolve: a stepped shaft about the x axis, with a chamfer on the step.
        GdtSketchToleranceSchemes revolve = new GdtSketchToleranceSchemes { SketchUsage = GdtSketchUsageType.Revolve };
        int profile = revolve.AddLoop(true);
        GdtSketchLine axis = Line(0, 0, 50, 0), face = Line(0, 20, 0, 0), shaft = Line(30, 20, 0, 20);
        // The profile runs (0,0), (50,0), (50,10), (35,10), (30,15), (30,20), (0,20). That is
        // radius 10 from x = 35 to 50 and radius 20 from x = 0 to 30, with a 5 by 5 chamfer
        // between them.
        foreach (GdtSketchObject so in new GdtSketchObject[] { axis, Line(50, 0, 50, 10), Line(50, 10, 35, 10), Line(35, 10, 30, 15), Line(30, 15, 30, 20), shaft, face })
            revolve.AddEntityToLoop(profile, so);
        // The axis edge is both a member of the profile loop and the revolve axis.
        revolve.RevolveAxis = axis;
        // The third datum is null, so only two datums are given.
        Print("Revolve, datums end face | shaft", revolve, revolve.CreateTolerances(face, shaft, null));
    }
}
