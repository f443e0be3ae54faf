/*
 * Decides whether a set of features can share a pattern location by checking that their nominal
 * directions agree, and separately picks a preferred minimum from a list of distances. The
 * collection check compares the first feature with each later one through the pairwise check. The
 * pairwise check dispatches on the first feature's type and compares axis, normal or longitude
 * directions against the shared threshold cos1. Kinds with no direction pass unconditionally, and
 * a compound hole is judged by its smallest-radius cylinder. FindMinimumIndex uses the shared
 * epsilon and breaks near ties in favour of planes.
 */
using System;
using System.Collections;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
using MidaVex.Geometry;
using GdtFeature = MidaVex.GdtAnalysis.GdtFeature;

namespace MidaVex.GenerativeToleranceSchemes
{
    public partial class GdtGenerativeToleranceSchemes
    {
		/// <summary>
		/// Returns true for zero or one feature and when the first feature is null. Otherwise each
		/// later non-null feature is checked against the first, and the loop stops at the first
		/// mismatch. Null later features are skipped, so they never make the result false.
		/// </summary>
		private bool CanBePatternLocation(GdtAppliedFeatureCollection afc)
		{
			bool ans = true;

			if(afc.Count > 1)
			{
				GdtFeature feat1 = afc[0].Feature;
				if(feat1 != null)
				{
					for(int i = 1; ans && (i < afc.Count); i++)
					{
						GdtFeature feat2 = afc[i].Feature;
						if(feat2 != null)
						{
							ans = CanBePatternLocation(feat1, feat2);
						}
					}
				}
			}

			return ans;
		}

