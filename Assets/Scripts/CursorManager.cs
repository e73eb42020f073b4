using System.Collections.Generic;

/// <summary>
/// Chooses the mouse cursor. Each claimant holds the slot of its priority until it releases it; a
/// new claim on a taken slot replaces the old one. The cursor of the highest claimed priority is
/// Current, a forced claim winning over every unforced one, and Normal when nothing is claimed.
/// </summary>
public class CursorManager
{
    public enum CursorType
    {
        Normal,
        Simple,
        Action,
        Back,
        Closeup,
        Portal,
    }

    // Scene elements share one slot, as only one of them is under the pointer at a time; the
    // transition claim of a portal is released with its hover.
    public static class Priority
    {
        public const int SceneElem = 2;
        public const int SceneTransition = 2;
    }

    public static class CursorPriority
    {
        public const int UnitLogic = 2;
    }

    public static class Priorities
    {
        public const int Normal = 2;
        public const int Blocker = 8;
    }

    public static CursorManager Instance;

    private SortedList<int, CursorType> claims = new SortedList<int, CursorType>();
    private SortedList<int, CursorType> forcedClaims = new SortedList<int, CursorType>();

    public CursorType Current { get; private set; }

    public CursorManager()
    {
        Instance = this;
    }

    /// <summary>
    /// The last flag is taken but has no effect.
    /// </summary>
    public void ClaimCursor(int priority, CursorType type = CursorType.Normal, bool force = false, bool reserved = false)
    {
        claims.Remove(priority);
        forcedClaims.Remove(priority);
        (force ? forcedClaims : claims)[priority] = type;
        Apply();
    }

    public void ReleaseCursor(int priority)
    {
        claims.Remove(priority);
        forcedClaims.Remove(priority);
        Apply();
    }

    private void Apply()
    {
        SortedList<int, CursorType> winners = forcedClaims.Count > 0 ? forcedClaims : claims;
        Current = winners.Count > 0 ? winners.Values[winners.Count - 1] : CursorType.Normal;
    }
}
