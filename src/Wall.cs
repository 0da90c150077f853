/*
 * Wall field item that looks up its WallSuit child sprite on first access and caches it.
 */
using UnityEngine;

	public class Wall: FieldItem
	{
		private UISprite _suit;
		
		public UISprite suit {
			get {
				if(_suit == null)
					_suit = transform.Find ("WallSuit").GetComponent<UISprite>();
				return _suit;
			}
		}
	
	}
