/*
 * Static helpers for the pedestrian network. They clean lists (removing nulls and duplicates,
 * shuffling in place), split curves at mutual intersections or at given points, derive per-curve
 * weights from nearby program locations, and compute scalar factors for time of day, month, age,
 * mass and height. The splitting and weighting methods index geometry in an RTree and process
 * curves with Parallel.For, collecting results in concurrent collections. As a result, the split
 * outputs do not keep input order, while the weight method writes into an array indexed by curve.
 * The splitting methods read tolerance from RhinoDoc.ActiveDoc, and the combined weighting methods
 * multiply the bounded scalar factors together.
 */
using HIVE.CustomObjectClasses;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace HIVE.Utilities
{
    class Algorithms
    {
        internal Algorithms() { }

        /// <summary>
        /// Maps value linearly onto [0, 1] over [minValue, maxValue] and clamps it. For example,
        /// 42.5 over 5..80 gives 37.5 / 75 = 0.5, and 100 over the same range clamps to 1.
        /// </summary>
        internal static double NormalizeValue(double value, double minValue, double maxValue)
        {
            // A zero-width range would divide by zero, so values up to 1 (negatives included) pass
            // through unchanged and anything larger becomes 0.5.
            if (maxValue == minValue)
            {
                if (value <= 1.0)
                {
                    return value;
                }
                else
                {
                    return 0.5;
                }
            }
            else
            {
                double temp_value = (value - minValue) / (maxValue - minValue);
                temp_value = Math.Max(0.0, Math.Min(1.0, temp_value));
                return temp_value;
            }
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: as n walks down from Count − 1 to 1, element n is swapped
        /// with a random index in [0, n]. Lists of zero or one item are left unchanged.
        /// </summary>
        internal static void Shuffle<T>(List<T> list, Random random)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = random.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
        
        /// <summary>
        /// Returns a new list of the non-null items in their original order; the input list is not
        /// modified.
        /// </summary>
        internal static List<T> CheckForNulls<T>(List<T> geoList)
        {
            List<T> validTObjects = new List<T>();
            foreach (T item in geoList)
            {
                if (item != null)
                {
                    validTObjects.Add(item);
                }
            }
            return validTObjects;
        }

        //This may be better than Grasshopper's "Cull Duplicates" because this does not require autocasting. 
        internal static List<T> CheckForDuplicates<T>(List<T> geoList) where T : GeometryBase
        {
            // Keeps the first of each group of geometrically equal items by comparing each
            // candidate against every item kept so far, so cost grows quadratically with list
            // length.
            List<T> uniqueCurves = new List<T>();

            foreach (var curve in geoList)
            {
                bool isDuplicate = false;

                foreach (var uniqueCurve in uniqueCurves)
                {
                    if (GeometryBase.GeometryEquals(curve, uniqueCurve))
                    {
                        isDuplicate = true;
                        break;
                    }
                }

                if (!isDuplicate)
                {
                    uniqueCurves.Add(curve);
                }
            }

            return uniqueCurves;
        }

        /// <summary>
        /// Splits each curve at its point intersections with the other curves and explodes the
        /// pieces into segments. Curves with no intersection parameters at all go only to
        /// allIslandsDetected. Curves that meet others only at their ends are still exploded into
        /// the result.
        /// </summary>
        internal static List<Curve> MassSplitCurvesAtIntersections(List<Curve> curves, out List<Curve> allIslandsDetected)
        {
            RTree rtree = new RTree();
            for (int i = 0; i < curves.Count; i++)
            {
                BoundingBox bbox = curves[i].GetBoundingBox(true);
                // RTree ids are list positions, so args.Id in the search below indexes straight
                // back into curves.
                rtree.Insert(bbox, i);
            }

            // Each curve gets its bag up front because parameters for it can be added from any
            // parallel iteration, not just its own.
            var splitParams = new ConcurrentDictionary<int, ConcurrentBag<double>>();
            for (int i = 0; i < curves.Count; i++)
            {
                splitParams[i] = new ConcurrentBag<double>();
            }

            Parallel.For(0, curves.Count, i =>
            {
                BoundingBox bbox = curves[i].GetBoundingBox(true);
                rtree.Search(bbox, (sender, args) =>
                {
                    int otherIndex = args.Id;
                    if (otherIndex <= i) return; // avoid self & duplicates

                    // Check overlapping boxes to avoid wasted intersections
                    if (!BoundingBox.Intersection(bbox, curves[otherIndex].GetBoundingBox(true)).IsValid)
                        return;

                    var events = Rhino.Geometry.Intersect.Intersection.CurveCurve(curves[i], curves[otherIndex],
                        RhinoDoc.ActiveDoc.ModelAbsoluteTolerance,
                        RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                    if (events != null)
                    {
                        foreach (var ev in events)
                        {
                            // Overlap events are skipped, so curves running along each other are
                            // not split at the ends of the overlap.
                            if (ev.IsPoint)
                            {
                                // Each pair is visited only from its lower index, so both curves'
                                // parameters are recorded here: ParameterA belongs to curves[i]
                                // and ParameterB to curves[otherIndex].
                                splitParams[i].Add(ev.ParameterA);
                                splitParams[otherIndex].Add(ev.ParameterB);
                            }
                        }
                    }
                });
            });

            var allSegments = new ConcurrentBag<Curve>();
            var allIslands = new ConcurrentBag<Curve>();

            Parallel.For(0, curves.Count, i =>
            {
                Curve crv = curves[i];

                var paramsForCurve = new List<double>(splitParams[i]);
                paramsForCurve.Sort();

                if (paramsForCurve.Count == 0)
                {
                    allIslands.Add(crv);
                    return;
                }

                // Parameters within tolerance of either domain end are dropped, so an intersection
                // at an endpoint does not cause a split there.
                paramsForCurve = paramsForCurve.FindAll(t => t > crv.Domain.T0 + RhinoDoc.ActiveDoc.ModelAbsoluteTolerance &&
                                                                 t < crv.Domain.T1 - RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                if (paramsForCurve.Count == 0)
                {
                    // DuplicateSegments explodes polylines and polycurves into their spans, so the
                    // result holds single segments even when no split happens.
                    Curve[] unsplit = crv.DuplicateSegments();
                    foreach (var c in unsplit)
                    {
                        if (c != null && c.IsValid)
                        {
                            allSegments.Add(c);
                        }
                    }
                }
                else
                {
                    Curve[] pieces = crv.Split(paramsForCurve);
                    if (pieces != null)
                    {
                        foreach (var piece in pieces)
                        {
                            if (piece != null && piece.IsValid)
                            {
                                Curve[] segs = piece.DuplicateSegments();
                                foreach (var seg in segs)
                                {
                                    if (seg != null && seg.IsValid)
                                    {
                                        allSegments.Add(seg);
                                    }
                                }
                            }
                        }
                    }
                }
            });

            // Both outputs come from ConcurrentBag, so their order can differ between runs.
            var result = new List<Curve>(allSegments);
            allIslandsDetected = new List<Curve>(allIslands);
            return result;
        }

        /// <summary>
        /// Splits each valid curve at the given points lying within model tolerance of it, and
        /// reports the indices of points that matched no curve. Null or invalid curves are left out
        /// of the output. One point can split several curves, and a point at a curve end counts as
        /// matched even though it causes no split. When either list is null, the method returns
        /// null and the out list is empty.
        /// </summary>
        internal static List<Curve> SplitCurvesAtPoints(List<Curve> curves, List<Point3d> points, out List<int> pointIndiciesNotOnCurves)
        {
            pointIndiciesNotOnCurves = new List<int> { };
            if (curves == null || points == null) { return null; }

            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var resultCurves = new ConcurrentBag<Curve>();
            var matchedPoints = new ConcurrentDictionary<int, bool>();

            Parallel.For(0, curves.Count, curveIndex =>
            {
                Curve crv = curves[curveIndex];
                if (crv == null || !crv.IsValid) return;

                var parameters = new List<double>();

                for (int i = 0; i < points.Count; i++)
                {
                    Point3d pt = points[i];

                    if (crv.ClosestPoint(pt, out double t, tol))
                    {
                        Point3d closest = crv.PointAt(t);
                        double dist = pt.DistanceTo(closest);

                        if (dist <= tol)
                        {
                            // Several threads may mark the same index, but all of them write true.
                            matchedPoints[i] = true;
                            parameters.Add(t);
                        }
                    }
                }

                parameters.Sort();
                double domainStart = crv.Domain.T0;
                double domainEnd = crv.Domain.T1;

                parameters = parameters.FindAll(t => t > domainStart + tol && t < domainEnd - tol);

                if (parameters.Count == 0)
                {
                    resultCurves.Add(crv.DuplicateCurve());
                }
                else
                {
                    Curve[] segments = crv.Split(parameters);
                    if (segments != null)
                    {
                        foreach (Curve seg in segments)
                        {
                            resultCurves.Add(seg);
                        }
                    }
                }
            });

            var pointIndiciesNotOnCurvesLocal = new List<int>();

            for (int i = 0; i < points.Count; i++)
            {
                if (!matchedPoints.ContainsKey(i) || !matchedPoints[i])
                    pointIndiciesNotOnCurvesLocal.Add(i);
            }

            pointIndiciesNotOnCurves = pointIndiciesNotOnCurvesLocal;

            return new List<Curve>(resultCurves);
        }

        /// <summary>
        /// Produces one weight per curve, aligned by index with curves. Each weight starts from the
        /// curve's length and is reduced where nearby program influence is weak. Null or invalid
        /// curves keep weight 0.
        /// </summary>
        internal static List<double> ComputeCurveWeightsWithRTreeGaussianInverted(
            List<Curve> curves,
            List<HIVE_Network_Program> programs,
            double influenceRadius = 20.0,
            double baseSigma = 5.0,
            double sociabilityWeightFactor = 0.5,
            double smoothingOffset = 3.0)
        {
            RTree rtree = new RTree();
            for (int i = 0; i < programs.Count; i++)
                rtree.Insert(programs[i]._Location, i);

            object rtreeLock = new object();
            double[] weightArray = new double[curves.Count];

            Parallel.For(0, curves.Count, curveIndex =>
            {
                Curve crv = curves[curveIndex];
                if (crv == null || !crv.IsValid) return;

                BoundingBox bbox = crv.GetBoundingBox(true);
                // The inflated box makes the RTree return every program that could lie within
                // influenceRadius of the curve; the exact distance is checked below.
                bbox.Inflate(influenceRadius);

                List<int> nearbyProgramIndices = new List<int>();
                rtree.Search(bbox, (sender, args) =>
                {
                    lock (rtreeLock)
                    {
                        nearbyProgramIndices.Add(args.Id);
                    }
                });

                double rawSociabilityAccum = 0.0;

                foreach (int programIndex in nearbyProgramIndices)
                {
                    var program = programs[programIndex];
                    Point3d programLocation = program._Location;
                    double sociability = Math.Max(0.0, Math.Min(1.0, program._Sociability));

                    if (crv.ClosestPoint(programLocation, out double t))
                    {
                        Point3d closestPt = crv.PointAt(t);
                        double distance = programLocation.DistanceTo(closestPt);

                        if (distance <= influenceRadius)
                        {
                            // Higher sociability widens the Gaussian and raises its contribution.
                            // At distance 0 with sociability 1 and default settings, decay is 1
                            // and the contribution is 1 × 1.5 = 1.5. At distance 10 with
                            // sociability 0, sigma is 5 and decay is exp(−100/50) ≈ 0.135.
                            double adjustedSigma = baseSigma * (1.0 + sociability);
                            double gaussDecay = Math.Exp(-(distance * distance) / (2.0 * adjustedSigma * adjustedSigma));
                            double influenceContribution = gaussDecay * (1.0 + sociabilityWeightFactor * sociability);

                            rawSociabilityAccum += influenceContribution;
                        }
                    }
                }

                // With no program in range, the weight stays at the plain curve length.
                double baseLength = crv.GetLength();
                double weightedSociability = baseLength;

                if (rawSociabilityAccum > 0)
                {
                    // This logistic curve is centred on smoothingOffset. An accumulated influence
                    // of 3 gives 0.5, so the inverted value is 0.5 and, with factor 0.5, the
                    // weight is length × 0.75. Stronger influence moves the weight toward full
                    // length; weaker influence moves it toward length × (1 − factor).
                    double sigmoidSociability = 1.0 / (1.0 + Math.Exp(-rawSociabilityAccum + smoothingOffset));
                    double invertedSigmoid = 1.0 - sigmoidSociability;

                    weightedSociability = baseLength * (1.0 - invertedSigmoid * sociabilityWeightFactor);
                }

                // For factors of 1 or more this floor would be zero or negative, so 0.1 is used
                // instead.
                double minAllowedLength = baseLength * (1.0 - sociabilityWeightFactor);
                if (minAllowedLength <= 0.0) minAllowedLength = 0.1;

                weightArray[curveIndex] = Math.Max(weightedSociability, minAllowedLength);
            });

            return weightArray.ToList();
        }


        // --- Time Weighting Functions ---


        internal static double GetNormalizedTimeWeighting(double hour, double amplitude = 1.0)
        {
            // Two Gaussian bumps, each 1.5 hours wide. Hour 8 gives about 1. At hour 12.75, each
            // term is exp(−(4.75/1.5)²) ≈ 4.4e−5, so the sum is nearly 0.
            double morningPeak = amplitude * Math.Exp(-Math.Pow((hour - 8) / 1.5, 2)); // Morning peak at 8:00 AM
            double eveningPeak = amplitude * Math.Exp(-Math.Pow((hour - 17.5) / 1.5, 2)); // Evening peak at 5:30 PM
            double rawWeighting = morningPeak + eveningPeak;

            // Scale by the amplitude of one peak: the two peaks lie too far apart to add up
            double maxWeighting = amplitude;
            // Dividing by amplitude cancels it, so the result does not depend on amplitude as long
            // as amplitude is non-zero.
            double normalizedWeighting = rawWeighting / maxWeighting;
            return normalizedWeighting;
        }

        // --- Month Weighting Functions ---


        internal static double GetNormalizedMonthWeighting(int month, double amplitude = 0.3)
        {
            double baseline = 1.0;
            // Months map to 30-degree steps of a sine shifted back a quarter turn. Month 1 gives
            // −1 and normalizes to 0, month 4 gives 0.5, and month 7 gives 1. Months outside 1..12
            // wrap with period 12.
            double monthRadians = (month - 1) * ((2 * Math.PI) / 12.0);
            double rawMonthWeighting = baseline + amplitude * Math.Sin(monthRadians - Math.PI / 2); // Lowest at January, peak at July

            // Normalize to a range of [0, 1]
            double minWeighting = baseline - amplitude;
            double maxWeighting = baseline + amplitude;
            // Amplitude cancels in this ratio; it only needs to be non-zero.
            double normalizedWeighting = (rawMonthWeighting - minWeighting) / (maxWeighting - minWeighting);
            return normalizedWeighting;
        }

        // --- Combined Time and Month Weighting ---


        internal static double GetTimeMonthWeighting(double hour, int month, double timeAmplitude = 1.0, double monthAmplitude = 0.3)
        {
            // Hour 8 in July gives about 1 × 1 = 1, while any hour in January gives 0.
            double timeWeighting = GetNormalizedTimeWeighting(hour, timeAmplitude);
            double monthWeighting = GetNormalizedMonthWeighting(month, monthAmplitude);

            // Combine and normalize to [0, 1]
            double combinedWeighting = timeWeighting * monthWeighting;
            return combinedWeighting;
        }

        // --- Human Attributes Weighting Functions ---


        internal static double GetAgeWeighting(double age, double ageInfluence = 0.5)
        {
            // Age is scaled over 5..80. Age 42.5 gives 1 − 0.5 × 0.5 = 0.75, and the factor spans
            // [1 − ageInfluence, 1].
            double normalizedAge = NormalizeValue(age, 5, 80);
            double ageWeighting = 1.0 - (ageInfluence * normalizedAge); // Elderly walk slower, younger tend to walk faster
            return ageWeighting;
        }

        internal static double GetMassWeighting(double mass, double massInfluence = 0.4)
        {
            // Mass is scaled over 40..120. Mass 80 gives 1 − 0.4 × 0.5 = 0.8, and with default
            // influence the factor spans [0.6, 1].
            double normalizedMass = NormalizeValue(mass, 40, 120);
            double massWeighting = 1.0 - (massInfluence * normalizedMass); // Heavier people walk slower, thinner tend to walk faster
            return massWeighting;
        }

        internal static double GetHeightWeighting(double height, double heightInfluence = 0.2)
        {
            // Height is scaled over 140..200. Height 170 gives 0.9 + 0.2 × 0.5 = 1.0, and the
            // factor spans [0.9, 1.1], so it can raise the product as well as lower it.
            double normalizedHeight = NormalizeValue(height, 140, 200);
            double heightWeighting = 0.9 + (heightInfluence * normalizedHeight); // Taller tend to walk faster
            return heightWeighting;
        }

        // --- Combined Human Attributes Weighting ---


        internal static double GetAgeMassHeightWeighting(double age, double mass, double height, double ageInfluence = 0.5, double massInfluence = 0.4, double heightInfluence = 0.2)
        {
            double ageWeighting = GetAgeWeighting(age, ageInfluence);
            double massWeighting = GetMassWeighting(mass, massInfluence);
            double heightWeighting = GetHeightWeighting(height, heightInfluence);


            // With age 42.5, mass 80 and height 170, the product is 0.75 × 0.8 × 1.0 = 0.6.
            double combinedWeighting = ageWeighting * massWeighting * heightWeighting;
            return combinedWeighting;
        }
    }
}
