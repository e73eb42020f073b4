/*
 * Shows up to rows*cols promo icons from PromoLoader in a grid and opens an icon's URL when it is
 * clicked. Show locks the settings node and the InputHelper node, reparents the icon planes under
 * promoObjectsBind and places them cell by cell. OnPopupHidden runs when the base hide tween ends
 * and gives the planes back to the loader at zero scale. Hide releases both locks, and the close
 * caption or a click on empty space hides the popup.
 */
using UnityEngine;
using Holoville.HOTween;

public class PromoPopup : ServicePopupBase
{
  public TextMesh popupCaption;
  public TextMesh closeCaption;
  private int count;
  public HLMNodeBase settingsLockNode;
  private HLMNodeBase inputHelperLock;
  
  private PromoLoader.PromoObject[] promoObjects;
  public Transform promoObjectsBind;
  
  public int cols = 3;
  public int rows = 3;
  public float zoneWidth = 2.0f;
  public float zoneHeight = 2.0f;
  
  protected override void Awake ()
  {
    FontManager.Instance.RenderTextMesh(popupCaption, 0, TextMessageDB.IDs.PROMO_CAPTION, 1);
    FontManager.Instance.RenderTextMesh(closeCaption, 0, 51, 1);

    inputHelperLock = HLMNodeBase.FindNode("InputHelper");

    base.Awake ();
  }

  public override void Show ()
  {
    settingsLockNode.IsLocked = true;
    if (inputHelperLock != null)
    {
      inputHelperLock.LockObject(this);
    }
    
    fadeEffectPlane.SetActive(true);
    
    promoObjects = DynamicManager<PromoLoader>.Instance.GameIcons;
    count = promoObjects != null ? promoObjects.Length : 0;
    // With 5 icons in a 2x2 grid, count becomes 4 and the fifth icon stays with the loader.
    if(count > rows * cols)
    {
      count = rows * cols;
    }
    if(promoObjects != null && promoObjects.Length > 0)
    {
      for(int i = 0; i < count; ++i)
      {
        promoObjects[i].plane.parent = promoObjectsBind;
        promoObjects[i].plane.localPosition = Vector3.zero;
        promoObjects[i].plane.localScale = Vector3.one;
      }
    }
    
    int id = 0;
    Vector3 center = Vector3.zero;
    float cellWidth = zoneWidth / (float)cols;
    float cellHeight = zoneHeight / (float)rows;
    // These are the centers of the first column and the top row. With zoneWidth 2 and 3 cols,
    // cellWidth is 2/3 and leftX is -1 + 1/3, so the columns sit at -2/3, 0 and 2/3.
    float leftX = center.x - (zoneWidth / 2.0f) + (cellWidth / 2.0f);
    float upY = center.y + (zoneHeight / 2.0f) - (cellHeight / 2.0f);
    
    
    // Fills rows top to bottom and left to right, stopping after count icons; with count 0 nothing
    // is placed.
    for(int i = 0; i < rows && id < count; ++i)
    {
      float curLineY = upY - cellHeight*i;
      for(int j = 0; j < cols; ++j)
      {
        Vector3 curCellCenter = new Vector3();
        curCellCenter.x = leftX + cellWidth * j;
        curCellCenter.y = curLineY;
        curCellCenter.z = 0.0f;
        promoObjects[id].plane.localPosition = curCellCenter;
        id++;
        if(id >= count)
          break;
      }
      if(id >= count)
        break;
    }
      
    base.Show ();
  }
  
  protected override void OnPopupHidden ()
  {
    fadeEffectPlane.SetActive(false);
    
    // Only the first count icons were borrowed in Show, so only those go back.
    for(int i = 0; i < count; ++i)
    {
      promoObjects[i].plane.parent = DynamicManager<PromoLoader>.Instance.transform;
      promoObjects[i].plane.localPosition = Vector3.zero;
      promoObjects[i].plane.localScale = Vector3.zero;
    }
    base.OnPopupHidden ();
  }

  public override void Hide ()
  {
    settingsLockNode.IsLocked = false;
    if (inputHelperLock != null)
    {
      inputHelperLock.UnlockObject(this);
    }

    base.Hide ();
  }

  protected override void OnSomeTransformClicked (Transform clickedTransform, Vector3 point)
  {
    if (clickedTransform == closeCaption.transform)
    {
      AudioManager.InvokePlay (SoundID.Create (SoundType.MENU_CLICK));
      Hide ();
    }
    else
    {
      for(int i = 0; i < count; ++i)
      {
        if(clickedTransform == promoObjects[i].plane.transform)
        {
          Application.OpenURL(promoObjects[i].url);
        }
      }
    }
  }
    
    protected override void SaveAndHide()
    {
        Hide();
    }
}
