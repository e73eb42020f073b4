using UnityEngine;

/// <summary>
/// One-line message bar of the interface. Show puts the text up after the delay and takes it down
/// showTime seconds later; a newer message replaces the one waiting or shown.
/// </summary>
public class InfoBar : MonoBehaviour
{
  public static InfoBar Instance;

  public TextMesh messageText;
  public float showTime = 3.0f;

  private string text;
  private float delayLeft = -1;
  private float timeLeft = -1;
  private uint uID;

  void Awake ()
  {
    Instance = this;
    uID = HelperFuncs.GenUID ();
    messageText.gameObject.SetActive (false);
  }

  public void Show (StringsHelper message, float delay)
  {
    text = message.GetString ();
    delayLeft = delay;
  }

  void Update ()
  {
    if (delayLeft >= 0) {
      delayLeft -= Time.deltaTime;
      if (delayLeft >= 0)
        return;
      FontManager.Instance.RenderTextMesh (messageText, text);
      messageText.gameObject.SetActive (true);
      InterfaceCamera.InvokeRefObject (uID);
      timeLeft = showTime;
    }
    else if (timeLeft >= 0) {
      timeLeft -= Time.deltaTime;
      if (timeLeft >= 0)
        return;
      messageText.gameObject.SetActive (false);
      InterfaceCamera.InvokeUnrefObject (uID);
    }
  }
}
