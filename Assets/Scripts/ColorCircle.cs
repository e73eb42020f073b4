/*
 * Holds one circle's four diamond slots, places diamonds at shared local attachment points, and
 * moves diamonds between neighboring circles while accounting for each circle's rotation in
 * quarter turns. AttachDiamond is the single path that fills a slot: it sets the diamond's
 * parentCircle and, when placing, reparents and positions it. AttachDiamondFromNeighbor combines
 * GetNeighborDiamondIndex, which picks the source slot on the neighbor, with GetFinalIndex, which
 * maps a direction into this circle's own slot, then empties the neighbor's slot. The four
 * attachmentPlace values are static, so every circle uses the same local positions.
 */
using System;
using UnityEngine;
using CodeStage.Tools.Extensions;
using CodeStage.Tools.Unity;
using Object = UnityEngine.Object;

[Serializable]
public class ColorCircle
{
    /// <summary>
    /// Local positions, relative to the circle's transform, for slots 0 to 3; being static, one
    /// assignment applies to every ColorCircle.
    /// </summary>
    static internal Vector3 attachmentPlace0;
    static internal Vector3 attachmentPlace1;
    static internal Vector3 attachmentPlace2;
    static internal Vector3 attachmentPlace3;

    public Transform transform;
    public ColorCirclesGameColor color;
    public Transform neighbor0;
    public Transform neighbor1;
    public Transform neighbor2;
    public Transform neighbor3;

    /// <summary>
    /// Rotation in degrees; GetFinalIndex only reacts to 90, 180 and 270, and
    /// GetNeighborDiamondIndex to 0, 90, 180, 270 and 360.
    /// </summary>
    internal int rotation;
    internal bool visible = true;

    /// <summary>
    /// Slot contents, assignable only inside this class; attaching into a slot overwrites the
    /// reference without touching the previously held diamond.
    /// </summary>
    internal ColorCirclesDiamond attachedDiamond0 { get; private set; }
    internal ColorCirclesDiamond attachedDiamond1 { get; private set; }
    internal ColorCirclesDiamond attachedDiamond2 { get; private set; }
    internal ColorCirclesDiamond attachedDiamond3 { get; private set; }

    public void AttachDiamond(ColorCirclesDiamond diamond, int placeIndex, bool place = true)
    {
        // A null diamond leaves the slot unchanged, so moving from an empty neighbor slot does not
        // clear this circle's slot.
        if (diamond == null)
        {
            return;
        }

        diamond.parentCircle = this;

        if (place)
        {
            diamond.transform.parent = transform;
        }

        Vector3 targetPos;
        if (placeIndex == 0)
        {
            attachedDiamond0 = diamond;
            targetPos = attachmentPlace0;
        }
        else if (placeIndex == 1)
        {
            attachedDiamond1 = diamond;
            targetPos = attachmentPlace1;
        }
        else if (placeIndex == 2)
        {
            attachedDiamond2 = diamond;
            targetPos = attachmentPlace2;
        }
        else
        {
            // Any index other than 0, 1 or 2, including negatives and values above 3, lands in
            // slot 3.
            attachedDiamond3 = diamond;
            targetPos = attachmentPlace3;
        }

        // With place false only the links change; the diamond keeps its current parent, position
        // and scale.
        if (place)
        {
            diamond.transform.localPosition = targetPos;
            diamond.transform.localScale = Vector3.one;
        }
    }

    public void AttachDiamonds(ColorCirclesDiamond[] randomDiamonds, bool place = true)
    {
        // Array position is the slot index; with more than four entries the extras all go to slot
        // 3 and the last one wins.
        for (int i = 0; i < randomDiamonds.Length; i++)
        {
            AttachDiamond(randomDiamonds[i], i, place);
        }
    }

    public void setVisible(bool v = true)
    {
        transform.renderer.enabled = v;
        // Attached diamonds below only have their renderers toggled, not colliders.
        transform.collider.enabled = v;
        visible = v;

        if (attachedDiamond0 != null)
        {
            attachedDiamond0.transform.renderer.enabled = v;
        }

        if (attachedDiamond1 != null)
        {
            attachedDiamond1.transform.renderer.enabled = v;
        }

        if (attachedDiamond2 != null)
        {
            attachedDiamond2.transform.renderer.enabled = v;
        }

        if (attachedDiamond3 != null)
        {
            attachedDiamond3.transform.renderer.enabled = v;
        }
    }

