using UnityEngine;
using Xunit;

public class PartTwoTests
{
	public PartTwoTests()
	{
		StandInDriver.Reset();
	}

	static void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += 0.05f)
			StandInDriver.Frame(0.05f);
	}

	[Fact]
	public void TimedObjectDestructorDestroysItsObjectAfterTimeOut()
	{
		GameObject go = new GameObject("smoke");
		Transform child = new GameObject("spark").transform;
		child.parent = go.transform;
		go.AddComponent<TimedObjectDestructor>();
		Run(0.9f);
		Assert.True(go != null);
		Run(0.2f);
		Assert.True(go == null);
		Assert.True(child == null);
	}

	[Fact]
	public void TimedObjectDestructorDetachesChildrenWhenAsked()
	{
		GameObject go = new GameObject("smoke");
		go.SetActive(false);
		Transform child = new GameObject("spark").transform;
		child.parent = go.transform;
		TimedObjectDestructor tod = go.AddComponent<TimedObjectDestructor>();
		tod.timeOut = 2f;
		tod.detachChildren = true;
		go.SetActive(true);
		Run(1.9f);
		Assert.True(go != null);
		Run(0.2f);
		Assert.True(go == null);
		Assert.True(child != null && child.parent == null);
	}

	[Fact]
	public void AnimationSheetStepsTheTextureThroughTheSheet()
	{
		GameObject go = new GameObject("sheet");
		go.AddComponent<MeshRenderer>();
		go.AddComponent<temp_animation_sheet>();
		Run(0.3f);
		// 0.3 s at 16 fps is cell 4: first column of the second row from the top.
		Assert.Equal(new Vector2(0f, 0.5f), go.renderer.material.GetTextureOffset("_MainTex"));
		Assert.Equal(new Vector2(0.25f, 0.25f), go.renderer.material.GetTextureScale("_MainTex"));
	}
}
