using System.Text;
using UnityEngine;

/// <summary>
/// Base of tutorial page, holds tutorial conditions logic
/// </summary>
public abstract class TutorialPage_Base : GameSceneBaseComponent {
	/// <summary>
	/// Symbols, all defined symbols should be found in LUP to show the tutorial
	/// </summary>
	public string[] symbols;

	/// <summary>
	/// All symbols lowercase
	/// </summary>
	private string[] symbolsParsed;

	/// <summary>
	/// Message StringID in StringsKb
	/// </summary>
	public StringID message;

	/// <summary>
	/// Unit that should be activated (if any)
	/// </summary>
	public string activateUnitName;

	/// <summary>
	/// Root HLM node to check if is locked or not.
	/// </summary>
	protected HLMNodeBase rootLock;

	/// <summary>
	/// Arrow pos anchor, calculated in <see cref="CalculateArrowPos"/>
	/// </summary>
	protected TutorialPopupAdvancedArrowAnchor arrowAnchor;

	/// <summary>
	/// Arrow pos, calculated in <see cref="CalculateArrowPos"/>
	/// </summary>
	protected Vector2 arrowPos;

	/// <summary>
	/// Popup box itself
	/// </summary>
	protected TutorialPopupSimple popup;

	/// <summary>
	/// Check position from Input Controller, should return true if onject was clicked
	/// </summary>
	/// <param name="scrnPos">Screen position of the mouse cursor</param>
	public virtual bool CheckPosition(Vector2 scrnPos) { return false; }

	/// <summary>
	/// Check position from Input Controller, should return false if TutorialPopupAdvancedArrow should be displayed
	/// </summary>
	/// <param name="scrnPos">Screen position of the mouse cursor</param>
	public virtual bool CheckHoverPosition(Vector2 scrnPos) { return false; }

	/// <summary>
	/// Called when InputController have released tutorial constraint (via <see cref="TutorialPage_BaseWithRadius"/>)
	/// </summary>
	public virtual void OnRemoveConstraint() { }

	/// <summary>
	/// String key of the page, can be use to determine if some tutorial page was a success
	/// </summary>
	public string UniqueKey {
		// The key is built once and cached. Later changes to symbols or the object name do not
		// change it. Format: chapter|scene|suffix|sym1|sym2|ObjectName. Null or empty symbols are
		// skipped.
		get {
			if( uniqueKeyValue != null ) return uniqueKeyValue;
			StringBuilder keyb = new StringBuilder();
			keyb.Append( Master.chapter ); keyb.Append( '|' );
			keyb.Append( Master.scene ); keyb.Append( '|' );
			keyb.Append( Master.suffix ); keyb.Append( '|' );
			if(symbols != null) foreach(string sym in symbols) {
				if(!string.IsNullOrEmpty(sym)) {
					keyb.Append( sym );
					keyb.Append( '|' );
				}
			}
			keyb.Append( this.gameObject.name );
			uniqueKeyValue = keyb.ToString();
			return uniqueKeyValue;
		}
	}
	private string uniqueKeyValue = null;

	/// <summary>
	/// Calculates arrow pos
	/// </summary>
	protected void CalculateArrowPos(Vector2 pos, float radius)
	{
		// Moves the arrow diagonally toward the origin, away from pos; a coordinate of 0 counts as
		// non-positive. Example: pos (100,-50), radius 20 gives dx=-1, dy=1, arrowPos ≈
		// (85.9,-35.9) and anchor BottomRight.
		float dx = pos.x > 0 ? -1 : 1;
		float dy = pos.y > 0 ? -1 : 1;
		if(dx == 1 && dy == 1)
			arrowAnchor = TutorialPopupAdvancedArrowAnchor.BottomLeft;
		else if(dx == 1 && dy == -1)
			arrowAnchor = TutorialPopupAdvancedArrowAnchor.TopLeft;
		else if(dy == -1 && dy == -1)
			arrowAnchor = TutorialPopupAdvancedArrowAnchor.TopRight;
		else
			arrowAnchor = TutorialPopupAdvancedArrowAnchor.BottomRight;
		arrowPos = pos + new Vector2(dx, dy).normalized * radius;
	}

	/// <summary>
	/// Check symbol from all <see cref="symbolsParsed"/> in <see cref="symbols"/>
	/// </summary>
	protected virtual bool CheckSymbols() {
		// Without a processor, the page never triggers.
		if(LogicalUnitProcessor.Instance == null)
			return false;

		// Every symbol must be set. An empty list always passes.
		foreach(string sym in symbolsParsed) {
			if(!LogicalUnitProcessor.Instance.CheckSymbol(sym)) {
				return false;
			}
		}

		return true;
	}

	protected virtual void Awake() {
		rootLock = HLMNodeBase.rootNode;
	}

	protected virtual void OnEnable() {
		// Pages already completed, or with no manager, disable themselves. Symbols are still
		// lowercased below.
		if(TutorialManager.Instance == null || TutorialManager.Instance.CheckPageCompletion(UniqueKey)) {
			this.enabled = false;
		}

		if( symbols == null || symbols.Length == 0 ) symbolsParsed = new string[0];
		else
		{
			symbolsParsed = new string[symbols.Length];
			for( int i=0; i<symbols.Length; ++i )
				symbolsParsed[i] = symbols[i].ToLower();
		}
	}

	protected virtual void ActivateUnit() {
		if(!string.IsNullOrEmpty(activateUnitName)) {
			StringsHelper sh;
			string st;
			// The outputs are not used.
			LogicalUnitProcessor.Instance.ActivateUnit(activateUnitName, out sh, -1, out st);
		}
	}
}