    /// <summary>
    /// Subtracts rotation/90 from the index and wraps negatives into 0..3; e.g. rotation 270 and
    /// index 1 give -2, wrapped to 2. Other rotations return the index unchanged.
    /// </summary>
    public int GetFinalIndex(int index)
    {
        int finalIndex = index;
        if (rotation == 90)
        {
            finalIndex -= 1;
        }
        else if (rotation == 180)
        {
            finalIndex -= 2;
        }
        else if (rotation == 270)
        {
            finalIndex -= 3;
        }

        if (finalIndex == -1)
        {
            finalIndex = 3;
        }
        if (finalIndex == -2)
        {
            finalIndex = 2;
        }
        if (finalIndex == -3)
        {
            finalIndex = 1;
        }

        return finalIndex;
    }

    /// <summary>
    /// Result equals (index + 2 - nRot/90) wrapped into 0..3; e.g. index 0 with nRot 90 gives 1. An
    /// unknown index or rotation returns 0.
    /// </summary>
    public int GetNeighborDiamondIndex(ColorCircle neighbor, int index)
    {
        int nRot = Mathf.RoundToInt(neighbor.rotation);

        int retIndex = 0;

        if (index == 0)
        {
            if (nRot == 0 || nRot == 360)
            {
                retIndex = 2;
            }
            else if (nRot == 90)
            {
                retIndex = 1;
            }
            else if (nRot == 180)
            {
                retIndex = 0;
            }
            else if (nRot == 270)
            {
                retIndex = 3;
            }
        }
        else if (index == 1)
        {
            if (nRot == 0 || nRot == 360)
            {
                retIndex = 3;
            }
            else if (nRot == 90)
            {
                retIndex = 2;
            }
            else if (nRot == 180)
            {
                retIndex = 1;
            }
            else if (nRot == 270)
            {
                retIndex = 0;
            }
        }
        else if (index == 2)
        {
            if (nRot == 0 || nRot == 360)
            {
                retIndex = 0;
            }
            else if (nRot == 90)
            {
                retIndex = 3;
            }
            else if (nRot == 180)
            {
                retIndex = 2;
            }
            else if (nRot == 270)
            {
                retIndex = 1;
            }
        }
        else if (index == 3)
        {
            if (nRot == 0 || nRot == 360)
            {
                retIndex = 1;
            }
            else if (nRot == 90)
            {
                retIndex = 0;
            }
            else if (nRot == 180)
            {
                retIndex = 3;
            }
            else if (nRot == 270)
            {
                retIndex = 2;
            }
        }

        return retIndex;
    }

    internal void AttachDiamondFromNeighbor(ColorCircle neighbor, int index)
    {
        // The source slot depends on the neighbor's rotation, the target slot on this circle's own
        // rotation.
        int nIndex = GetNeighborDiamondIndex(neighbor, index);
        int pIndex = GetFinalIndex(index);

        if (nIndex == 0)
        {
            AttachDiamond(neighbor.attachedDiamond0, pIndex);
            // Cleared after the move so the diamond is linked from one circle only; this runs even
            // if the slot was already null.
            neighbor.attachedDiamond0 = null;
        }
        else if (nIndex == 1)
        {
            AttachDiamond(neighbor.attachedDiamond1, pIndex);
            neighbor.attachedDiamond1 = null;
        }
        else if (nIndex == 2)
        {
            AttachDiamond(neighbor.attachedDiamond2, pIndex);
            neighbor.attachedDiamond2 = null;
        }
        else if (nIndex == 3)
        {
            AttachDiamond(neighbor.attachedDiamond3, pIndex);
            neighbor.attachedDiamond3 = null;
        }
    }

    /// <summary>
    /// Drops only this circle's references; the diamonds keep their parentCircle and transform
    /// parent.
    /// </summary>
    internal void ClearAttachedDiamondsLinks()
    {
        attachedDiamond0 = null;
        attachedDiamond1 = null;
        attachedDiamond2 = null;
        attachedDiamond3 = null;
    }
}
