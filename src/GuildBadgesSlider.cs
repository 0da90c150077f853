/*
 * Shows a carousel of guild badges with three in view: a full-size badge in the centre and a
 * smaller one on each side, BADGE_SHIFT apart. Each badge prefab is instantiated once into an
 * inactive pool parent. Showing a badge only reparents it between the pool and BadgesContainer.
 * curBadgePosition is the list index of the centre badge. ShowBadgeOnPosition jumps to an index at
 * once, while the arrow buttons call SlideBadges to tween one step.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween;

public class GuildBadgesSlider : Slider
{
		private Dictionary<string, GameObject> BadgesNamesDict;
		private List<GameObject> BadgesList;

		public UIImageButton LeftArrow;
		public UIImageButton RightArrow;

		public Transform BadgesPoolParent;
		public Transform BadgesContainer;

		/// <summary>
		/// Index of the centre badge in BadgesList; the side badges are the entries one below and
		/// one above it, reduced with IntMod against the list size.
		/// </summary>
		private int curBadgePosition;

		private static float TWEEN_TIME = 0.27f;
		private static float BADGE_SHIFT = 175;
		private static Vector3 CENTER_BADGE_POS = new Vector3 (0, 0, -1);
		private static Vector3 SMALL_BADGE_SCALE = new Vector3 (0.7f, 0.7f, 1);
		private static Vector3 CENTER_BADGE_SCALE = new Vector3 (1f, 1f, 1);

		/// <summary>
		/// Set by InitSlider so that Start and the show methods, whichever runs first, load the
		/// prefabs only once.
		/// </summary>
		private bool inited;

		/// <summary>
		/// Casts a ray from the UI camera through the mouse and returns true when any hit has this
		/// game object's name, so another object with the same name also counts.
		/// </summary>
		public bool IsCollided ()
		{
				var pos = Initializer.UI_camera;
				Vector2 mouse_pos = Input.mousePosition;
				var ray = pos.ScreenPointToRay (mouse_pos);
				List<RaycastHit> hits = new List<RaycastHit> (Physics.RaycastAll (ray));
				foreach (var hit in hits) {

						if (hit.transform.name == this.gameObject.name) {
								return true;
						}

				}
				return false;
		}

		void Start ()
		{
				ButtonEventListener.AddFunctionToButton (LeftArrow.gameObject, OnLeftArrowClick);
				ButtonEventListener.AddFunctionToButton (RightArrow.gameObject, OnRightArrowClick);
				slider_type = SliderType.GUILD_BADGES_SLIDER;
				// A show call may already have initialized the slider; running InitSlider again
				// would instantiate a second set of badges and make Dictionary.Add throw on the
				// repeated names.
				if (!inited) {
						this.InitSlider (OnRightArrowClick, OnLeftArrowClick);
				}
		}

		public override void InitSlider (Common.VoidDelegate prev, Common.VoidDelegate next)
		{
				base.InitSlider (prev, next);
				this.LoadAllPrefabs ();
				inited = true;
		}

		private void LoadAllPrefabs ()
		{
				var prefabs = GuilDBadgesLoader.GetAllBadgesPrefabs ();
				BadgesList = new List<GameObject> ();
				BadgesNamesDict = new Dictionary<string, GameObject> ();
				BadgesPoolParent.gameObject.SetActive (false);
				for (int i = 0; i < prefabs.Count; i++) {

						GameObject prefab = (GameObject)GameObject.Instantiate (prefabs [i], Vector3.zero, Quaternion.identity);
						prefab.transform.parent = BadgesPoolParent;
						prefab.name = prefabs [i].name;
						BadgesList.Add (prefab);
						// Two prefabs with the same name make Dictionary.Add throw an
						// ArgumentException.
						BadgesNamesDict.Add (prefab.name, prefab);
				}
		}

		public string GetCurrentBadgeName ()
		{
				int position = curBadgePosition.IntMod (BadgesList.Count);
				var prefab = BadgesList [position];
				return prefab.name;
		}

		public void ShowBadgeByName (string badge_name)
		{
				if (!inited) {
						this.InitSlider (OnRightArrowClick, OnLeftArrowClick);
				}
				this.SetActive ();
				GameObject prefab = null;
				int position = -1;
				// An unknown name falls back to list index 1 instead of failing.
				bool isFound = BadgesNamesDict.TryGetValue (badge_name, out prefab);
				if (isFound) {
						position = BadgesList.IndexOf (prefab);
				} else {
						position = 1;
				}
				ShowBadgeOnPosition (position);

		}

		public void ShowBadgeOnPosition (int position)
		{
				if (!inited) {
						this.InitSlider (OnRightArrowClick, OnLeftArrowClick);
				}
				this.SetActive ();
				int oldPos, curPos, nextPos;
				oldPos = (curBadgePosition - 1).IntMod (BadgesList.Count);
				curPos = (curBadgePosition).IntMod (BadgesList.Count);
				nextPos = (curBadgePosition + 1).IntMod (BadgesList.Count);

				GameObject oldBadgePrefab = BadgesList [oldPos];
				GameObject badgePrefab = BadgesList [curPos];
				GameObject nextBadgePrefab = BadgesList [nextPos];
				// The badges around the old centre go back to the pool first; any that also
				// surround the new centre are pulled out again below.
				AddBadgeToPool (oldBadgePrefab);
				AddBadgeToPool (badgePrefab);
				AddBadgeToPool (nextBadgePrefab);

				oldPos = (position - 1).IntMod (BadgesList.Count);
				curPos = (position).IntMod (BadgesList.Count);
				nextPos = (position + 1).IntMod (BadgesList.Count);

				oldBadgePrefab = BadgesList [oldPos];
				badgePrefab = BadgesList [curPos];
				nextBadgePrefab = BadgesList [nextPos];
				// GetBadgeFromPool zeroes the panel alpha, so alpha is set back to 1 further down
				// to show these badges without a fade.
				this.GetBadgeFromPool (oldBadgePrefab);
				this.GetBadgeFromPool (badgePrefab);
				this.GetBadgeFromPool (nextBadgePrefab);

				oldBadgePrefab.transform.localPosition = CENTER_BADGE_POS - new Vector3 (BADGE_SHIFT, 0, 0);
				badgePrefab.transform.localPosition = CENTER_BADGE_POS;
				nextBadgePrefab.transform.localPosition = CENTER_BADGE_POS + new Vector3 (BADGE_SHIFT, 0, 0);

				oldBadgePrefab.transform.localScale = SMALL_BADGE_SCALE;
				badgePrefab.transform.localScale = CENTER_BADGE_SCALE;
				nextBadgePrefab.transform.localScale = SMALL_BADGE_SCALE;

				oldBadgePrefab.GetComponent<UIPanel> ().alpha = 1;
				badgePrefab.GetComponent<UIPanel> ().alpha = 1;
				nextBadgePrefab.GetComponent<UIPanel> ().alpha = 1;
				curBadgePosition = curPos;
		}

		/// <summary>
		/// True while a slide tween runs; further slide requests are dropped until the delayed
		/// callback clears it.
		/// </summary>
		bool sliding;

		/// <summary>
		/// Shift 1 brings the right badge to the centre and -1 the left one. With five badges,
		/// centre 2 and shift 1: badge 1 slides to x -262.5 and fades, badge 2 shrinks to -175,
		/// badge 3 grows at 0, and badge 4, taken from the pool at 262.5, slides to 175 and fades
		/// in.
		/// </summary>
		public void SlideBadges (int shift)
		{
				if (sliding) {
						return;
				}
				sliding = true;
				int olderBadgePos, prevBadgePos, currBagePos, nextBadgePos;
				olderBadgePos = (curBadgePosition - shift).IntMod (BadgesList.Count);
				prevBadgePos = (curBadgePosition).IntMod (BadgesList.Count);
				currBagePos = (curBadgePosition + shift).IntMod (BadgesList.Count);
				nextBadgePos = (curBadgePosition + 2 * shift).IntMod (BadgesList.Count);
				GameObject prevBadge = BadgesList [olderBadgePos];
				GameObject oldBadgePrefab = BadgesList [prevBadgePos];
				GameObject badgePrefab = BadgesList [currBagePos];
				GameObject nextBadgePrefab = BadgesList [nextBadgePos];

				// Runs after TWEEN_TIME to unlock sliding and park the badge that left the view.
				Common.VoidDelegate OnElementSlided = () => {
						sliding = false;
						AddBadgeToPool (prevBadge);
				};

				GetBadgeFromPool (nextBadgePrefab);
				nextBadgePrefab.transform.localScale = SMALL_BADGE_SCALE;
				nextBadgePrefab.transform.localPosition = CENTER_BADGE_POS + new Vector3 (shift * BADGE_SHIFT * 1.5f, 0, 0);

				var shiftVector = new Vector3 (-shift * BADGE_SHIFT, 0, 0);
				HOTween.To (prevBadge.transform, TWEEN_TIME, new TweenParms ().Prop ("localPosition", CENTER_BADGE_POS + 1.5f * shiftVector));
				HOTween.To (oldBadgePrefab.transform, TWEEN_TIME, new TweenParms ().Prop ("localPosition", CENTER_BADGE_POS + shiftVector).Prop ("localScale", SMALL_BADGE_SCALE));
				HOTween.To (badgePrefab.transform, TWEEN_TIME, new TweenParms ().Prop ("localPosition", CENTER_BADGE_POS).Prop ("localScale", CENTER_BADGE_SCALE));
				HOTween.To (nextBadgePrefab.transform, TWEEN_TIME, new TweenParms ().Prop ("localPosition", CENTER_BADGE_POS - shiftVector));

				HOTween.To (prevBadge.GetComponent<UIPanel> (), TWEEN_TIME / 2f, new TweenParms ().Prop ("alpha", 0));
				HOTween.To (nextBadgePrefab.GetComponent<UIPanel> (), TWEEN_TIME / 2f, new TweenParms ().Prop ("alpha", 1));
				Initializer.WaitForProcedure (TWEEN_TIME, OnElementSlided);
				// Set before the tween ends, so GetCurrentBadgeName already returns the new
				// centre.
				curBadgePosition = currBagePos;
		}

		private void ShowNextBadge ()
		{
				SlideBadges (1);
		}

		private void ShowPrevBadge ()
		{
				SlideBadges (-1);
		}

		private void AddBadgeToPool (GameObject badge)
		{
				badge.transform.parent = BadgesPoolParent;
		}

		private void GetBadgeFromPool (GameObject badge)
		{
				badge.transform.parent = BadgesContainer;
				badge.GetComponent<UIPanel> ().alpha = 0;
		}

		private void OnLeftArrowClick ()
		{
				ShowPrevBadge ();
		}

		private void OnRightArrowClick ()
		{
				ShowNextBadge ();
		}

}
