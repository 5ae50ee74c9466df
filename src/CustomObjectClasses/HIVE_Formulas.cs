/*
 * Vector and speed formulas. DrivingForce and RepulsionForce return a unit direction scaled by a
 * speed, and the repulsion speed comes from the distance falloff in RepulsionStrength.
 * AdjustBaseVelocityToAge scales a speed by a Gaussian of age.
 */
using System;
using Rhino.Geometry;

namespace HIVE.CustomObjectClasses
{
    public class HIVE_Formulas
    {
        public HIVE_Formulas()
        {
        }


        /// <summary>
        /// Points from start to target with length baseVelocity. Coincident points give a zero
        /// vector, which Unitize leaves unchanged.
        /// </summary>
        internal Vector3d DrivingForce(Point3d startPoint, Point3d targetPoint, double baseVelocity)
        {
            Vector3d driveVector = new Vector3d(targetPoint.X - startPoint.X, targetPoint.Y - startPoint.Y, targetPoint.Z - startPoint.Z);
            driveVector.Unitize();
            driveVector *= baseVelocity;
            return driveVector;
        }

        internal Vector3d RepulsionForce(Point3d startPoint, Point3d targetPoint, double baseVelocity, double personalSpace)
        {
            Vector3d repulsionVector = new Vector3d(startPoint.X - targetPoint.X, startPoint.Y - targetPoint.Y, startPoint.Z - targetPoint.Z);
            double distance = startPoint.DistanceTo(targetPoint);
            double adjustedBaseVelocity = RepulsionStrength(baseVelocity, distance, personalSpace);
            repulsionVector.Unitize();
            repulsionVector *= adjustedBaseVelocity;
            return repulsionVector;
        }

        /// <summary>
        /// Example: age 30 gives modifier 1. Age 50 gives exp(-0.5) ≈ 0.61, so the modifier is 0.5
        /// + 0.3 ≈ 0.80 times baseVelocity, and age 10 gives the same value by symmetry.
        /// </summary>
        internal static double AdjustBaseVelocityToAge(double baseVelocity, int age)
        {
            double peakAge = 30;
            double standardDeviation = 20;
            double exponent = -Math.Pow(age - peakAge, 2) / (2 * Math.Pow(standardDeviation, 2));
            double gaussianCurve = Math.Exp(exponent);
            double velocityModifier = 0.5 + 0.5 * gaussianCurve; // This keeps the modifier between 0.5 and 1
            return baseVelocity * velocityModifier;
        }

        /// <summary>
        /// Returns baseVelocity × e^((personalSpace − distance)/personalSpace), capped at
        /// baseVelocity. Any distance up to personalSpace gives full strength, and beyond that it
        /// decays: personalSpace 2 at distance 4 gives about 0.37 × baseVelocity. personalSpace
        /// must be non-zero.
        /// </summary>
        double RepulsionStrength(double baseVelocity, double distance, double personalSpace)
        {
            double numerator = baseVelocity;
            double denominator = personalSpace;
            double exponent = (personalSpace - distance) / denominator;
            double y = numerator * Math.Exp(exponent);
            double limitedY = Math.Min(y, baseVelocity);
            return limitedY;
        }

        private double RepulsionStrengthConstant(double baseVelocity)
        {
            return 0;
        }

    }
}
