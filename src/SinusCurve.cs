using System;
using UnityEngine;

/// <summary>
/// Generates sinusoidal field values and normals using a direction.
/// </summary>
[Serializable]
public class SinusCurve {

    /// <summary>
    /// The direction vector of the wave.
    /// </summary>
    public Vector2 direction;

    /// <summary>
    /// The weight of the wave when summing multiple waves.
    /// </summary>
    public float weight;

    /// <summary>
    /// The frequency of the wave.
    /// The higher the frequency the more waves (hills) are produced.
    /// </summary>
    public float frequency;

    /// <summary>
    /// Phase offset of the wave.
    /// </summary>
    public float offset;

    /// <summary>
    /// The wave travel speed.
    /// </summary>
    public float speed;

    /// <summary>
    /// Wave height.
    /// </summary>
    public float amplitude;

    /// <summary>
    /// Create new curve.
    /// </summary>
    /// <param name="direction">The direction of the wave.</param>
    /// <param name="weight">The influence of this wave when summing.</param>
    /// <param name="frequency">The frequency of waves along the wave direction.</param>
    /// <param name="offset">Phase offset of the wave.</param>
    /// <param name="speed">Speed of the wave.</param>
    /// <param name="amplitude">The height of waves.</param>
    public SinusCurve(Vector2 direction, float weight, float frequency, float offset, float speed, float amplitude) {
        this.direction = direction;
        this.weight = weight;
        this.frequency = frequency;
        this.offset = offset;
        this.speed = speed;
        this.amplitude = amplitude;
    }

    /// <summary>
    /// Find scalar projection of vecotr onto direction vector.
    /// </summary>
    /// <param name="vector">The vector to project onto direction.</param>
    /// <param name="direction">The direction vector.</param>
    /// <returns>comp_a(b)</returns>
    private float ScalarProject(Vector2 vector, Vector2 direction) {
        // length of the direction vector a.
        var factor = direction.magnitude;
        // dot product between the direction a and the vector b.
        var product = direction.x * vector.x + direction.y * vector.y;
        // A zero direction makes the magnitude zero, so this divides by zero and yields NaN or
        // infinity; direction must be non-zero.
        return product / factor;
    }

    /// <summary>
    /// Find value of the wave at any position.
    /// </summary>
    /// <param name="position">The position.</param>
    /// <param name="time">The time.</param>
    /// <returns>The value of the wave a position.</returns>
    public float SampleValue(Vector2 position, float time) {
        // The projection of the wave direction on the surface.
        var projected = ScalarProject(position, direction);
        // The angle is measured in cycles, not radians: one full wave spans 1/frequency units
        // along the direction, and offset and speed*time shift it by whole cycles per unit.
        var angle = (projected * frequency + offset + speed * time);

        // Multiplying by 2π turns cycles into radians. Example: projected 0.25, frequency 1,
        // offset 0, time 0 gives sin(π/2), so the result is weight*amplitude.
        return Mathf.Sin(angle * Mathf.PI * 2) * weight * amplitude;
    }

    // Use the unscaled projection. 
    // f′(D) = A*2π*f*w * cos(2π(f*D + C + yt)) * (Dx, Dy, 0)
    // Pick Dy as constant by adding a third axis with zero derivative
    // b4 * b5 = b7, substitue b1 for b2,b3
    // (b2, b3, 0) * (b4, b5, b6) = b7
    // b7 = b2 * b4 + b3 * b5
    // b1 * b4 + b4 * b5 = b7
    public Vector3 SampleNormal(Vector2 position, float time) {
        // input parameters
        float a1 = direction.x;
        float a2 = direction.y;
        float b1 = position.x;
        float b2 = position.y;
        float f = frequency;
        float c = offset;
        float s = speed;
        float t = time;
        float w = weight;

        // constants:
        var m = Mathf.Sqrt(a1 * a1 + a2 * a2); // sqrt(Dx*Dx+ Dy*Dy)
        var Q = amplitude;
        var C = Mathf.PI * 2;
        // T is the same phase as SampleValue computes, written out in full so that cos(2πT)
        // matches the sine used there.
        var T = f * (a2 * b2 + a1 * b1) / m + t * s + c; // f * (Dy * y+Dx * x) / m + t * s + C

        // cos(2π(T))
        // g'(T) = -2π sin(2π(T)) 

        // f'(x) = A * cos(2π(T)) *2π*f*w   *    (Dx, Dy) / m
        var factor = Q * f * C * w * Mathf.Cos(T * C) / m;

        var first = new Vector3(1, a1 * factor, 0);
        var second = new Vector3(0, a2 * factor, 1); // Just add the derivative in length 1
        // The order second × first makes the normal point up (+y) for a flat wave. Example: factor
        // 0 gives (0,0,1)×(1,0,0) = (0,1,0). The result is not normalised.
        var normal = Vector3.Cross(second, first);

        return normal;
    }

    // Same as SampleNormal(x,y).
    // istead of first and second vector we have only first vector (di, dh).
    // We substitue (1, Dx*f, 0) and (0, Dy, 1) vectors with (di, dh) = (Dx*f, Dy)
    // And return cross product of (di, dh, 0) and (0, 0, 1).
    public Vector2 SampleDerivative(Vector2 position, float time) {
        // input parameters
        float a1 = direction.x;
        float a2 = direction.y;
        float b1 = position.x;
        float b2 = position.y;
        float f = frequency;
        float c = offset;
        float s = speed;
        float t = time;
        float w = weight;

        // constants:
        var m = Mathf.Sqrt(a1 * a1 + a2 * a2); // sqrt(Dx*Dx+ Dy*Dy)
        var Q = amplitude;
        var C = Mathf.PI * 2;
        var T = f * (a2 * b2 + a1 * b1) / m + t * s + c; // f * (Dy * y+Dx * x) / m + t * s + C

        // cos(2π(T))
        // g'(T) = -2π sin(2π(T)) 

        // f'(x) = T * cos(2π(D)) / m *2π*f*w   *    (Dx, Dy)
        var factor = Q * f * C * w * Mathf.Cos(T * C) / m;

        // This is the height gradient (dh/dx, dh/dz) in world xz. It is zero wherever cos(2πT) is
        // zero, which is at the crests and troughs.
        return factor * direction; // A * Dx * f, Dy
    }

    /// <summary>
    /// The getters return the serialized fields unchanged; amplitude has no getter.
    /// </summary>
    public Vector2 GetDirection() {
        return this.direction;
    }

    public float GetWeight() {
        return this.weight;
    }

    public float GetFrequency() {
        return this.frequency;
    }

    public float GetSpeed() {
        return this.speed;
    }

    public float GetOffset() {
        return this.offset;
    }

}
