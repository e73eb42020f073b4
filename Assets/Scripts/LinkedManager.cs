/*
 * Keeps one live component per concrete subclass T, in static fields that are separate for every
 * T, and declares an empty nested Link class. Instance returns that component or creates a
 * GameObject named after T to host it. Awake and OnEnable register the first enabled component,
 * and OnDisable on it clears the registration.
 */
using UnityEngine;

public abstract class LinkedManager<T> : MonoBehaviour where T : LinkedManager<T> {
 private static bool initDone = false;
 private static T instance;

 public sealed class Link {
 }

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

  go.AddComponent(typeof(T));

  // Data manager will be added to the list when Awake and OnEnable events are fired

  return instance;
 }

 private bool InitInstance() {
  var _this = this as T;

  // A second T component is destroyed at once, and false is returned so that overriding handlers
  // can stop.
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
