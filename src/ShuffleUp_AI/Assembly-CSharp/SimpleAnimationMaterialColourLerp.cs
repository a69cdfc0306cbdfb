/*
 * Lerps a colour shader property between two colours by the curve value. It writes through a
 * MaterialPropertyBlock, so the renderer's shared material asset is not modified.
 */
using UnityEngine;

public sealed class SimpleAnimationMaterialColourLerp : SimpleAnimation
{
	public Color startColour;

	public Color endColour;

	public Renderer theRenderer;

	public string matColourVariable;

	public AnimationCurve lerpCurve;

	private MaterialPropertyBlock matPropBlock;

	private int matVariableID;

	private void Awake()
	{
		matPropBlock = new MaterialPropertyBlock();
		// The property ID is resolved once in Awake; changing matColourVariable afterwards has no
		// effect.
		matVariableID = Shader.PropertyToID(matColourVariable);
	}

	public override void moveToTime(float time)
	{
		// Reading the existing block first keeps other per-renderer overrides when it is written
		// back.
		theRenderer.GetPropertyBlock(matPropBlock);
		Color value = Color.Lerp(startColour, endColour, lerpCurve.Evaluate(time));
		matPropBlock.SetColor(matVariableID, value);
		theRenderer.SetPropertyBlock(matPropBlock);
	}
}
