using System;

/// <summary>
/// Message shown when an item comes into the inventory: the context message of the item's new
/// state, after the given delay; it works like InfoPopUp.
/// </summary>
public class PopUp : InfoPopUp
{
  public new static PopUp Instance;

  protected override void Awake ()
  {
    Instance = this;
    Init ();
  }

  public void Show (InterfaceState_Visualizer source, int state, float delay, Action callback)
  {
    Enqueue (source.Unit.states[state].contextMsgId.GetString (), delay, callback);
  }
}
