using System;
using UnityEngine;

public static class MathHelper
{
    /// <summary>
    /// Exponential approach: the value covers the fraction 1 - exp(-lambda * deltaTime) of its
    /// distance to the target. deltaTime defaults to one step, so a call made once per frame with
    /// a fixed lambda moves a fixed fraction per frame.
    /// </summary>
    public static float LambdaApproach(float current, float target, float lambda, float deltaTime = 1f)
    {
        return current + (target - current) * ApproachFraction(lambda, deltaTime);
    }

    public static Vector3 LambdaApproach(Vector3 current, Vector3 target, float lambda, float deltaTime = 1f)
    {
        return current + (target - current) * ApproachFraction(lambda, deltaTime);
    }

    public static Quaternion LambdaApproach(Quaternion current, Quaternion target, float lambda, float deltaTime = 1f)
    {
        return Slerp(current, target, ApproachFraction(lambda, deltaTime));
    }

    private static float ApproachFraction(float lambda, float deltaTime)
    {
        return 1f - (float)Math.Exp(-lambda * deltaTime);
    }

    /// <summary>
    /// Spherical interpolation along the shorter arc, t in [0, 1].
    /// </summary>
    private static Quaternion Slerp(Quaternion a, Quaternion b, float t)
    {
        double dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        if (dot < 0.0)
        {
            b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            dot = -dot;
        }

        double wa, wb;
        if (dot > 0.9995)
        {
            wa = 1.0 - t;
            wb = t;
        }
        else
        {
            double theta = Math.Acos(dot);
            double sin = Math.Sin(theta);
            wa = Math.Sin((1.0 - t) * theta) / sin;
            wb = Math.Sin(t * theta) / sin;
        }

        double x = a.x * wa + b.x * wb, y = a.y * wa + b.y * wb, z = a.z * wa + b.z * wb, w = a.w * wa + b.w * wb;
        double length = Math.Sqrt(x * x + y * y + z * z + w * w);
        if (length < 1e-12)
        {
            return b;
        }
        return new Quaternion((float)(x / length), (float)(y / length), (float)(z / length), (float)(w / length));
    }
}
