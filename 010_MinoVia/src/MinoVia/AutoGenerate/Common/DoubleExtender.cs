/*
 * Extension helpers on double that add angles in degrees and convert angles between degrees and
 * radians.
 */
using System;

namespace MinoVia.AutoGenerate.Common
{
    internal static class DoubleExtender
    {
        public static double addAngle(this double baseAngle, double addAngle) { 
            // Wraps at 360: 350 + 20 gives 10.
            return ((baseAngle + addAngle) % 360);
        }
        public static double asRadiants(this double angle) {
            return  Math.PI * angle / 180.0;
        }
        public static double asDegrees(this double angle) {
            return 180.0 * angle / Math.PI;
        }
    }
}
