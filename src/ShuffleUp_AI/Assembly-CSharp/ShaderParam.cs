/*
 * Looks up the integer shader property IDs for the deform and pinch material properties once, so
 * callers can set those properties by ID rather than by name.
 */
using UnityEngine;

public static class ShaderParam
{
    public static readonly int _DeformAmplification = Shader.PropertyToID("_DeformAmplification");
    public static readonly int _DeformDirection = Shader.PropertyToID("_DeformDirection");
    public static readonly int _DeformRoundness = Shader.PropertyToID("_DeformRoundness");
    public static readonly int _DeformTranslate = Shader.PropertyToID("_DeformTranslate");
    public static readonly int _PinchScalar = Shader.PropertyToID("_PinchScalar");
}
