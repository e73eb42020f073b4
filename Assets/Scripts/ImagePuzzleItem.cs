/*
 * Gives each picture-puzzle piece a falling flag and two drop checks that read every piece's
 * position from the game instance found in Awake.
 */
using CodeStage.Tools.Extensions;
using CodeStage.Tools.Unity;
using UnityEngine;

public class ImagePuzzleItem : MonoBehaviourAugmented
{
    internal bool falling;

    ImagePuzzleGame gameInstance;

    void Awake()
    {
        // Takes the first ImagePuzzleGame found in the scene; both drop checks read from it.
        gameInstance = FindObjectOfType(typeof(ImagePuzzleGame)) as ImagePuzzleGame;
    }

    /// <summary>
    /// Allowed when this collider's bounds lie fully inside the field, no other piece occupies the
    /// snapped cell, and the piece is not above 0.644, the top row.
    /// </summary>
    internal bool CanBeDropToField()
    {
        var pieces = gameInstance.puzzlePieces;
        var allowed = gameInstance.gameFieldCollider.bounds.Contains(CachedCollider.bounds);
        if (allowed)
        {
            var result = CachedTransform.position;
            var resultX = AlignToGrid(result.x, 0.257f);
            var resultY = AlignToGrid(result.y - 0.129f, 0.258f) + 0.129f;
            for (int i = 0; i < pieces.Length; i++)
            {
                var piece = pieces[i];
                var pos = piece.CachedTransform.position;
                // By operator precedence the y test stands alone after ||, so a piece above 0.644
                // is rejected on the first pass of the loop.
                if (piece != this && pos.x.EqualsInaccurate(resultX) && pos.y.EqualsInaccurate(resultY) || CachedTransform.position.y > 0.644)
                {
                    allowed = false;
                    break;
                }
            }
        }

        return allowed;
    }

    /// <summary>
    /// Allowed when inside the field and no other piece in the snapped column sits above 0.644, so
    /// the top-row cell is free.
    /// </summary>
    internal bool CanBeDropOnTop()
    {
        var pieces = gameInstance.puzzlePieces;
        if (!gameInstance.gameFieldCollider.bounds.Contains(CachedCollider.bounds))
        {
            return false;
        }

        var resultX = AlignToGrid(CachedTransform.position.x, 0.257f);
        var topY = 0.644f;
        for (int i = 0; i < pieces.Length; i++)
        {
            var piece = pieces[i];
            var pos = piece.CachedTransform.position;
            if (piece == this || !pos.x.EqualsInaccurate(resultX))
            {
                continue;
            }

            if (pos.y > topY)
            {
                return false;
            }
        }

        return true;
    }

    float AlignToGrid(float input, float step)
    {
        return Mathf.Round(input / step) * step;
    }
}
