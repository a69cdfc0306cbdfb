/*
 * Deforms a block's ooze meshes through shader parameters while the animation plays. On the first
 * step, if setVector is set, SetMyDirection disables the block's own animator and builds property
 * blocks for both mesh renderers. It sets the deform direction, translate, roundness and pinch,
 * then starts myAnimator forward. Each step writes the curve-driven amplification to both
 * renderers, swaps both SVGs between the standard and bulge assets, and sets the target's sorting
 * order. When myAnimator finishes, reset zeroes the blocks, drops them and calls
 * block.animateSolidBlockIdles. The property blocks exist only after SetMyDirection, so it must
 * run before moveToTime.
 */
using SVGImporter;
using UnityEngine;

public sealed class SimpleAnimationOozeOsmosis : SimpleAnimation
{
	public BlockController block;

	public SVGRenderer targetSVGRenderer;

	public SVGRenderer translucentSVGRenderer;

	public MeshRenderer targetMeshRenderer;

	public MeshRenderer translucentMeshRenderer;

	public SimpleAnimator myAnimator;

	public SVGAsset standardOoze;

	public SVGAsset buldgeOoze;

	public Material oozeMaterial;

	public float pinchScalar = 0.25f;

	public float translateDir;

	public int deformRoundness = 2;

	private MaterialPropertyBlock propBlock;

	private MaterialPropertyBlock translucentPropBlock;

	public AnimationCurve osmosisStrectch;

	public AnimationCurve SVGSwap;

	public AnimationCurve sortingOrder;

	private bool isDirectionSet;

	public bool setVector = true;

	/// <summary>
	/// This is the default deform direction used when setVector triggers SetMyDirection.
	/// </summary>
	public Vector2i stretchVector = new Vector2i(0, 1);

	private const float MeshImportScaleValue = 2.662f;

	public override void moveToTime(float time)
	{
		if (setVector && !isDirectionSet)
		{
			SetMyDirection(stretchVector);
		}
		float value = osmosisStrectch.Evaluate(time);
		// Both renderers get the same amplification.
		propBlock.SetFloat(ShaderParam._DeformAmplification, value);
		translucentPropBlock.SetFloat(ShaderParam._DeformAmplification, value);
		targetMeshRenderer.SetPropertyBlock(propBlock);
		translucentMeshRenderer.SetPropertyBlock(translucentPropBlock);
		// SVGSwap acts as a switch: above 0.5 both renderers show the bulge asset.
		if (SVGSwap.Evaluate(time) > 0.5f)
		{
			targetSVGRenderer.vectorGraphics = buldgeOoze;
			translucentSVGRenderer.vectorGraphics = buldgeOoze;
		}
		else
		{
			targetSVGRenderer.vectorGraphics = standardOoze;
			translucentSVGRenderer.vectorGraphics = standardOoze;
		}
		// The cast truncates, so 2.9 becomes sorting order 2; only the target renderer is
		// reordered.
		targetSVGRenderer.sortingOrder = (int)sortingOrder.Evaluate(time);
	}

	public void SetMyDirection(Vector2i pos)
	{
		// If no block is assigned it looks up the parent. On failure it returns before
		// isDirectionSet is set, so the next step tries again.
		if (block == null)
		{
			block = GetComponentInParent<BlockController>();
			if (block == null)
			{
				MDebug.LogError("[SimpleAnimationOozeOsmosis] GetComponentInParent<BlockController>() failed to find a BlockController. How did this happen?");
				return;
			}
		}
		// The block's animator stays disabled here; reset hands over to
		// block.animateSolidBlockIdles.
		block.myBlockAnimator.blockAnimator.enabled = false;
		isDirectionSet = true;
		setTargetRenderer(pos);
		setTranslucentRenderer(pos);
		// Completion of this animator's forward run triggers reset.
		myAnimator.goForward(delegate
		{
			reset();
		});
	}

	private void setTargetRenderer(Vector2i pos)
	{
		// Assigning .material gives this renderer its own material instance.
		targetMeshRenderer.material = oozeMaterial;
		propBlock = new MaterialPropertyBlock();
		targetMeshRenderer.GetPropertyBlock(propBlock);
		propBlock.SetVector(ShaderParam._DeformDirection, new Vector3(pos.x, pos.y, 0f));
		propBlock.SetFloat(ShaderParam._DeformTranslate, translateDir);
		propBlock.SetFloat(ShaderParam._DeformRoundness, Mathf.FloorToInt(deformRoundness));
		propBlock.SetFloat(ShaderParam._PinchScalar, pinchScalar);
		targetMeshRenderer.SetPropertyBlock(propBlock);
	}

	private void setTranslucentRenderer(Vector2i pos)
	{
		translucentMeshRenderer.material = oozeMaterial;
		translucentPropBlock = new MaterialPropertyBlock();
		translucentMeshRenderer.GetPropertyBlock(translucentPropBlock);
		translucentPropBlock.SetVector(ShaderParam._DeformDirection, new Vector3(pos.x, pos.y, 0f));
		translucentPropBlock.SetFloat(ShaderParam._DeformTranslate, translateDir);
		translucentPropBlock.SetFloat(ShaderParam._DeformRoundness, Mathf.FloorToInt(deformRoundness));
		translucentPropBlock.SetFloat(ShaderParam._PinchScalar, pinchScalar);
		translucentMeshRenderer.SetPropertyBlock(translucentPropBlock);
	}

	private void reset()
	{
		resetPropBlock(propBlock);
		resetPropBlock(translucentPropBlock);
		// The blocks are discarded and isDirectionSet is cleared, so the next play rebuilds them
		// through SetMyDirection.
		propBlock = null;
		translucentPropBlock = null;
		isDirectionSet = false;
		block.animateSolidBlockIdles();
	}

	private void resetPropBlock(MaterialPropertyBlock thisPropBlock)
	{
		thisPropBlock.SetVector(ShaderParam._DeformDirection, Vector3.zero);
		thisPropBlock.SetFloat(ShaderParam._DeformTranslate, 0f);
		thisPropBlock.SetFloat(ShaderParam._DeformAmplification, 0f);
	}
}
