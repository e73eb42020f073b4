/*
 * Keeps one live component per concrete subclass T, in static fields that are separate for every
 * T. Instance returns it, or creates a GameObject named after T with T attached. Awake and
 * OnEnable register the first enabled component and destroy later ones. OnDisable clears the
 * registration, so the next access creates a new one.
 */
using UnityEngine;

public abstract class DynamicManager<T> : MonoBehaviour where T : DynamicManager<T> {
 private static bool initDone = false;
 private static T instance;

 public static bool IsAlive {
  get { return initDone; }
 }

 public static T Instance {
  get { return initDone ? instance : DelayedInit(); }
 }

 private static T DelayedInit() {
  string name = typeof(T).Name + "_Dynamic";

  GameObject go = new GameObject();
  go.name = name;

  // AddComponent runs Awake and OnEnable at once on an active object, so instance is set when this
  // returns.
  go.AddComponent(typeof(T));

  // Data manager will be added to the list when Awake and OnEnable events are fired

  return instance;
 }

 private bool InitInstance() {
  var _this = this as T;

  if (initDone && instance != _this) {
   DestroyImmediate(this);
   return false;
  }

  if (!initDone && this.enabled) {
   instance = this as T;
   initDone = true;
  }

  return true;
 }

 protected virtual bool Awake() {

  return InitInstance();
 }

 // Called AFTER Awake
 protected virtual bool OnEnable() {

  return InitInstance();
 }

 protected virtual bool OnDisable() {
  if (instance != this as T) return false;

  instance = null;
  initDone = false;

  return true;
 }

}
