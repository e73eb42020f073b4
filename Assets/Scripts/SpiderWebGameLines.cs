/*
 * Draws the strands of the web as line renderers and flags each strand that crosses another, using
 * only the XY of its endpoints' world positions. SpiderWebGameLine holds one strand and tests it
 * against another with a segment intersection. SpiderWebGameLines builds one renderer per complete
 * strand in Awake. In Redraw it refreshes every flag and then every renderer's endpoints and
 * material.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpiderWebGameLine
{
	public Transform point1;
	public Transform point2;

	/// <summary>
	/// Set only by Redraw; SpiderWebGame reads it to decide whether the puzzle is solved.
	/// </summary>
	internal bool intersected;

	internal bool Intersects(SpiderWebGameLine spiderWebGameLine)
	{
		Vector2 intersection = GetLineIntersection(this.point1.position, point2.position, spiderWebGameLine.point1.position, spiderWebGameLine.point2.position);
		// A zero vector doubles as no crossing, both for parallel strands and for crossings
		// outside either segment.
		return intersection != Vector2.zero;
	}

	private Vector2 GetLineIntersection(Vector2 line1Start, Vector2 line1End, Vector2 line2Start, Vector2 line2End)
	{
		Vector2 intersection;
		// Slope-intercept form y = A x + b; for (1,1)-(3,3) against (1,3)-(3,1), A1 = 1, A2 = -1,
		// b1 = 0, b2 = 4, so x = (4 - 0) / (1 + 1) = 2 and y = 2, inside both boxes.
		float A1 = -(line1End.y - line1Start.y) / (line1Start.x - line1End.x);
		float A2 = -(line2End.y - line2Start.y) / (line2Start.x - line2End.x);
		float b1 = line1Start.y - A1 * line1Start.x;
		float b2 = line2Start.y - A2 * line2Start.x;
		if (A1 == A2) return Vector2.zero;
		// Lines are parallel
		if (line1Start.x == line1End.x)
		{ // Case A: This is a vertical line
			// A vertical strand has no finite slope, so its x is used directly with the other
			// strand's equation.
			intersection = new Vector2(line1Start.x, A2 * line1Start.x + b2);
		}
		else if (line2Start.x == line2End.x)
		{ // Case B: This is a vertical line
			intersection = new Vector2(line2Start.x, A1 * line2Start.x + b1);
		}
		else
		{ // Case C: Normal intersection
			intersection = new Vector2((b2 - b1) / (A1 - A2), 0);
			intersection.y = A1 * intersection.x + b1;
		}

		if (isInRect(intersection, line1Start, line1End) && isInRect(intersection, line2Start, line2End))
		{
			return intersection;
		}
		return Vector2.zero;
	}

	private bool isInRect(Vector2 v1, Vector2 v2, Vector2 v3)
	{
		// Inclusive test against the box spanned by v2 and v3, so a crossing exactly on an
		// endpoint counts.
		if (v1.x >= Mathf.Min(v2.x, v3.x) && v1.x <= Mathf.Max(v2.x, v3.x) &&
			v1.y >= Mathf.Min(v2.y, v3.y) && v1.y <= Mathf.Max(v2.y, v3.y))
		{
			return true;
		}
		return false;
	}
}

public class SpiderWebGameLines : MonoBehaviour
{
	public Material lineMaterial;
	public Material intersectedLineMaterial;
	public float linesWidth = .02f;

	public SpiderWebGameLine[] lines;

	private LineRenderer[] lineRenderers;

	private void Awake()
	{
		lineRenderers = new LineRenderer[lines.Length];
		for (int i = 0; i < lines.Length; i++)
		{
			SpiderWebGameLine line = lines[i];
			line.intersected = false;
			if (line.point1 != null && line.point2 != null)
			{
				// Strands missing an endpoint keep a null slot in lineRenderers, which Redraw and
				// GetIntersectingLinesFor skip.
				GameObject go = new GameObject();
				go.name = line.point1.name + line.point2.name;
				go.transform.parent = transform;
				go.transform.position = Vector3.zero;
				go.layer = gameObject.layer;
				LineRenderer lr = go.AddComponent<LineRenderer>();
				// Each strand starts with the intersected material until the first Redraw picks
				// the real one.
				lr.material = intersectedLineMaterial;
				lr.useWorldSpace = false;
				lr.SetWidth(linesWidth, linesWidth);
				lr.castShadows = false;
				lr.receiveShadows = false;
				// Endpoints sit at z -0.01, with world XY values written as local positions.
				lr.SetPosition(0, new Vector3(line.point1.position.x, line.point1.position.y, -.01f));
				lr.SetPosition(1, new Vector3(line.point2.position.x, line.point2.position.y, -.01f));
				lineRenderers[i] = lr;
			}
		}
	}

	/// <summary>
	/// Runs on every drag frame and during fly-back and skip tweens. Every strand is tested against
	/// every complete strand that shares none of its knots, and all flags are set before any drawing.
	/// </summary>
	public void Redraw()
	{
		// calculating
		for (int i = 0; i < lines.Length; i++)
		{
			SpiderWebGameLine line = lines[i];
			LineRenderer lr = lineRenderers[i];
			if (lr != null)
			{
				SpiderWebGameLine[] refLines = GetIntersectingLinesFor(line);
				line.intersected = false;
				for (int j = 0; j < refLines.Length; j++)
				{
					if (line.Intersects(refLines[j]))
					{
						line.intersected = true;
						break;
					}
				}
			}
		}
		// drawing
		for (int i = 0; i < lineRenderers.Length; i++)
		{
			LineRenderer lr = lineRenderers[i];
			if (lr != null)
			{
				SpiderWebGameLine line = lines[i];
				lr.SetPosition(0, new Vector3(line.point1.position.x, line.point1.position.y, -.01f));
				lr.SetPosition(1, new Vector3(line.point2.position.x, line.point2.position.y, -.01f));
				if (line.intersected)
				{
					lr.material = intersectedLineMaterial;
				}
				else
				{
					lr.material = lineMaterial;
				}
			}
		}
	}

	private SpiderWebGameLine[] GetIntersectingLinesFor(SpiderWebGameLine line)
	{
		var list = new List<SpiderWebGameLine>();
		for (int i = 0; i < lines.Length; i++)
		{
			SpiderWebGameLine line2 = lines[i];
			// A strand missing an endpoint has no renderer and is no partner either.
			if (line2 == line || lineRenderers[i] == null)
			{
				continue;
			}
			// Strands that share a knot meet at it, so comparing them would read every joined pair
			// as crossing there.
			if (line.point1 != line2.point1 && line.point2 != line2.point2 && line.point1 != line2.point2 && line.point2 != line2.point1)
			{
				list.Add(line2);
			}
		}
		return list.ToArray();
	}
}
