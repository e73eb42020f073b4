/*
 * Hides its object at start: it optionally disables the renderer and deactivates each top child.
 * Vis looks up the visualizer type chosen by visType.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjHide_InitialStateHandler : InitialStateHandler {

	public bool disableRenderer = true;
	
	public enum VisType{ ShowHide_Vis = 0, Dialog_Vis = 1, Any_Vis = -1 }
	public VisType visType = VisType.ShowHide_Vis;
	
	private UnitVisualizer cachedVis;
	public override UnitVisualizer Vis {
		get {
			// The lookup is cached, but it repeats on every access while the result is null.
			if( cachedVis == null )
			{
				switch( visType )
				{
				case VisType.ShowHide_Vis: cachedVis = GetComponent<ShowHide_Visualizer>(); break;
				case VisType.Dialog_Vis: cachedVis = GetComponent<Dialog_Visualizer>(); break;
				default: cachedVis = GetComponent<UnitVisualizer>(); break;
				}
			}
			return cachedVis; 
		}
	}
	
	public override void Set()
	{
		if( disableRenderer && renderer != null )
			renderer.enabled = false;
		
		List<GameObject> children = UnitVisualizer.GetTopChildren( transform );
		for( int i = 0; i < children.Count; i++ )
			children[i].SetActive( false );
	}
}
