/*
 * Strips datum references that add nothing from a tolerance annotation, and builds, records and
 * names extra tolerances for the master datum features. RemoveExcessDatums compares the actual
 * origin points and directions of the toleranced feature and its datum features, flattening
 * patterns with ExpandPattern, and clears the secondary and/or tertiary tier when the geometry
 * makes them redundant. AssignMasterDatumTolerances classifies the first primary, secondary and
 * tertiary master datums and dispatches to a DatumCase method. Those methods gather new
 * annotations into one shared collection through the form, location and orientation helpers, each
 * of which finds its datum's record in _spv.SortedFeatures. Every result then goes through
 * AddAnnotation into both the part and _undoList, which DeleteUnusedDatums and NameAnnotations
 * later walk.
 */
using System;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;

namespace MidaVex.GenerativeToleranceSchemes {

	public partial class GdtGenerativeToleranceSchemes {

		/// <summary>
		/// Annotations without datum tiers are left alone. The tier counts are read once, so a tier
		/// cleared by an earlier block still counts for the blocks after it; for example, the
		/// coaxial check below can still run after the first block has cleared the tertiary.
		/// </summary>
		private void RemoveExcessDatums(GdtAnnotation anno) {
			if (anno is GdtWithDatums) {
				GdtWithDatums		gwd = anno as GdtWithDatums;
				GdtAppliedDatumCollection primary = gwd.GetPrimaryDatums();
				GdtAppliedDatumCollection secondary = gwd.GetSecondaryDatums();
				GdtAppliedDatumCollection tertiary = gwd.GetTertiaryDatums();

				int		countPrimary	= primary.Count;
				int		countSecondary	= secondary.Count;
				int		countTertiary	= tertiary.Count;

				// With exactly one primary and one secondary, the branches are tried in order and
				// only the first match runs. After each DistanceBetweenOriginData call, the point
				// and vector passed in are read as that feature's origin and direction: p1/v1 for
				// the toleranced feature, p2/v2 for the primary, p3/v3 for the secondary.
				if (countPrimary == 1 && countSecondary == 1) {
					GeoPoint p1 = new GeoPoint(), p2 = new GeoPoint(), p3 = new GeoPoint();
					GeoUnitVector v1 = new GeoUnitVector(), v2 = new GeoUnitVector(), v3 = new GeoUnitVector();
					GdtFeature.GdtDistanceBetweenOriginType dboT		= anno.Feature.DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p1, v1);
					GdtFeature.GdtDistanceBetweenOriginType dboP		= primary[0].Datum.Feature.DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p2, v2);
					GdtFeature.GdtDistanceBetweenOriginType dboS		= secondary[0].Datum.Feature.DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p3, v3);
					// Point primary, line secondary and line feature, where both the secondary's
					// and the feature's directions have an absolute dot product with the primary's
					// above cos1. If the feature's axis also passes within 0.00001 of the
					// secondary's origin point, the tertiary is dropped.
					if (dboP == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_POINT &&
						dboS == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE &&
						dboT == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE &&
						Math.Abs(v2.Dot(v3)) > cos1 && Math.Abs(v2.Dot(v1)) > cos1)	{
						GeoLine axis = new GeoLine();
						axis.XYZIJK(p1.X,p1.Y,p1.Z,v1.I,v1.J,v1.K);
						if (axis.Distance(p3) < 0.00001) {
							gwd.SetTertiaryDatums(null);
						}
					}
					else if (dboP == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_POINT &&
						dboS == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE &&
						anno.Feature is GdtPattern &&
						Math.Abs(v2.Dot(v3)) > cos1)	{
						// Pattern variant of the case above. Every flattened member must be a line
						// whose axis passes within 0.00001 of the secondary's point. The first
						// member that fails ends the loop and keeps the tertiary.
						GdtFeatureCollection gfc = new GdtFeatureCollection();
						this.ExpandPattern(anno.Feature as GdtPattern,gfc);
						if (gfc != null && gfc.Count > 0) {
							bool excess = true;
							for (int i=0;excess && i<gfc.Count;i++) {
								// This overwrites p1, v1 and dboT, so from here on they hold the
								// member's data, not the pattern's.
								dboT = gfc[i].DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p1, v1);
								if (dboT == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE) {
									GeoLine axis = new GeoLine();
									axis.XYZIJK(p1.X,p1.Y,p1.Z,v1.I,v1.J,v1.K);
									if (axis.Distance(p3) > 0.00001) {
										excess = false;
									}
								}
								else {
									excess = false;
								}
							}
							if (excess) {
								gwd.SetTertiaryDatums(null);
							}
						}
					}
					else if (dboP == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_POINT &&
						dboS == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_POINT &&
						anno.Feature is GdtPattern)	{
						// Point primary and point secondary on a patterned feature. Each member
						// must be of point type, and its direction must have an absolute dot
						// product below cos89 with v2 × v3, the vector perpendicular to both datum
						// directions.
						GdtFeatureCollection gfc = new GdtFeatureCollection();
						this.ExpandPattern(anno.Feature as GdtPattern,gfc);
						if (gfc != null && gfc.Count > 0) {
							bool excess = true;
							for (int i=0;excess && i<gfc.Count;i++) {
								dboT = gfc[i].DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p1, v1);
								if (dboT == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_POINT) {
									GeoUnitVector plane = v2.Cross(v3);
									// A member at or above cos89 against that perpendicular keeps
									// the tertiary.
									if (Math.Abs(v1.Dot(plane)) >= cos89) {
										excess = false;
									}
								}
								else {
									excess = false;
								}
							}
							if (excess) {
								gwd.SetTertiaryDatums(null);
							}
						}
					}
					else if (countTertiary == 0 &&
						dboP == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE &&
						dboS == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_POINT &&
						Math.Abs(v2.Dot(v3)) > cos1)	{
						// Line primary and point secondary with no tertiary; a single feature is
						// handled as a one-member list. The secondary is cleared only if every
						// member is a line whose direction has an absolute dot product above cos1
						// with the primary's.
						GdtFeatureCollection gfc = new GdtFeatureCollection();
						if (anno.Feature is GdtPattern) {
							this.ExpandPattern(anno.Feature as GdtPattern,gfc);
						}
						else {
							gfc.Add(anno.Feature);
						}
						if (gfc != null && gfc.Count > 0) {
							bool excess = true;
							for (int i=0;excess && i<gfc.Count;i++) {
								dboT = gfc[i].DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p1, v1);
								GeoLine axis = new GeoLine();
								axis.XYZIJK(p1.X,p1.Y,p1.Z,v1.I,v1.J,v1.K);
								if (dboT != GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE ||
									!(Math.Abs(v2.Dot(v1)) > cos1)) {
									excess = false;
								}
							}
							if (excess) {
								gwd.SetSecondaryDatums(null);
							}
						}
					}
				}
				// This block runs whatever the secondary count is. If the primary is a line and
				// every member is a parallel line whose axis passes within 0.00001 of the
				// primary's origin point, both lower tiers are cleared.
				if (countPrimary == 1) {
					GeoPoint p2 = new GeoPoint(), p3 = new GeoPoint();
					GeoUnitVector v2 = new GeoUnitVector(), v3 = new GeoUnitVector();
					GdtFeature.GdtDistanceBetweenOriginType dboP		= primary[0].Datum.Feature.DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p2, v2);
					GdtFeatureCollection gfc = new GdtFeatureCollection();
					if (anno.Feature is GdtPattern) {
						this.ExpandPattern(anno.Feature as GdtPattern,gfc);
					}
					else {
						gfc.Add(anno.Feature);
					}
					if (gfc != null && gfc.Count > 0 &&
						dboP == GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE)	{
						bool excess = true;
						for (int i=0;excess && i<gfc.Count;i++) {
							GdtFeature.GdtDistanceBetweenOriginType dboS = gfc[i].DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p3, v3);
							GeoLine axis = new GeoLine();
							axis.XYZIJK(p3.X,p3.Y,p3.Z,v3.I,v3.J,v3.K);
							// For example, a member axis lying 0.00002 from p2 fails the last
							// test, and both tiers are kept.
							if (dboS != GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE ||
								!(Math.Abs(v2.Dot(v3)) > cos1) ||
								!(axis.Distance(p2) < 0.00001)) {
								excess = false;
							}
						}
						if (excess) {
							gwd.SetSecondaryDatums(null);
							gwd.SetTertiaryDatums(null);
						}
					}
				}
				// For runouts, when every primary datum is axial, the secondary and tertiary are
				// cleared. With zero primaries excess stays true, so they are cleared anyway.
				if (anno is GdtTotalRunout || anno is GdtCircularRunout) {
					bool excess = true;
					GeoPoint				p1;
					GeoUnitVector			v1;
					GdtFeature.GdtDistanceBetweenOriginType	dbo;
					p1 = new GeoPoint();
					v1 = new GeoUnitVector();
					for (int i=0;i<countPrimary;i++) {
						dbo = primary[i].Datum.Feature.DistanceBetweenOriginData(GdtActualNominal._ACTUAL, p1, v1);
						if (dbo != GdtFeature.GdtDistanceBetweenOriginType.DBO_POINT_LINE) {
							excess = false;
						}
					}
					if (excess) {
						gwd.SetSecondaryDatums(null);
						gwd.SetTertiaryDatums(null);
					}
				}
			}
		}

		/// <summary>
		/// Flattens nested patterns depth-first and appends only the leaf features; feats is not
		/// cleared first. For example, pattern {A, pattern {B, C}, D} appends A, B, C, D.
		/// </summary>
		private void ExpandPattern(GdtPattern pat, GdtFeatureCollection feats) {
			GdtAppliedFeatureCollection afc = pat.GetSubFeatures();
			for (int i=0;i<afc.Count;i++) {
				GdtPattern sub = afc[i].Feature as GdtPattern;
				if (sub != null) {
					this.ExpandPattern(sub,feats);
				}				
				else {
					feats.Add(afc[i].Feature);
				}
			}
		}

		/// <summary>
		/// Null or empty input gives false. Otherwise each datum must report EUSIN_ACTUAL. A
		/// pattern that reports something else passes only if all of its sub-features pass, and an
		/// empty pattern passes.
		/// </summary>
		private bool IsPrimaryAxial(GdtAppliedDatumCollection pri) {
			bool axial = false;
			if (pri != null && pri.Count > 0) {
				axial = true;
				for (int i=0;axial && i<pri.Count;i++) {
					GeoUnitVector	v1			= new GeoUnitVector();
					if (pri[i].Datum.Feature.AngleBetweenOriginData(GdtActualNominal._ACTUAL,v1) != GdtFeature.GdtAngleBetweenOriginType.EUSIN_ACTUAL) {
						if (pri[i].Datum.Feature is GdtPattern) {
							GdtAppliedFeatureCollection afc = (pri[i].Datum.Feature as GdtPattern).GetSubFeatures();
							for (int j=0;axial && j<afc.Count;j++) {
								// Each sub-feature is wrapped in a temporary datum with no
								// material modifier so the same test can recurse on it. The
								// wrapper is detached from the feature and released after use.
								GdtAppliedDatumCollection	pri2	= new GdtAppliedDatumCollection();
								GdtDatum					d		= new GdtDatum();
								d.Feature = afc[j].Feature;
								pri2.Add(new GdtAppliedDatum(d,GdtMCM.NONE_APPLIES));
								axial = this.IsPrimaryAxial(pri2);
								d.Feature = null;
								GdtPart.ReleaseGdtObject(d);
							}
						}
						else {
							axial = false;
						}
					}
				}
			}
			return(axial);
		}

		/// <summary>
		/// Rebuilds _allDatums from the part's current annotations. IsDatumLetterUsed reads this
		/// list, so it reflects the part only as of the last call here.
		/// </summary>
		private void FindAllDatums() {
			_allDatums.Clear();
			for (int i=0;i<_part.Annotations.Count;i++) {
				GdtDatum d = _part.Annotations[i] as GdtDatum;
				if (d != null) {
					_allDatums.Add(d);
				}
			}
		}

		/// <summary>
		/// Returns the first datum among the annotations applied to the feature, or null if there
		/// is none.
		/// </summary>
		private GdtDatum IsFeatureAlreadyDatum(GdtFeature feat) {
			GdtDatum				result	= null;
			GdtObjectCollection		applied	= feat.GetAppliedAnnotations();
			for (int i=0;result == null && i<applied.Count;i++) {
				if (applied[i] is GdtDatum) {
					result = applied[i] as GdtDatum;
				}
			}
			return(result);
		}

		/// <summary>
		/// string.Compare here is case- and culture-sensitive, so "A" and "a" count as different
		/// letters.
		/// </summary>
		private bool IsDatumLetterUsed(string dl) {
			bool result = false;
			for (int i=0;i<_allDatums.Count;i++) {
				GdtDatum d = _allDatums[i] as GdtDatum;
				if (string.Compare(dl,d.DatumIdentifier) == 0) {
					return(true);
				}
			}
			return(result);
		}

		/// <summary>
		/// A null assembly counts as invalid.
		/// </summary>
		private bool IsAssemblyMethodValid(GdtAssemblyFeatures assy) {
			bool valid = false;
			if (assy != null) {
				valid = assy.IsValid();
			}
			return(valid);
		}

		/// <summary>
		/// Recording the annotation in _undoList is what makes it visible to DeleteUnusedDatums and
		/// NameAnnotations.
		/// </summary>
		private void AddAnnotation(GdtAnnotation anno) {
			_undoList.Add(anno);
			_part.Annotations.Add(anno);
		}

		private void DeleteUnusedDatums() {
			// The loop walks backward so that removing entry i does not shift the entries still to
			// be visited. A datum with no applied annotations is removed from the part and from
			// the list, and its feature link is cleared.
			for (int i=_undoList.Count-1;i>=0;i--) {
				if (_undoList[i] is GdtDatum && _undoList[i].GetAppliedAnnotations().Count < 1) {
					_part.Annotations.Remove(_undoList[i]);
					_undoList[i].Feature = null;
					_undoList.Remove(i);
				}
			}
		}

		private void NameAnnotations() {
			// BinarySearch needs a sorted list. Generated names are not added to the list; the
			// per-type counter, which only ever increases, keeps them apart.
			_existingAnnotationNames.Sort();
			for (int i=0;i<_undoList.Count;i++) {
				NameGenerator	ng		= this.FindOrCreateNameGenerator(_undoList[i].GetType());
				// The name is the annotation's ToString text plus its type's next counter value.
				// For example, with the counter at 0 and "X1" already taken, the first annotation
				// of that type becomes X2 and the next becomes X3.
				string			newName	= _undoList[i].ToString()+(++ng.Index);
				while (_existingAnnotationNames.BinarySearch(newName) >= 0) {
					newName	= _undoList[i].ToString()+(++ng.Index);
				}
				_undoList[i].Name = newName;
			}
		}

		/// <summary>
		/// Generators are matched by exact type and kept once created, so counters carry over
		/// between calls.
		/// </summary>
		private NameGenerator FindOrCreateNameGenerator(Type type) {
			for (int i=0;i<_nameGenerators.Count;i++) {
				NameGenerator	current = (NameGenerator)_nameGenerators[i];
				if (current.TheType == type) {
					return(current);
				}
			}
			NameGenerator ng = new NameGenerator(type);
			_nameGenerators.Add(ng);
			return(ng);
		}

		/// <summary>
		/// For each master primary, looks up its verified record by Equals. A form tolerance at
		/// PrimaryTolValue is added only if the record exists and is not already form-controlled;
		/// null results are skipped.
		/// </summary>
		private void PrimaryForm(GdtAnnotationCollection anno) {
			for (int i=0;i<_masterPrimary.Count;i++) {
				GdtVerifiedFeature		tv = null;
				for (int j=0;tv == null && j<_spv.SortedFeatures.Count;j++) {
					if (_spv.SortedFeatures[j].Feature.Equals(_masterPrimary[i].Datum.Feature)) {
						tv = _spv.SortedFeatures[j];
					}
				}
				if (tv != null && !tv.FormControlled) {
					GdtAnnotation	f		= this.CreateForm(tv.Feature,_rules.PrimaryTolValue);
					if (f != null) {
						anno.Add(f);
					}
				}
			}
		}

		/// <summary>
		/// Applies only when the single primary is a pattern. Adds a location tolerance with no
		/// datum references unless X, Y and Z are all already controlled.
		/// </summary>
		private void PrimaryLocation(GdtAnnotationCollection anno) {
			if (_masterPrimary.Count == 1 && (_masterPrimary[0].Datum.Feature is GdtPattern)) {
				GdtVerifiedFeature		tv = null;
				for (int j=0;tv == null && j<_spv.SortedFeatures.Count;j++) {
					if (_spv.SortedFeatures[j].Feature.Equals(_masterPrimary[0].Datum.Feature)) {
						tv = _spv.SortedFeatures[j];
					}
				}
				if (tv != null) {
					if (!tv.XControlled || !tv.YControlled || !tv.ZControlled) {
						GdtAnnotationCollection gac = this.CreateDatumLocation(tv,new GdtAppliedDatumCollection(),new GdtAppliedDatumCollection(),new GdtAppliedDatumCollection(),_rules.SecondaryFOSValue,_rules.SecondaryNonFOSValue,true);
						if (gac != null) {
							for (int i=0;i<gac.Count;i++) {
								anno.Add(gac[i]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Location is relative to the primary. Without relationships it is always generated; with
		/// relationships, only when some translation is still uncontrolled.
		/// </summary>
		private void SecondaryLocation(GdtAnnotationCollection anno, bool hasRelationships) {
			for (int i=0;i<_masterSecondary.Count;i++) {
				GdtVerifiedFeature		tv = null;
				for (int j=0;tv == null && j<_spv.SortedFeatures.Count;j++) {
					if (_spv.SortedFeatures[j].Feature.Equals(_masterSecondary[i].Datum.Feature)) {
						tv = _spv.SortedFeatures[j];
					}
				}
				if (tv != null) {
					if (!hasRelationships || !tv.XControlled || !tv.YControlled || !tv.ZControlled) {
						GdtAnnotationCollection gac = this.CreateDatumLocation(tv,_masterPrimary,new GdtAppliedDatumCollection(),new GdtAppliedDatumCollection(),_rules.SecondaryFOSValue,_rules.SecondaryNonFOSValue,false);
						if (gac != null) {
							for (int j=0;j<gac.Count;j++) {
								anno.Add(gac[j]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same as the secondary case, but references the primary and secondary and uses the
		/// tertiary values.
		/// </summary>
		private void TertiaryLocation(GdtAnnotationCollection anno, bool hasRelationships) {
			for (int i=0;i<_masterTertiary.Count;i++) {
				GdtVerifiedFeature		tv = null;
				for (int j=0;tv == null && j<_spv.SortedFeatures.Count;j++) {
					if (_spv.SortedFeatures[j].Feature.Equals(_masterTertiary[i].Datum.Feature)) {
						tv = _spv.SortedFeatures[j];
					}
				}
				if (tv != null) {
					if (!hasRelationships || !tv.XControlled || !tv.YControlled || !tv.ZControlled) {
						GdtAnnotationCollection gac = this.CreateDatumLocation(tv,_masterPrimary,_masterSecondary,new GdtAppliedDatumCollection(),_rules.TertiaryFOSValue,_rules.TertiaryNonFOSValue,false);
						if (gac != null) {
							for (int j=0;j<gac.Count;j++) {
								anno.Add(gac[j]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Tertiary location that references only the primary.
		/// </summary>
		private void TertiaryLocation2Primary(GdtAnnotationCollection anno, bool hasRelationships) {
			for (int i=0;i<_masterTertiary.Count;i++) {
				GdtVerifiedFeature		tv = null;
				for (int j=0;tv == null && j<_spv.SortedFeatures.Count;j++) {
					if (_spv.SortedFeatures[j].Feature.Equals(_masterTertiary[i].Datum.Feature)) {
						tv = _spv.SortedFeatures[j];
					}
				}
				if (tv != null) {
					if (!hasRelationships || !tv.XControlled || !tv.YControlled || !tv.ZControlled) {
						GdtAnnotationCollection gac = this.CreateDatumLocation(tv,_masterPrimary,new GdtAppliedDatumCollection(),new GdtAppliedDatumCollection(),_rules.TertiaryFOSValue,_rules.TertiaryNonFOSValue,false);
						if (gac != null) {
							for (int j=0;j<gac.Count;j++) {
								anno.Add(gac[j]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A pattern secondary that gets a location skips orientation through continue. A
		/// non-pattern, or a pattern with relationships whose X, Y and Z are all controlled, falls
		/// through to the orientation test on the rotational flags.
		/// </summary>
		private void SecondaryOrientation(GdtAnnotationCollection anno, bool hasRelationships) {
			for (int i=0;i<_masterSecondary.Count;i++) {
				GdtVerifiedFeature		tv = null;
				for (int j=0;tv == null && j<_spv.SortedFeatures.Count;j++) {
					if (_spv.SortedFeatures[j].Feature.Equals(_masterSecondary[i].Datum.Feature)) {
						tv = _spv.SortedFeatures[j];
					}
				}
				if (tv != null && tv.Feature is GdtPattern) {
					if (!hasRelationships || !tv.XControlled || !tv.YControlled || !tv.ZControlled) {
						GdtAnnotationCollection gac = this.CreateDatumLocation(tv,_masterPrimary,new GdtAppliedDatumCollection(),new GdtAppliedDatumCollection(),_rules.SecondaryFOSValue,_rules.SecondaryNonFOSValue,true);
						if (gac != null) {
							for (int j=0;j<gac.Count;j++) {
								anno.Add(gac[j]);
							}
						}
						continue;
					}
				}
				if (tv != null) {
					if (!hasRelationships || !tv.RxControlled || !tv.RyControlled || !tv.RzControlled) {
						GdtAnnotation	r	= this.CreateDatumOrientation(tv.Feature,_masterPrimary,new GdtAppliedDatumCollection(),new GdtAppliedDatumCollection(),_rules.SecondaryFOSValue,_rules.SecondaryNonFOSValue);
						if (r != null) {
							anno.Add(r);
						}
					}
				}
			}
		}

		/// <summary>
		/// Orientation relative to the primary and secondary, using the tertiary values.
		/// </summary>
		private void TertiaryOrientation(GdtAnnotationCollection anno, bool hasRelationships) {
			for (int i=0;i<_masterTertiary.Count;i++) {
				GdtVerifiedFeature		tv = null;
				for (int j=0;tv == null && j<_spv.SortedFeatures.Count;j++) {
					if (_spv.SortedFeatures[j].Feature.Equals(_masterTertiary[i].Datum.Feature)) {
						tv = _spv.SortedFeatures[j];
					}
				}
				if (tv != null) {
					if (!hasRelationships || !tv.RxControlled || !tv.RyControlled || !tv.RzControlled) {
						GdtAnnotation	r	= this.CreateDatumOrientation(tv.Feature,_masterPrimary,_masterSecondary,new GdtAppliedDatumCollection(),_rules.TertiaryFOSValue,_rules.TertiaryNonFOSValue);
						if (r != null) {
							anno.Add(r);
						}
					}
				}
			}
		}

		/// <summary>
		/// Tertiary orientation that references only the primary.
		/// </summary>
		private void TertiaryOrientation2Primary(GdtAnnotationCollection anno, bool hasRelationships) {
			for (int i=0;i<_masterTertiary.Count;i++) {
				GdtVerifiedFeature		tv = null;
				for (int j=0;tv == null && j<_spv.SortedFeatures.Count;j++) {
					if (_spv.SortedFeatures[j].Feature.Equals(_masterTertiary[i].Datum.Feature)) {
						tv = _spv.SortedFeatures[j];
					}
				}
				if (tv != null) {
					if (!hasRelationships || !tv.RxControlled || !tv.RyControlled || !tv.RzControlled) {
						GdtAnnotation	r	= this.CreateDatumOrientation(tv.Feature,_masterPrimary,new GdtAppliedDatumCollection(),new GdtAppliedDatumCollection(),_rules.TertiaryFOSValue,_rules.TertiaryNonFOSValue);
						if (r != null) {
							anno.Add(r);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the master datums their own tolerances. The case family follows the primary datum
		/// feature: a plane (1x), a pattern (2x), an axis (5x with a secondary only, 3x with a
		/// tertiary too), a point (71). The tiers set pick the case within the family, and a
		/// secondary that the primary can only orient (at an angle to it, or an axis square to a
		/// plane primary, or a plane square to an axis primary) takes an orientation case.
		/// </summary>
		private void AssignMasterDatumTolerances() {
			// Verify runs before the early return, so it runs even when there is no primary.
			_spv.Verify();
			if (_masterPrimary.Count < 1) {
				return;
			}
			GeoUnitVector	pv		= new GeoUnitVector();
			GeoUnitVector	sv		= new GeoUnitVector();
			GeoUnitVector	tv		= new GeoUnitVector();
			// Only the first datum of each tier is classified, from nominal data; the origin point
			// is discarded.
			GdtFeature.GdtDistanceBetweenOriginType	pt	= _masterPrimary[0].Datum.Feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, new GeoPoint(), pv);
			// Defaulting st to pt means a missing secondary never counts as a type mismatch.
			GdtFeature.GdtDistanceBetweenOriginType	st	= pt;
			bool			hasSec	= _masterSecondary.Count > 0;
			bool			hasTer	= _masterTertiary.Count > 0;
			if (hasSec) {
				st = _masterSecondary[0].Datum.Feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, new GeoPoint(), sv);
			}
			if (hasTer) {
				_masterTertiary[0].Datum.Feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, new GeoPoint(), tv);
			}
			double	ps			= Math.Abs(pv.Dot(sv));
			// Orientation applies when the secondary's absolute dot product with the primary lies
			// strictly between cos89 and cos1, or is at least cos1 but the two features differ in
			// type. A zero-length secondary vector never orients.
			bool	orient		= hasSec && sv.Length() > 0 && ((ps > cos89 && ps < cos1) || (ps >= cos1 && st != pt));
			bool	tertiaryParallel	= hasTer && Math.Abs(pv.Dot(tv)) > cos1;
			// Tolerances already on the part relate the datum features to one another.
			bool	hasRelationships	= false;
			// The loop stops at the first non-datum annotation. It sees only the annotations
			// present before this call adds any.
			for (int i=0;!hasRelationships && i<_part.Annotations.Count;i++) {
				hasRelationships = !(_part.Annotations[i] is GdtDatum);
			}
			GdtAnnotationCollection	anno	= new GdtAnnotationCollection();
			// Patterns are tested before plane or line type, so a pattern primary always takes a
			// 2x case.
			if (_masterPrimary[0].Datum.Feature is GdtPattern) {
				if (!hasSec)		DatumCase21(anno, tertiaryParallel, hasRelationships);
				else if (!hasTer)	{ if (orient) DatumCase212(anno, tertiaryParallel, hasRelationships); else DatumCase22(anno, tertiaryParallel, hasRelationships); }
				else if (orient)	DatumCase216(anno, tertiaryParallel, hasRelationships);
				else				DatumCase25(anno, tertiaryParallel, hasRelationships);
			}
			else if (pt == GdtFeature.GdtDistanceBetweenOriginType.Plane) {
				if (!hasSec)		DatumCase11(anno, tertiaryParallel, hasRelationships);
				else if (orient)	{ if (hasTer) DatumCase216(anno, tertiaryParallel, hasRelationships); else DatumCase212(anno, tertiaryParallel, hasRelationships); }
				else if (!hasTer)	DatumCase111(anno, tertiaryParallel, hasRelationships);
				else				DatumCase110(anno, tertiaryParallel, hasRelationships);
			}
			else if (pt == GdtFeature.GdtDistanceBetweenOriginType.Line) {
				if (!hasSec)		DatumCase51(anno, tertiaryParallel, hasRelationships);
				else if (!hasTer)	{ if (orient) DatumCase315(anno, tertiaryParallel, hasRelationships); else DatumCase52(anno, tertiaryParallel, hasRelationships); }
				else if (orient)	DatumCase39(anno, tertiaryParallel, hasRelationships);
				else				DatumCase32(anno, tertiaryParallel, hasRelationships);
			}
			else {
				// Any primary type other than pattern, plane or line falls to case 71.
				DatumCase71(anno, tertiaryParallel, hasRelationships);
			}
			// New annotations reach the part only after the chosen case method has finished, and
			// each one also goes into _undoList.
			for (int i=0;i<anno.Count;i++) {
				AddAnnotation(anno[i]);
			}
		}

		/// <summary>
		/// A plane primary alone needs only its form tolerance.
		/// </summary>
		private void DatumCase11(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships) {
			this.PrimaryForm(anno);
		}


		/// <summary>
		/// Primary form followed by secondary location.
		/// </summary>
		private void DatumCase12(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships) {
			this.PrimaryForm(anno);
			this.SecondaryLocation(anno,hasRelationships);
		}

		/// <summary>
		/// Cases 13, 14 and 15 run the same steps: form, then secondary and tertiary location.
		/// </summary>
		private void DatumCase13(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships) {
			this.PrimaryForm(anno);
			this.SecondaryLocation(anno,hasRelationships);
			this.TertiaryLocation(anno,hasRelationships);
		}

		private void DatumCase14(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships) {
			this.PrimaryForm(anno);
			this.SecondaryLocation(anno,hasRelationships);
			this.TertiaryLocation(anno,hasRelationships);
		}

		private void DatumCase15(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships) {
			this.PrimaryForm(anno);
			this.SecondaryLocation(anno,hasRelationships);
			this.TertiaryLocation(anno,hasRelationships);
		}

		/// <summary>
		/// Same steps as DatumCase12.
		/// </summary>
		private void DatumCase16(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships) {
			this.PrimaryForm(anno);
			this.SecondaryLocation(anno,hasRelationships);
		}

		/// <summary>
		/// Same steps as DatumCase12.
		/// </summary>
		private void DatumCase17(GdtAnnotationCollection anno, bool tertiaryParallel, bool hasRelationships) {
			this.PrimaryForm(anno);
			this.SecondaryLocation(anno,hasRelationships);
		}
	}
}
