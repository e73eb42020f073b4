/*
 * Outlines rectangles given in screen pixels with red GL lines after the attached camera renders;
 * Awake overwrites any rects set in the inspector with two fixed ones.
 */
using UnityEngine;

public class GLRects : MonoBehaviour 
{
	public Material mat;
	public Rect[] rects;
	
	void Awake ()
	{
		rects = new Rect[] 
		{
			new Rect(0, 0, 300, 20),
			new Rect(100, 100, 120, 220)
		};
	}
	
	void OnPostRender ()
	{
		GL.PushMatrix();
		mat.SetPass(0);
		// LoadOrtho maps the screen to 0..1 with the origin at bottom left, so GLDrawRect divides
		// pixel values by screen size.
		GL.LoadOrtho();
		
		if (rects != null)
		{
			for (int i = 0; i < rects.Length; i++)
			{
				GLDrawRect (rects [i]);
			}
		}
		
		GL.PopMatrix ();
	}
	
	private void GLDrawRect (Rect rect)
	{
		GL.Begin(GL.LINES);
		GL.Color(Color.red);
		// Vertices go in pairs, one pair per edge, tracing bottom, right, top, then left; on an
		// 800-pixel-wide screen, an xMin of 100 becomes x 0.125.
		GL.Vertex(new Vector3(rect.xMin / Screen.width, rect.yMin / Screen.height, 0f));
		GL.Vertex(new Vector3((rect.xMin + rect.width) / Screen.width, rect.yMin / Screen.height, 0f));
		GL.Vertex(new Vector3((rect.xMin + rect.width) / Screen.width, rect.yMin / Screen.height, 0f));
		GL.Vertex(new Vector3((rect.xMin + rect.width) / Screen.width, (rect.yMin + rect.height) / Screen.height, 0f));
		GL.Vertex(new Vector3((rect.xMin + rect.width) / Screen.width, (rect.yMin + rect.height) / Screen.height, 0f));
		GL.Vertex(new Vector3((rect.xMin) / Screen.width, (rect.yMin + rect.height) / Screen.height, 0f));
		GL.Vertex(new Vector3((rect.xMin) / Screen.width, (rect.yMin + rect.height) / Screen.height, 0f));
		GL.Vertex(new Vector3((rect.xMin) / Screen.width, (rect.yMin) / Screen.height, 0f));
		GL.End();
	}
}
