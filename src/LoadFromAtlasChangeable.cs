using UnityEngine;

/// <summary>
/// Shows a big picture on its object's sprite, loading the picture's atlas.
/// </summary>
public class LoadFromAtlasChangeable : MonoBehaviour
{
	public void setPictureName(string picture)
	{
		UISprite sprite = GetComponent<UISprite>();
		sprite.atlas = NewAtlasHandler.CheckForPictureAndLoadAtlas(picture);
		sprite.spriteName = picture;
	}
}
