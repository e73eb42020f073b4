/*
 * Flips through a sprite sheet grid by setting the material's main texture scale and offset,
 * advancing fps cells per second and wrapping after totalCells.
 */
using System;
using UnityEngine;

[Serializable]
public partial class temp_animation_sheet : MonoBehaviour {
    public int colCount;
    public int rowCount;
    public int totalCells;
    public int fps;

    public temp_animation_sheet() {
        colCount = 4;
        rowCount = 4;
        totalCells = 16;
        fps = 16;
    }

    public virtual void Update() => AnimationSheet(colCount, rowCount, totalCells, fps);

    public virtual void AnimationSheet(int colCount, int rowCount, int totalCells, int fps) {
        int index = (int)(Time.time * fps);
        index %= totalCells;
        Vector2 size = new Vector2(1f / colCount, 1f / rowCount);
        int u = index % colCount;
        int v = index / colCount;
        // Rows count from the top; in a 4x4 grid, index 5 gives u 1, v 1 and offset (0.25, 0.5).
        Vector2 offset = new Vector2(u * size.x, 1f - size.y - v * size.y);
        renderer.material.SetTextureOffset("_MainTex", offset);
        renderer.material.SetTextureScale("_MainTex", size);
    }
}
