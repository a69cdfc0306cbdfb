/*
 * On every step it writes the curve value into a named float shader property through the
 * renderer's MaterialPropertyBlock.
 */
using UnityEngine;

public sealed class SimpleAnimationMaterialFloatLerp : SimpleAnimation
{
	public Renderer theRenderer;

	public string matVariable;

	public AnimationCurve lerpCurve;

	private MaterialPropertyBlock matPropBlock;

	private int matVariableID;

	private void OnEnable()
	{
		// The block is kept across enables, but the ID is re-resolved each time, so a renamed
		// variable takes effect on the next enable.
		if (matPropBlock == null)
		{
			matPropBlock = new MaterialPropertyBlock();
		}
		matVariableID = Shader.PropertyToID(matVariable);
	}

	public override void moveToTime(float time)
	{
		// The block is created lazily in case moveToTime runs before OnEnable.
		if (matPropBlock == null)
		{
			matPropBlock = new MaterialPropertyBlock();
		}
		theRenderer.GetPropertyBlock(matPropBlock);
		matPropBlock.SetFloat(matVariableID, lerpCurve.Evaluate(time));
		theRenderer.SetPropertyBlock(matPropBlock);
	}
}
