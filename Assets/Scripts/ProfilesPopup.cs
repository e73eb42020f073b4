/*
 * Manages player profiles through a popup. Show locks input and loads the empty-slot text once.
 * LoadProfiles then fills five slots from GameConfig and tints the current slot's glow. Clicking a
 * slot only moves the highlight. Rename and new open the player-name popup and delete asks yes or
 * no; their handlers update GameConfig and redraw. currentProfileIndex and selectedChanged carry
 * the state between these handlers until select, ok or SaveAndHide closes the popup.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

/// <summary>
/// Five profile slots with select, rename, new and delete. A changed selection is written to
/// GameConfig when the popup closes.
/// </summary>
public class ProfilesPopup : ServicePopupBase 
{
	#region Public fields

	public TextMesh popupCaption;
	public TextMesh selectText;
	public TextMesh renameText;
	public TextMesh newText;
	public TextMesh deleteText;
	public TextMesh okText;
	public Color glowTintColor;
	public Color glowTintColorTransparent;

	public Color normalColor = Color.white;
	public Color inactiveColor = Color.gray;

	public TextMesh[] profileSlotsTexts;
	public Transform[] profileSlotsTextsGlows;

	public HLMNodeBase settingsLockNode;
	private HLMNodeBase inputHelperLock;
	#endregion

	#region Private fields

	Action callback;

	/// <summary>
	/// Placeholder text for unused slots, fetched on the first Show and reused afterwards.
	/// </summary>
	string emptyText;
	string newPlayerName;

	/// <summary>
	/// Index of the highlighted slot. LoadProfiles reloads it from GameConfig, and slot clicks
	/// change it.
	/// </summary>
	int currentProfileIndex;

	/// <summary>
	/// When set, closing applies currentProfileIndex to GameConfig. Show clears it after loading.
	/// </summary>
	bool selectedChanged;

	#endregion

	#region Non public methods

	protected override void Awake()
	{
		FontManager.Instance.RenderTextMesh(popupCaption, 0, 62, 1);
		FontManager.Instance.RenderTextMesh(selectText, 0, 63, 1);
		FontManager.Instance.RenderTextMesh(renameText, 0, 64, 1);
		FontManager.Instance.RenderTextMesh(newText, 0, 65, 1);
		FontManager.Instance.RenderTextMesh(deleteText, 0, 66, 1);
		FontManager.Instance.RenderTextMesh(okText, 0, 44, 1);

		base.Awake();
	}

	public void Show(Action cb)
	{
		inputHelperLock = HLMNodeBase.FindNode("InputHelper");
		if (inputHelperLock != null)
		{
			inputHelperLock.LockObject(this);
		}

		settingsLockNode.IsLocked = true;
		fadeEffectPlane.SetActive(true);

		selectText.collider.enabled = true;
		renameText.collider.enabled = true;
		newText.collider.enabled = true;
		deleteText.collider.enabled = true;
		okText.collider.enabled = true;

		if (string.IsNullOrEmpty(emptyText))
		{
			emptyText = StringsHelper.Create(0, 67).GetString();
		}

		if (string.IsNullOrEmpty(newPlayerName))
		{
			newPlayerName = StringsHelper.Create(0, 68).GetString();
		}

		// Every slot collider is enabled here, and then LoadProfiles turns off the colliders of
		// empty slots.
		for (int i = 0; i < profileSlotsTexts.Length; i ++)
		{
			profileSlotsTexts[i].collider.enabled = true;
		}

		callback = cb;		
		LoadProfiles();

		selectedChanged = false;

		base.Show();
	}

	public override void Hide()
	{
		selectText.collider.enabled = false;
		renameText.collider.enabled = false;
		newText.collider.enabled = false;
		deleteText.collider.enabled = false;
		okText.collider.enabled = false;

		for (int i = 0; i < profileSlotsTexts.Length; i++)
		{
			profileSlotsTexts[i].collider.enabled = false;
		}

		settingsLockNode.IsLocked = false;

		if (inputHelperLock != null)
		{
			inputHelperLock.UnlockObject(this);
		}
		
		fadeEffectPlane.SetActive(false);

		base.Hide();
	}
	
	void LoadProfiles()
	{
		// Slots past the config's profile array stay null and show as empty, and config entries
		// past five are ignored. For example, with three profiles, slots 3 and 4 are empty.
		string[] profiles = new string[5];
		for (int i = 0; i < 5; i++)
		{
			if (i < GameConfig.Instance.configParams.profiles.Length)
			{
				profiles[i] = GameConfig.Instance.configParams.profiles[i].Key;
			}
		}
		currentProfileIndex = GameConfig.Instance.configParams.currentProfile;

		bool freeFound = false;
		// profileSlotsTexts and profileSlotsTextsGlows need at least five entries each.
		for (int i = 0; i < 5; i++)
		{
			string profileName = profiles[i];
			if (!string.IsNullOrEmpty(profileName))
			{
				FontManager.Instance.RenderTextMesh(profileSlotsTexts[i], profileName, 1);
				profileSlotsTexts[i].color = normalColor;

				profileSlotsTexts[i].collider.enabled = true;
			}
			else
			{
				freeFound = true;
				FontManager.Instance.RenderTextMesh(profileSlotsTexts[i], emptyText, 1);
				profileSlotsTexts[i].color = inactiveColor;

				profileSlotsTexts[i].collider.enabled = false;
			}

			if (i == currentProfileIndex)
			{
				profileSlotsTextsGlows[i].renderer.material.color = glowTintColor;
			}
			else
			{
				profileSlotsTextsGlows[i].renderer.material.color = glowTintColorTransparent;
			}
		}

		// New is clickable only while some slot is empty. With all five named, it is greyed out
		// and its collider is off, which overrides the enabling done in Show.
		if (freeFound)
		{
			newText.collider.enabled = true;
			newText.color = normalColor;
		}
		else
		{
			newText.collider.enabled = false;	
			newText.color = inactiveColor;
		}
	}

	protected override void OnSomeTransformClicked(Transform clickedTransform, Vector3 point)
	{		
		// Select and ok behave the same way: apply any changed selection and close.
		if (clickedTransform == selectText.transform || clickedTransform == okText.transform)
		{
			AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
			SaveAndHide();
		} else if (clickedTransform == renameText.transform)
		{
			AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
			
			// The starting name is the slot's rendered text, not the name read from GameConfig.
			string profileName = profileSlotsTexts[currentProfileIndex].text;
			ServicePopups.Instance.ShowPlayerNamePopup(profileName, OnNameChanged);
		}
		else if (clickedTransform == newText.transform)
		{
			AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);

			// The free slot index is treated as zero-based, so slot 2 suggests "Player 3".
			int freeIndex = GameConfig.Instance.FindFreeProfileSlot() + 1;
			ServicePopups.Instance.ShowPlayerNamePopup("Player " + freeIndex.ToString(), OnNewNameEntered);			
		} else if (clickedTransform == deleteText.transform)
		{
			// If CanDeleteProfile refuses, the click is ignored and no sound plays.
			if (GameConfig.Instance.CanDeleteProfile(currentProfileIndex))
			{
				AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
				ServicePopups.Instance.ShowSimplePopup(0, 69, SimplePopupType.YESNO, OnDeleteAnswer);
			}
		}
		else //profile clicked
		{
			AudioManager.InvokePlay(SoundID.Create(SoundType.MENU_CLICK), null);
			// Any other transform is matched against the slots. An unmatched click leaves -1 and
			// changes nothing, though the click sound has already played.
			int clickedProfile = -1;
			for (int i = 0; i < profileSlotsTexts.Length; i++)
			{
				if (clickedTransform == profileSlotsTexts[i].transform)
				{
					clickedProfile = i;
					break;
				}
			}

			if (clickedProfile > -1)
			{
				SelectProfile(clickedProfile);
			}
		}
	}

	/// <summary>
	/// Only YES acts; any other answer leaves the profiles untouched.
	/// </summary>
	void OnDeleteAnswer(SimplePopupResult result)
	{
		if (result == SimplePopupResult.YES)
		{
			// Reloading takes currentProfileIndex from the config again. The flag makes
			// the close select that profile.
			GameConfig.Instance.DeleteProfile(currentProfileIndex);
			LoadProfiles();
			selectedChanged = true;
		}
	}

	/// <summary>
	/// An empty name from cancel or close creates nothing. After a creation, the reload reads
	/// currentProfileIndex from GameConfig, and the flag makes closing select that profile.
	/// </summary>
	void OnNewNameEntered(string newName)
	{
		if (!string.IsNullOrEmpty(newName))
		{
			GameConfig.Instance.CreateProfile(newName);			
			LoadProfiles();
			selectedChanged = true;
		}
	}

	/// <summary>
	/// Renames in place: only the current slot's text is redrawn, and selectedChanged keeps its
	/// value.
	/// </summary>
	void OnNameChanged(string newName)
	{
		if (!string.IsNullOrEmpty(newName))
		{
			GameConfig.Instance.RenameProfile(newName, currentProfileIndex);
			FontManager.Instance.RenderTextMesh(profileSlotsTexts[currentProfileIndex], newName, 1);
		}		
	}

	/// <summary>
	/// Clicking the current slot again leaves selectedChanged as it was but still repaints every
	/// glow.
	/// </summary>
	void SelectProfile(int clickedProfile)
	{
		if (clickedProfile != currentProfileIndex)
		{
			selectedChanged = true;
			currentProfileIndex = clickedProfile;
		}

		for (int i = 0; i < profileSlotsTexts.Length; i ++)
		{
			if (i == currentProfileIndex)
			{
				profileSlotsTextsGlows[i].renderer.material.color = glowTintColor;
			}
			else
			{
				profileSlotsTextsGlows[i].renderer.material.color = glowTintColorTransparent;
			}
		}
	}

	protected override void SaveAndHide()
	{
		// The profile is switched only when the selection changed, after a create or delete, or on
		// a click on another slot; the callback then sees the new profile.
		if (selectedChanged)
		{
			GameConfig.Instance.SelectProfile(currentProfileIndex);
		}

		callback();
		Hide();
	}

	#endregion
}
