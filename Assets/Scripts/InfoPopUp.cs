/*
 * Shows queued messages one at a time on a scaled panel. Show queues the text with no delay;
 * Update makes the oldest message current, counts down its delay, then Open locks the "PopUp"
 * node, references the interface camera, renders the text and scales the panel up from zero. Once
 * no tween runs, a left click scales it back to zero, and OnClosed undoes the lock and reference,
 * frees the slot and runs the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Message box of the interface. Messages wait their turn; each appears on the panel after its
/// delay, scaling in, keeps the HLM node "PopUp" locked until the next click, scales out and then
/// calls its callback.
/// </summary>
public class InfoPopUp : MonoBehaviour
{
  private const float tweenTime = 0.3f;

  public static InfoPopUp Instance;

  public Transform panel;
  public TextMesh messageText;

  private class Message
  {
    public string text;
    public float delay;
    public Action callback;
  }

  private Queue<Message> queue = new Queue<Message> ();
  private Message current;
  private bool open;
  private uint uID;
  /// <summary>
  /// The scale the panel has at Init, the size each scale-in returns to; the panel always closes at
  /// zero scale.
  /// </summary>
  private Vector3 panelScale;
  private HLMNodeBase popUpNode;

  protected virtual void Awake ()
  {
    Instance = this;
    Init ();
  }

  protected void Init ()
  {
    uID = HelperFuncs.GenUID ();
    panelScale = panel.localScale;
    panel.gameObject.SetActive (false);
  }

  public void Show (StringsHelper message, Action callback)
  {
    Enqueue (message.GetString (), 0, callback);
  }

  protected void Enqueue (string text, float delay, Action callback)
  {
    Message message = new Message ();
    message.text = text;
    message.delay = delay;
    message.callback = callback;
    queue.Enqueue (message);
  }

  private void Update ()
  {
    if (current == null) {
      if (queue.Count == 0)
        return;
      current = queue.Dequeue ();
    }

    if (!open) {
      // A delay of zero or less opens the message in the first frame it is current.
      current.delay -= Time.deltaTime;
      if (current.delay <= 0)
        Open ();
    }
    else if (!HOTween.IsTweening (panel) && Input.GetMouseButtonDown (0))
      HOTween.To (panel, tweenTime, new TweenParms ().Prop ("localScale", Vector3.zero).OnComplete (OnClosed));
  }

  private void Open ()
  {
    open = true;
    popUpNode = HLMNodeBase.FindNode ("PopUp");
    if (popUpNode != null)
      popUpNode.LockObject (this);
    InterfaceCamera.InvokeRefObject (uID);

    FontManager.Instance.RenderTextMesh (messageText, current.text);
    panel.gameObject.SetActive (true);
    panel.localScale = Vector3.zero;
    HOTween.To (panel, tweenTime, new TweenParms ().Prop ("localScale", panelScale));
  }

  private void OnClosed ()
  {
    panel.gameObject.SetActive (false);
    if (popUpNode != null)
      popUpNode.UnlockObject (this);
    InterfaceCamera.InvokeUnrefObject (uID);

    // current is cleared before the callback runs, so a message the callback queues opens in a
    // later Update.
    Message closed = current;
    current = null;
    open = false;
    if (closed.callback != null)
      closed.callback ();
  }
}
