namespace MidaVex.GenerativeToleranceSchemes
{
    [System.Runtime.InteropServices.GuidAttribute("0FDBCD75-90FB-4D4D-83E4-EB9090FD5CBE")]

    public enum BasicDimensionSchemeStatus : int
    {
        /// <summary>
        /// Successful creation of basic dimension scheme
        /// </summary>
        Successful = 0,
        /// <summary>
        /// Invalid tolerance type for target feature.  Target must be a Linear Location or Angular Orientation tolerance
        /// </summary>
        InvalidToleranceType = 1,
        /// <summary>
        /// Error while checking other tolerances.  The tolerance is probably malformed.  Try disabling other tolerancs
        /// </summary>
        ToleranceCheckError = 2,
        /// <summary>
        /// The target tolerance does not have a ToleranceValue
        /// </summary>
        NullTolerance = 3,
        /// <summary>
        /// The target feature must have a geometry of type GeoLine
        /// </summary>
        InvalidFeatureForPolarScheme = 4,
    }

    [System.Runtime.InteropServices.GuidAttribute("49DD1FEA-31B3-41BB-9B79-B640F6389644")]

    public enum GdtSketchUsageType : int
    {
        /// <summary>
        /// Set ExtrudeFeature SketchUsage to <see cref="MidaVex.GdtAnalysis.GdtExtrudeFeature.GdtExtrudeSketchUsageType.ProfileOnly"/>
        /// </summary>
        Extrude = 0,
        /// <summary>
        /// Set RevolveFeature SketchUsage to <see cref="GdtRevolveSketchUsageType.ProfileOnly"/>
        /// </summary>
        Revolve = 1
    }
}