		/// <summary>
		/// Casts feat2 to feat1's type and compares the two branch by branch. The first matching is
		/// test decides, so a type deriving from an earlier-tested type takes that earlier branch.
		/// A type matched by no branch returns true.
		/// </summary>
		private bool CanBePatternLocation(GdtFeature feat1, GdtFeature feat2)
		{
			bool ans = true;
			if(feat1 is GdtSimpleCone)
			{
				GdtSimpleCone c1 = feat1 as GdtSimpleCone;
				GdtSimpleCone c2 = feat2 as GdtSimpleCone;

				GeoCone gc1 = c1.GetNomCone();
				GeoCone gc2 = c2.GetNomCone();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				// Taking the absolute value treats opposite directions as aligned. Axes (0,0,1)
				// and (0,0,-1) give a dot of -1, absolute value 1, which passes for any cos1 below
				// 1.
				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtSimpleCylinder)
			{
				GdtSimpleCylinder c1 = feat1 as GdtSimpleCylinder;
				GdtSimpleCylinder c2 = feat2 as GdtSimpleCylinder;

				GeoCylinder gc1 = c1.GetNomCylinder();
				GeoCylinder gc2 = c2.GetNomCylinder();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtSimpleCircle)
			{
				GdtSimpleCircle c1 = feat1 as GdtSimpleCircle;
				GdtSimpleCircle c2 = feat2 as GdtSimpleCircle;

				GeoCircle gc1 = c1.GetNomCircle();
				GeoCircle gc2 = c2.GetNomCircle();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtSimpleClosedSlot)
			{
				GdtSimpleClosedSlot c1 = feat1 as GdtSimpleClosedSlot;
				GdtSimpleClosedSlot c2 = feat2 as GdtSimpleClosedSlot;

				GeoClosedSlot gc1 = c1.GetNomClosedSlot();
				GeoClosedSlot gc2 = c2.GetNomClosedSlot();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);
				GeoUnitVector l1 = new GeoUnitVector(gc1.LongitudeI, gc1.LongitudeJ, gc1.LongitudeK);
				GeoUnitVector l2 = new GeoUnitVector(gc2.LongitudeI, gc2.LongitudeJ, gc2.LongitudeK);

				// Closed slots need both the normal and the longitude direction to agree, so a
				// match on only one still fails.
				ans = (Math.Abs(u1.Dot(u2)) > cos1) && (Math.Abs(l1.Dot(l2)) > cos1);
			}
			else if(feat1 is GdtSimpleNotch)
			{
				GdtSimpleNotch c1 = feat1 as GdtSimpleNotch;
				GdtSimpleNotch c2 = feat2 as GdtSimpleNotch;

				GeoNotch gc1 = c1.GetNomNotch();
				GeoNotch gc2 = c2.GetNomNotch();

				GeoVector u1 = new GeoVector(gc1.I, gc1.J, gc1.K);
				GeoVector u2 = new GeoVector(gc2.I, gc2.J, gc2.K);
				GeoVector l1 = new GeoVector(gc1.LongitudeI, gc1.LongitudeJ, gc1.LongitudeK);
				GeoVector l2 = new GeoVector(gc2.LongitudeI, gc2.LongitudeJ, gc2.LongitudeK);

				ans = (Math.Abs(u1.Dot(u2)) > cos1) && (Math.Abs(l1.Dot(l2)) > cos1);
			}
			else if(feat1 is GdtSimpleEllipse)
			{
				GdtSimpleEllipse c1 = feat1 as GdtSimpleEllipse;
				GdtSimpleEllipse c2 = feat2 as GdtSimpleEllipse;

				GeoEllipse gc1 = c1.GetNomEllipse();
				GeoEllipse gc2 = c2.GetNomEllipse();

				GeoVector u1 = new GeoVector(gc1.I, gc1.J, gc1.K);
				GeoVector u2 = new GeoVector(gc2.I, gc2.J, gc2.K);
				GeoVector l1 = new GeoVector(gc1.LongitudeI, gc1.LongitudeJ, gc1.LongitudeK);
				GeoVector l2 = new GeoVector(gc2.LongitudeI, gc2.LongitudeJ, gc2.LongitudeK);

				ans = (Math.Abs(u1.Dot(u2)) > cos1) && (Math.Abs(l1.Dot(l2)) > cos1);
			}
			else if(feat1 is GdtPoint)
			{
				GdtPoint c1 = feat1 as GdtPoint;
				GdtPoint c2 = feat2 as GdtPoint;

				GeoVector gc1 = c1.GetNomVector();
				GeoVector gc2 = c2.GetNomVector();

				// Points carry no direction to compare, so they always qualify, as do the branches
				// for simple points, spheres, surfaces, curves and extrusions.
				ans = true;
			}
			else if(feat1 is GdtSimplePoint)
			{
				ans = true;
			}
			else if(feat1 is GdtSimpleSphere)
			{
				ans = true;
			}
			else if(feat1 is GdtLine)
			{
				GdtLine c1 = feat1 as GdtLine;
				GdtLine c2 = feat2 as GdtLine;

				GeoUnitVector normal1 = c1.GetNomNormal();
				GeoUnitVector normal2 = c2.GetNomNormal();

				// Lines are compared by their nominal normals rather than by an IJK direction read
				// from a geometry object.
				ans = (Math.Abs(normal1.Dot(normal2)) > cos1);
			}
			else if(feat1 is GdtSimpleLine)
			{
				GdtSimpleLine c1 = feat1 as GdtSimpleLine;
				GdtSimpleLine c2 = feat2 as GdtSimpleLine;

				GeoLine gc1 = c1.GetNomLine();
				GeoLine gc2 = c2.GetNomLine();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtSimplePlane)
			{
				GdtSimplePlane c1 = feat1 as GdtSimplePlane;
				GdtSimplePlane c2 = feat2 as GdtSimplePlane;

				GeoPlane gc1 = c1.GetNomPlane();
				GeoPlane gc2 = c2.GetNomPlane();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtOpenSlot)
			{
				GdtOpenSlot c1 = feat1 as GdtOpenSlot;
				GdtOpenSlot c2 = feat2 as GdtOpenSlot;

				GeoOpenSlot gc1 = c1.GetNomOpenSlot();
				GeoOpenSlot gc2 = c2.GetNomOpenSlot();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtCompoundWidth)
			{
				GdtCompoundWidth c1 = feat1 as GdtCompoundWidth;
				GdtCompoundWidth c2 = feat2 as GdtCompoundWidth;

				GeoOpenSlot gc1 = c1.GetNomCompoundWidth();
				GeoOpenSlot gc2 = c2.GetNomCompoundWidth();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtCompoundWedge)
			{
				GdtCompoundWedge c1 = feat1 as GdtCompoundWedge;
				GdtCompoundWedge c2 = feat2 as GdtCompoundWedge;

				GeoWedge gc1 = c1.GetNomCompoundWedge();
				GeoWedge gc2 = c2.GetNomCompoundWedge();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtSurfaceOfRevolution)
			{
				GdtSurfaceOfRevolution c1 = feat1 as GdtSurfaceOfRevolution;
				GdtSurfaceOfRevolution c2 = feat2 as GdtSurfaceOfRevolution;

				GeoLine gc1 = c1.GetNomAxis();
				GeoLine gc2 = c2.GetNomAxis();

				GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
				GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

				ans = (Math.Abs(u1.Dot(u2)) > cos1);
			}
			else if(feat1 is GdtSurface || feat1 is GdtCurve)
			{
				ans = true;
			}
			else if(feat1 is GdtExtrude)
			{
				ans = true;
			}
			else if(feat1 is GdtCompoundHole)
			{
				// Stays false unless a smallest cylinder is found in the first hole and a cylinder
				// sits at the same position in the second.
				ans = false;
				GdtAppliedFeatureCollection chcol1 = (feat1 as GdtCompoundHole).GetSubFeatures();
				// 1e100 is an upper bound, so the first cylinder found always replaces it. The
				// strict < keeps the earliest of equal radii; for example, radii 5, 3, 3 pick
				// index 1.
				double radius = 1e100;
				GdtCylinder cyl = null;
				int index = 0;
				for(int i = 0; i < chcol1.Count; i++)
				{
					if(chcol1[i].Feature is GdtCylinder) // should always be true... but safety check
					{
						GdtCylinder tcyl = chcol1[i].Feature as GdtCylinder;
						GeoCylinder gcyl = tcyl.GetNomCylinder();
						if(gcyl.R < radius)
						{
							radius = gcyl.R;
							cyl = tcyl;
							index = i;
						}
					}
				}

				if(cyl != null) // should always be true... but safety check
				{
					// The sub-feature at the same index in the second hole is taken as the
					// counterpart, so both holes are expected to list their cylinders in the same
					// order.
					GdtCylinder cyl2 = ((feat2 as GdtCompoundHole).GetSubFeatures()[index].Feature) as GdtCylinder;
					if(cyl2 != null) // should always be true... but safety check
					{
						GeoCylinder gc1 = cyl.GetNomCylinder();
						GeoCylinder gc2 = cyl2.GetNomCylinder();

						GeoUnitVector u1 = new GeoUnitVector(gc1.I, gc1.J, gc1.K);
						GeoUnitVector u2 = new GeoUnitVector(gc2.I, gc2.J, gc2.K);

						ans = (Math.Abs(u1.Dot(u2)) > cos1);
					}
				}
			}

