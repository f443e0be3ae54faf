using System;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;

namespace MidaVex.GenerativeToleranceSchemes
{
	#region Class GdtPatternDimension
	/// <summary>
	/// Dimension of a pattern feature measured from an origin feature.
	/// </summary>
	[Guid("FBFE5348-2BBF-452C-AF24-B702DB54DF4D")]
	public class GdtPatternDimension
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="GdtPatternDimension"/> class.
		/// </summary>
		public GdtPatternDimension()
		{
		}
		#endregion

		#region Private Data Members
		/// <summary>
		/// the Feature itself
		/// </summary>
		private GdtFeature _feature=null;
		/// <summary>
		/// the Distance Between Feature from which dimension is measured
		/// </summary>
		private GdtFeature _originFeature=null;
		/// <summary>
		/// The dimension of the feature
		/// </summary>
		private double _dimension=-1;
		#endregion

		#region Properties
		/// <summary>
		/// Gets and Sets the Feature
		/// </summary>
		public GdtFeature Feature
		{
			// This is the hole being dimensioned. OriginFeature is the reference it is measured
			// from.
			get{return _feature;}
			set{_feature=value;}
		}
		/// <summary>
		/// Gets and Sets the OriginFeature
		/// </summary>
		public GdtFeature OriginFeature
		{
			get{return _originFeature;}
			set{_originFeature=value;}
		}
		/// <summary>
		/// Gets and Sets the Dimension
		/// </summary>
		public double Dimension
		{
			// A value of -1 means the dimension was never set. Computed values are always zero or
			// more because they are absolute.
			get{return _dimension;}
			set{_dimension=value;}
		}
		#endregion
	}
	#endregion
}
