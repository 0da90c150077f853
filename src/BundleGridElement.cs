/*
 * Holds the parts of one bundle reward cell that BundleElement fills in.
 */
using UnityEngine;

public class BundleGridElement : MonoBehaviour {
	public UISprite image;
	public UILabel label;
	public UILabel countLabel;
	public Monster monster;
	public UILabel monsterGrade;
	public UISprite inborn;
}