			return ans;

		}//end of CanBePatternLocation

		/// <summary>
		/// Returns the index of the smallest value in dists, a list of boxed doubles, with chain
		/// read in parallel by index. Values within epsilon of the current minimum count as ties. A
		/// tie moves the index to a GdtPlane entry unless the kept entry is already recorded as a
		/// plane. dists must hold at least one element.
		/// </summary>
		private int FindMinimumIndex(ArrayList dists, GdtFeatureCollection chain)
		{
			int index = 0;
			double mmin = (double)dists[index];
			// prev records the chain entry at the chosen index. It starts null, so entry 0 is
			// never seen as a plane and a later tied plane still replaces it.
			GdtFeature prev = null;

			for(int i = 1; i < dists.Count; i++)
			{
				// A value must be lower by more than epsilon to become the new minimum. A tie does
				// not change mmin, so later ties are measured against the first value kept.
				if((double)dists[i] < mmin - epsilon)
				{
					mmin = (double)dists[i];
					index = i;
					if(chain != null)
					{
						prev = chain[i];
					}
				}
				else if((Math.Abs((double)dists[i] - mmin) < epsilon) && (!(prev is GdtPlane)))
				{
					// For example, take dists 2.0, 1.0, 1.0 where only chain[2] is a plane. At i=1
					// the index becomes 1 with a non-plane prev; at i=2 the value ties and the
					// index switches to 2. With a null chain, ties never move the index.
					if((chain != null) && (chain[i] is GdtPlane))
					{
						   prev = chain[i];
						   index = i;
					}
				}

			}//end of for(int i = 1; i < dists.Count; i++)

			return index;

		}//end of FindMinimumIndex
	}
}
