/*
 * Computes offsets that spread a number of members along an arc in front of a ped.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;

namespace RespectMoneyPower.Helpers
{
    public static class Utilities
    {
        /// <summary>
        /// Offsets are relative to the target, built from its forward and right vectors, with
        /// radian angles centred on its forward direction; e.g. 3 members at step 0.5 get angles
        /// -0.5, 0 and 0.5.
        /// </summary>
        public static List<Vector3> CalculateSurroundingOffsets(Ped target, int memberCount, float radius, double angleStep)
        {
            List<Vector3> offsets = new List<Vector3>();

            Vector3 forward = target.ForwardVector.Normalized;
            Vector3 right = target.RightVector.Normalized;

            double totalArcAngle = angleStep * (memberCount - 1);
            double startAngle = -totalArcAngle / 2;

            for (int i = 0; i < memberCount; i++)
            {
                double currentAngle = startAngle + i * angleStep;
                Vector3 localOffset = forward * (float)(radius * Math.Cos(currentAngle)) + right * (float)(radius * Math.Sin(currentAngle));
                offsets.Add(localOffset);
            }

            return offsets;
        }
    }
}
