/*
 * Scene manager that holds one instance of each service popup and forwards Show calls to it,
 * passing the arguments on unchanged.
 */
using System;
using UnityEngine;

public class ServicePopups : ManagerBase
{
  public static ServicePopups Instance = null;

  public SimplePopup simplePopup;
  public SettingsPopup settingsPopup;
  public PlayerNamePopup playerNamePopup;
  public ProfilesPopup profilesPopup;
  public DifficultyPopup difficultyPopup;
  public PromoPopup promoPopup;

  protected override bool Awake ()
  {                                             
    // A false result from the base manager setup is passed on, and Awake stops there.
    if (base.Awake () == false)
      return false;

    return true;
  }

  private void Start ()
  {
    // Each popup is closed at start. Popups that are already inactive return early from the base
    // Hide and get no tween, but subclass Hide overrides still run their own steps first.
    simplePopup.Hide ();
    settingsPopup.Hide ();
    playerNamePopup.Hide ();
    profilesPopup.Hide ();
    difficultyPopup.Hide ();
    promoPopup.Hide ();
  }
  
  public void ShowSimplePopup (int messageID0, int messageID1, SimplePopupType type, SimplePopup.SimplePopupCallback callback)
  {
    this.simplePopup.Show (messageID0, messageID1, type, callback);
  }

  internal void ShowSettingsPopup (bool inGame = false)
  {
    this.settingsPopup.Show (inGame);
  }

  internal void ShowPlayerNamePopup (string playerName, Action<string> callback)
  {
    this.playerNamePopup.Show (playerName, callback);
  }

  internal void ShowProfilesPopup (Action callback)
  {
    profilesPopup.Show (callback);
  }

  internal void ShowDifficultyPopup (Action<int> callback)
  {
    difficultyPopup.Show (callback);
  }
  
  internal void ShowPromoPopup()
  {
    promoPopup.Show();
  } 
}
