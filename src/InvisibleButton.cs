/*
 * A UI Graphic that builds no mesh and ignores dirty marking, so it can receive raycasts without
 * drawing anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvisibleButton : Graphic
{
	public override void SetMaterialDirty() {}
	public override void SetVerticesDirty() {}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}
