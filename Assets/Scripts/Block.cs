/*
 * Holds box colliders and one child renderer for other scripts to use.
 */
using UnityEngine;
using CodeStage.Tools.Unity;

public class Block : MonoBehaviourAugmented {
 public BoxCollider[] colliders;
 public Renderer childRenderer;
}
