/*
 * Switches an item frame between a basic frame with background and left and right rarity frames,
 * and chooses the rarity frame. Item rarities use their integer value as the sprite frame.
 * Artifact rarities are shifted by one, so artifact rarity 0 uses frame 1.
 */
using SOLNOZO.Model;
using UnityEngine;

public class ItemFrameBehaviour : MonoBehaviour 
{
	public PackedSprite basicFrame;
	public PackedSprite betterFrameLeft;
	public PackedSprite betterFrameRight;
	
	public PackedSprite background;
	
	public void setFrameType( Item.Rarity rarity ){
		betterFrameLeft.SetFrame(0, (int)( rarity ) );
		betterFrameRight.SetFrame(0, (int)( rarity ) );
	}

    public void SetFrameType(Artifact.Rarity rarity)
    {
        betterFrameLeft.SetFrame(0, (((int)(rarity)) + 1)  );
        betterFrameRight.SetFrame(0, (((int)(rarity)) + 1) );
    }
	
	public void HideFrame(){
		betterFrameLeft.gameObject.SetActive( false );
		betterFrameRight.gameObject.SetActive( false );
		basicFrame.gameObject.SetActive( true );
		background.gameObject.SetActive( true );
	}

	public void ShowFrame(){
		betterFrameLeft.gameObject.SetActive( true );
		betterFrameRight.gameObject.SetActive( true );
		basicFrame.gameObject.SetActive( false );
		background.gameObject.SetActive( false );
	}
}
