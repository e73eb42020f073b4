using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Finds the visualizers of a unit. Results come highest priority first, so changes queue in that
/// order.
/// </summary>
public class UnitVisualizerHelper {
    Dictionary<string, List<UnitVisualizer>> byUnit = new Dictionary<string, List<UnitVisualizer>>();

    /// <summary>
    /// Also sets each visualizer's master to the scene above it, which no visualizer looks up by
    /// itself.
    /// </summary>
    public UnitVisualizerHelper(UnitVisualizer[] visualizers) {
        for (int i = 0; i < visualizers.Length; ++i) {
            visualizers[i].master = visualizers[i].Master;

            List<UnitVisualizer> list;
            if (!byUnit.TryGetValue(visualizers[i].UnitName, out list)) {
                list = new List<UnitVisualizer>();
                byUnit.Add(visualizers[i].UnitName, list);
            }
            list.Add(visualizers[i]);
        }
    }

    /// <summary>
    /// Ordered by GetPriority of the transition; null when the unit has no visualizer.
    /// </summary>
    public UnitVisualizer[] GetVisualizer(string unitName, int fromState, int toState) {
        List<UnitVisualizer> list;
        if (!byUnit.TryGetValue(unitName, out list)) return null;

        // The sort is stable, so equal priorities keep the scene's order.
        return list.OrderByDescending(v => v.GetPriority(fromState, toState)).ToArray();
    }

    /// <summary>
    /// Ordered by GetStateSetPriority; null when the unit has no visualizer.
    /// </summary>
    public UnitVisualizer[] GetVisualizer(string unitName, int fromState) {
        List<UnitVisualizer> list;
        if (!byUnit.TryGetValue(unitName, out list)) return null;

        return list.OrderByDescending(v => v.GetStateSetPriority()).ToArray();
    }
}
