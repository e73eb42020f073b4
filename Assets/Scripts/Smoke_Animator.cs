/*
 * Scrolls the named texture on all of this renderer's materials, moving speed units per second by
 * the game's delta time.
 */
using UnityEngine;

public class Smoke_Animator: GameSceneBaseComponent {

	public Vector2 speed;
	public string textureName;

	private Material[] materials;
	private Vector2 curOffset;

	void Awake()
	{
		// The materials are cached once, and Update changes their offsets every frame.
		materials = renderer.materials;
		renderer.materials = materials;

		curOffset = Vector2.zero;
	}

	void Update()
	{
		curOffset += speed * PerformanceManager.Instance.DeltaTime;
		foreach(Material m in materials)
		{
			m.SetTextureOffset(textureName, curOffset);
		}
	}
}
