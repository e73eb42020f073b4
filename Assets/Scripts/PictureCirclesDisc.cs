/*
 * Passes its pieces to PictureCirclesPiece.AttachToParent with itself as the parent; AttachPieces
 * skips empty entries, and AttachPiece expects a non-null piece.
 */
using CodeStage.Tools.Unity;


public class PictureCirclesDisc : MonoBehaviourAugmented {

	public PictureCirclesPiece[] pieces = new PictureCirclesPiece[ 4 ];


	#region methods
	internal void AttachPieces() {
		for( int i = 0; i < pieces.Length; i++ ) {
			PictureCirclesPiece piece = pieces[ i ];
			if( piece != null ) {
				piece.AttachToParent( this );
			}
		}
	}

	internal void AttachPiece( PictureCirclesPiece piece ) {
		piece.AttachToParent( this );
	}

	#endregion
}
