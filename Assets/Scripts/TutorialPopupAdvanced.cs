/*
 * Shows a popup whose arrow points at a target point, and places the popup so the arrow sits on
 * that point. After the base show succeeds, it hides all four arrows and applies a glow correction
 * to the target. It then resolves an automatic anchor from the target's quadrant and enables the
 * matching arrow. Finally it shifts the popup away from the target by half its background size
 * plus a constant chosen by popup size and anchor.
 */
using UnityEngine;

public class TutorialPopupAdvanced : TutorialPopupSimple {

	public TutorialPopupAdvancedSize popupSize;

	public GameObject arrowTopLeft;
	public GameObject arrowTopRight;
	public GameObject arrowBottomLeft;
	public GameObject arrowBottomRight;

	// поправки на свечение стрелки и попапа
	private const float yShift = -0.85f;
	private const float xShift = 0.0f;

	public bool Show (StringID message, Vector2 target, System.Action callback, bool showArrow, TutorialPopupAdvancedArrowAnchor anchor)
	{		
		// Read before base.Show, which sets the transform's scale to zero and would shrink the
		// world-space bounds with it.
		Vector3 bgAxis = background.bounds.size;
		bool shown = base.Show (message, callback);

		if (shown)
		{
			arrowTopLeft.SetActive (false);
			arrowTopRight.SetActive (false);
			arrowBottomLeft.SetActive (false);
			arrowBottomRight.SetActive (false);

			target.x += xShift;
			target.y += yShift;

			if (showArrow)
			{
				if (anchor == TutorialPopupAdvancedArrowAnchor.None)
				{
					// The signs of the corrected target pick the quadrant, and zero falls to left
					// or bottom; (0.5, 1.0) becomes (0.5, 0.15) and gets TopRight.
					if (target.y > 0)
					{
						if (target.x > 0)
						{
							anchor = TutorialPopupAdvancedArrowAnchor.TopRight;
						}
						else
						{
							anchor = TutorialPopupAdvancedArrowAnchor.TopLeft;
						}
					}
					else
					{
						if (target.x > 0)
						{
							anchor = TutorialPopupAdvancedArrowAnchor.BottomRight;
						}
						else
						{
							anchor = TutorialPopupAdvancedArrowAnchor.BottomLeft;
						}
					}
				}
				
				if (anchor == TutorialPopupAdvancedArrowAnchor.TopLeft)
				{
					arrowTopLeft.SetActive (true);
				}
				else if (anchor == TutorialPopupAdvancedArrowAnchor.TopRight)
				{
					arrowTopRight.SetActive (true);
				}
				else if (anchor == TutorialPopupAdvancedArrowAnchor.BottomLeft)
				{
					arrowBottomLeft.SetActive (true);
				}
				else if (anchor == TutorialPopupAdvancedArrowAnchor.BottomRight)
				{
					arrowBottomRight.SetActive (true);
				}
				
				// Top anchors move the popup down and right anchors move it left; for Small with a
				// 2×1 background, TopLeft turns (-1, 0.5) into (-0.03, -0.115).
				if (popupSize == TutorialPopupAdvancedSize.Small)
				{
					if (anchor == TutorialPopupAdvancedArrowAnchor.TopLeft)
					{
						target.x += bgAxis.x / 2 - 0.03f;
						target.y -= bgAxis.y / 2 + 0.115f;
					}
					else if (anchor == TutorialPopupAdvancedArrowAnchor.TopRight)
					{
						target.x -= bgAxis.x / 2 + 0.09f;
						target.y -= bgAxis.y / 2 + 0.05f;
					}
					else if (anchor == TutorialPopupAdvancedArrowAnchor.BottomLeft)
					{
						target.x += bgAxis.x / 2 + 0.09f;
						target.y += bgAxis.y / 2 + 0.035f;
					}
					else
					{
						target.x -= bgAxis.x / 2 - 0.045f;
						target.y += bgAxis.y / 2 + 0.105f;
					}
				}
				else if (popupSize == TutorialPopupAdvancedSize.Medium)
				{
					if (anchor == TutorialPopupAdvancedArrowAnchor.TopLeft)
					{
						target.x += bgAxis.x / 2 - 0.01f;
						target.y -= bgAxis.y / 2 + 0.17f;
					}
					else if (anchor == TutorialPopupAdvancedArrowAnchor.TopRight)
					{
						target.x -= bgAxis.x / 2 + 0.09f;
						target.y -= bgAxis.y / 2 + 0.09f;
					}
					else if (anchor == TutorialPopupAdvancedArrowAnchor.BottomLeft)
					{
						target.x += bgAxis.x / 2 + 0.07f;
						target.y += bgAxis.y / 2;
					}
					else
					{
						target.x -= bgAxis.x / 2 + 0.015f;
						target.y += bgAxis.y / 2 + 0.065f;
					}
				}
				else
				{
					if (anchor == TutorialPopupAdvancedArrowAnchor.TopLeft)
					{
						target.x += bgAxis.x / 2 + 0.01f;
						target.y -= bgAxis.y / 2 + 0.245f;
					}
					else if (anchor == TutorialPopupAdvancedArrowAnchor.TopRight)
					{
						target.x -= bgAxis.x / 2 + 0.122f;
						target.y -= bgAxis.y / 2 + 0.165f;
					}
					else if (anchor == TutorialPopupAdvancedArrowAnchor.BottomLeft)
					{
						target.x += bgAxis.x / 2 + 0.09f;
						target.y += bgAxis.y / 2 - 0.101f;
					}
					else
					{
						target.x -= bgAxis.x / 2 + 0.039f;
						target.y += bgAxis.y / 2 - 0.051f;
					}
				}
			}

			// Without an arrow, the popup is centred on the glow-corrected target.
			transform.localPosition = target;
		}

		return shown;
	}
}
