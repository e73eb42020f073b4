using System;

/// <summary> Element of a visualizer's exported state change map; nothing reads its contents. </summary>
[Serializable]
public class FromStateMapElement {
}
