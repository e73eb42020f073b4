/*
 * Yes/no or message-only popup that reports the user's choice through a callback. Show locks the
 * Settings node, shows or hides the yes and no captions by type, renders the message and enables
 * the caption colliders. Hide undoes the lock, the fade and the colliders before the base
 * scale-out. Clicking yes or no reports that result, and clicking outside every collider reports
 * NO; in each case the callback runs before Hide.
 */
using UnityEngine;
using CodeStage.Tools.Extensions;

public class SimplePopup : ServicePopupBase
{
    public TextMesh messageText;
    
    public TextMesh yesText;
    public TextMesh noText;
    
    public delegate void SimplePopupCallback(SimplePopupResult result);
    
    private SimplePopupCallback callback;
    
    private HLMNodeBase settingsLock;
    
    protected override void Awake ()
    {
        FontManager.Instance.RenderTextMesh (yesText, 0, TextMessageDB.IDs.Yes, 0);
        FontManager.Instance.RenderTextMesh (noText, 0, TextMessageDB.IDs.No, 0);

        base.Awake ();
    }

    public void Show(int messageID0, int messageID1, SimplePopupType type, SimplePopupCallback cb)
    {
        // The node is looked up on each Show and kept, so Hide unlocks the same node that was
        // locked.
        settingsLock = HLMNodeBase.FindNode("Settings");
        if(settingsLock != null)
        {
          settingsLock.LockObject(this);
        }
        
        fadeEffectPlane.SetActive(true);
        if (type == SimplePopupType.YESNO)
        {
          yesText.gameObject.SetActive(true);
          noText.gameObject.SetActive(true);
        }
        else
        {
          yesText.gameObject.SetActive(false);
          noText.gameObject.SetActive(false);
        }
    
        FontManager.Instance.RenderTextMesh (messageText, messageID0, messageID1, 0);  
        
        callback = cb;

        // A message-only popup also gets its colliders enabled, but its captions are inactive, so
        // the raycast cannot hit them.
        yesText.collider.enabled = true;
        noText.collider.enabled = true;
        
        base.Show();
    }

    public override void Hide()
    {
      if(settingsLock != null)
      {
        settingsLock.UnlockObject(this);
      }

      fadeEffectPlane.SetActive(false);
        
      yesText.collider.enabled = false;
      noText.collider.enabled = false;

      base.Hide();
    }

    protected override void OnSomeTransformClicked (Transform clickedTransform, Vector3 point)
    {
      if (clickedTransform == yesText.transform) {
        CloseWithResult (SimplePopupResult.YES);
      } else if (clickedTransform == noText.transform) {
        CloseWithResult (SimplePopupResult.NO);
      }
    }

    void CloseWithResult (SimplePopupResult simplePopupResult)
    {
      AudioManager.InvokePlay (SoundID.Create (SoundType.MENU_CLICK));
      // The callback runs while the popup is still active; the scale-out begins only afterwards.
      callback (simplePopupResult);
      Hide ();
    }

    protected override void SaveAndHide ()
    {
      // A click outside every collider counts as NO, even for a popup that has no yes and no
      // captions.
      callback (SimplePopupResult.NO);
      Hide ();
    }

}
