/*
 * Parents the piece under a disc's transform so it follows the disc.
 */
using CodeStage.Tools.Unity;

public class PictureCirclesPiece : MonoBehaviourAugmented {

	public void AttachToParent( PictureCirclesDisc disc ) {
		CachedTransform.parent = disc.CachedTransform;
	}
}
