/*
 * Records which tutorial pages have been completed, by key, and whether tutorials are enabled. It
 * copies both to and from a SaveGame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Central manager for tutorial. Keeps track of tutorials that were already finished.
/// </summary>
public class TutorialManager : ManagerBase {
	public static TutorialManager Instance;

	/// <summary>
	/// Returns false, leaving tutorialEnabled untouched, when the base Awake rejects this instance.
	/// </summary>
	protected override bool Awake() {
		if(!base.Awake())
			return false;
		tutorialEnabled = true;
		return true;
	}

	[HideInInspector]
	public bool tutorialEnabled = true;

	private HashSet<string> finishedPages = new HashSet<string>();

	/// <summary>
	/// Adding a key that is already present changes nothing.
	/// </summary>
	public void NotifyPageCompletion(string key) {
		finishedPages.Add(key);
	}

	public bool CheckPageCompletion(string key) {
		return finishedPages.Contains(key);
	}

	/// <summary>
	/// The array follows the set's enumeration order, which is not insertion order.
	/// </summary>
	public void TakeSnapshot(SaveGame target) {
		target.finishedPages = new string[finishedPages.Count];
		finishedPages.CopyTo(target.finishedPages);
		target.tutorialEnabled = tutorialEnabled;
	}

	public void ApplySnapshot(SaveGame save) {

		// A missing save or key array resets the manager to tutorials on with no pages finished.
		if(save == null || save.finishedPages == null) {
			tutorialEnabled = true;
			finishedPages.Clear();
			return;
		}

		tutorialEnabled = save.tutorialEnabled;
		finishedPages = new HashSet<string>(save.finishedPages);
	}
}
