/*
 * Fades a glow overlay in over 0.3 seconds when the mouse enters, unless the Settings node is
 * locked, and fades it out on exit. Each change also calls the optional onEnter or onExit
 * callback, and the Settings node is looked up again on each enable.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class MenuButton : MonoBehaviour {
 public Transform glow;
 private TweenParms glowTweenParams;
 private HLMNodeBase settingsLock;
 public Action onEnter;
 public Action onExit;

 private void Awake() {
  glowTweenParams = new TweenParms().AutoKill(true);

  // Starts at the tween colour with alpha 0, so only alpha animates.
  glow.renderer.material.color = new Color32(22, 124, 144, 0);
 }

 private void OnEnable() {
  settingsLock = HLMNodeBase.FindNode("Settings");
 }

 private void OnMouseEnter() {
  if (settingsLock.IsLocked) return;
  
  HOTween.To(glow.renderer.material, 0.3f,
   glowTweenParams
    .NewProp("color", new PlugColor(new Color32(22, 124, 144, 105)))
  );

  if (onEnter != null) onEnter();
 }

 private void OnMouseExit() {
  HOTween.To(glow.renderer.material, 0.3f,
   glowTweenParams
    .NewProp("color", new PlugColor(new Color32(22, 124, 144, 0)))
  );

  if (onExit != null) onExit();
 }
}
