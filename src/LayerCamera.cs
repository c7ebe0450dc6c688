/*
 * Makes this object's camera render only its own layer, at a depth equal to the layer number, and
 * renames the object to match.
 */
using UnityEngine;

public class LayerCamera : MonoBehaviour
{
	private void Awake()
	{
		this.UpdateCamera();
	}

	private void OnDrawGizmos()
	{
		this.UpdateCamera();
	}

	private void UpdateCamera()
	{
		int layer = base.gameObject.layer;
		Camera camera = base.camera;
		camera.cullingMask = 1 << layer;
		camera.depth = layer;
		base.name = string.Format("{0} - {1}", layer, LayerMask.LayerToName(layer));
	}
}
