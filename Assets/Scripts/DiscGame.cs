/*
 * Runs a puzzle of four discs that turn about their z axis in steps of stepAngle degrees.
 * PuzzleInit restores the saved disc rotations, or shuffles the discs and saves the result, then
 * grabs input so clicks reach OnInputEvent. A click on a disc snaps it to the step grid, sometimes
 * one step further, and tweens it while the scene lock is held. Each tween's completion runs
 * CheckPuzzleSolved, which releases the lock, records the rotations and reports a solve.
 * PrepareForSkip instead turns every disc to zero.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Core;
using CodeStage.Tools.Unity;

public class DiscGame : MiniGameBase, IInputSlave  {
 /// <summary>
 /// Degrees per step; shuffles and player turns move discs only by multiples of this.
 /// </summary>
 public int stepAngle = 30;
 public float rotationDuration = 0.3f;
 public Holoville.HOTween.EaseType rotationEaseType = Holoville.HOTween.EaseType.EaseInOutCubic;
 public float rotationSensevity = 0.4f;
 public MonoBehaviourAugmented disc2, disc3, disc4, disc5;
 /// <summary>
 /// Built once in Awake and reused by every disc tween, so every player turn ends in
 /// CheckPuzzleSolved.
 /// </summary>
 TweenParms tweenParams;
 Vector3 lastMousePosition;
 Vector3 dragRotation;

 private class SaveData {
  public Quaternion disc2rot, disc3rot, disc4rot, disc5rot;
 }
 CustomDataManager<SaveData> saveDataManager;
 SaveData saveData;

 protected override void Awake() {
  base.Awake();

  saveDataManager = CustomDataManager<SaveData>.Create(unitName, master);

  tweenParams = new TweenParms();
  tweenParams.AutoKill(true);
  tweenParams.Ease(rotationEaseType);
  tweenParams.OnComplete(CheckPuzzleSolved);
 }

 void OnDisable() {
  if (InputHelper.Instance != null) InputHelper.Instance.ReleaseInput(this);
 }

 public override bool PuzzleInit(int state) {

  saveData = saveDataManager.LoadData();
  if (saveData != null) {
   // Saved state found. Restore saved rotation
   disc2.CachedTransform.rotation = saveData.disc2rot;
   disc3.CachedTransform.rotation = saveData.disc3rot;
   disc4.CachedTransform.rotation = saveData.disc4rot;
   disc5.CachedTransform.rotation = saveData.disc5rot;

  } else {
   // No saved state. Shuffle then save new position
   saveData = new SaveData();
   saveDataManager.InitNewData(saveData);

   // Random.Range with ints excludes 360, so each disc turns 1 to 359 steps; with stepAngle 30, 7
   // steps give 210 degrees, while 12 steps make a full turn that leaves the disc at zero.
   disc2.CachedTransform.Rotate(0f, 0f, stepAngle * UnityEngine.Random.Range(1, 360));
   disc3.CachedTransform.Rotate(0f, 0f, stepAngle * UnityEngine.Random.Range(1, 360));
   disc4.CachedTransform.Rotate(0f, 0f, stepAngle * UnityEngine.Random.Range(1, 360));
   disc5.CachedTransform.Rotate(0f, 0f, stepAngle * UnityEngine.Random.Range(1, 360));

   saveData.disc2rot = disc2.CachedTransform.rotation;
   saveData.disc3rot = disc3.CachedTransform.rotation;
   saveData.disc4rot = disc4.CachedTransform.rotation;
   saveData.disc5rot = disc5.CachedTransform.rotation;

   saveDataManager.CommitData();
  }

  // State 0 and positive states pass different first arguments to ActivateMissingDetail; negative
  // states call neither.
  if (state == 0) {
   ActivateMissingDetail(false, true);
   
  } else if (state > 0) {
   ActivateMissingDetail(true, true);
  }

  if (InputHelper.Instance != null) InputHelper.Instance.GrabInput(this, null);

  return true;
 }

 public InputHelper.ActionInfo OnInputEvent(GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos) {
  // Until the missing detail is found, all input is passed over and the discs cannot turn.
  if (!missingDetailFound) return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);

  if (obj == null) {
   RaycastHit hitInfo;
   if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, LAYER_MASK)) {
    Transform hit = hitInfo.transform;
    // Only hits directly parented to this transform count, and they return Rotate carrying the hit
    // object.
    if (hit != null && hit.parent == cachedTransform) {
     AudioManager.InvokePlay(actionSound);

     return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Rotate, hit.gameObject);
    }
   }

  } else if (obj == disc2.gameObject || obj == disc3.gameObject ||
   obj == disc4.gameObject || obj == disc5.gameObject) {
   var eulerAngles = obj.transform.rotation.eulerAngles;
   // Snaps to the nearest step: z 95 with step 30 rounds 3.17 to 3, giving 90; in PreDrag a
   // positive x adds a step (120), otherwise one is subtracted (60).
   eulerAngles.z = Mathf.Round(eulerAngles.z / this.stepAngle) * this.stepAngle;
   if (InputHelper.Instance.Phase == InputHelper.InputPhase.PreDrag) { 
    eulerAngles.z = (scrnHeightNormPos.x > 0f) ? eulerAngles.z + stepAngle : eulerAngles.z - stepAngle;

   }

   HOTween.To(obj.transform, this.rotationDuration,
    tweenParams
     .NewProp("rotation", new PlugQuaternion(eulerAngles))
   );

   // Held until the tween's OnComplete runs CheckPuzzleSolved.
   master.gameSceneLock.IsLocked = true;

   return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit);
  }

  return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip);
 }

 public override void OnPuzzleStateChanged(int newState, string unitName) {
  if (newState == (int) MiniGameExamineMenu.UnitState.Solved) {
   ActivateMissingDetail(true, false);
      
   saveDataManager.CommitData();
  }
 }

 void CheckPuzzleSolved() {
  master.gameSceneLock.IsLocked = false;

  saveData.disc2rot = disc2.CachedTransform.rotation;
  saveData.disc3rot = disc3.CachedTransform.rotation;
  saveData.disc4rot = disc4.CachedTransform.rotation;
  saveData.disc5rot = disc5.CachedTransform.rotation;

  // eulerAngles.z lies in [0, 360), so this accepts each z from 0 up to under 1 degree.
  if (Mathf.Abs(disc2.CachedTransform.rotation.eulerAngles.z) < 1f &&
   Mathf.Abs(disc3.CachedTransform.rotation.eulerAngles.z) < 1f && 
   Mathf.Abs(disc4.CachedTransform.rotation.eulerAngles.z) < 1f && 
   Mathf.Abs(disc5.CachedTransform.rotation.eulerAngles.z) < 1f) {

   PuzzleSolved();
  }
 }

 protected override void PrepareForSkip() {
  // Stops in-flight disc tweens before the skip tweens take over the same transforms.
  HOTween.Kill(disc2.transform);
  HOTween.Kill(disc3.transform);
  HOTween.Kill(disc4.transform);
  HOTween.Kill(disc5.transform);

  Sequence sequence = new Sequence(
   new SequenceParms()
    .OnComplete(AfterPuzzleSkipped)
    .AutoKill(true)
  );

  // Local params without CheckPuzzleSolved; the sequence's OnComplete calls AfterPuzzleSkipped
  // instead.
  var tweenParams = new TweenParms();
  tweenParams.AutoKill(true);
  tweenParams.Ease(rotationEaseType);

  // All four tweens start at time 0, so the discs turn together for 2 seconds.
  sequence.Insert(0f, HOTween.To(disc2.transform, 2f,
   tweenParams
    .NewProp("rotation", new PlugQuaternion(Quaternion.Euler(0f, 0f, 0f)))
  ));

  sequence.Insert(0f, HOTween.To(disc3.transform, 2f,
   tweenParams
    .NewProp("rotation", new PlugQuaternion(Quaternion.Euler(0f, 0f, 0f)))
  ));

  sequence.Insert(0f, HOTween.To(disc4.transform, 2f,
   tweenParams
    .NewProp("rotation", new PlugQuaternion(Quaternion.Euler(0f, 0f, 0f)))
  ));

  sequence.Insert(0f, HOTween.To(disc5.transform, 2f,
   tweenParams
    .NewProp("rotation", new PlugQuaternion(Quaternion.Euler(0f, 0f, 0f)))
  ));

  sequence.Play();
 }
}
