/*
 * A set reward dropped on the battlefield. The factory registers it among the field items and
 * plays a short jump. It is hit-tested against its "Back" sprite. When collected, it flies as a
 * reward effect to the reward-chest position, then adds its set to the collection window and
 * destroys itself. Two separate flags let the animated path and the collect step each run only
 * once.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class DroppedSet : FieldItem
{
    public SetData collectedSet;
    private bool collected;
    /// <summary>
    /// Jump offsets: the item starts displaced by POS_1, moves to its spawn position plus POS_2,
    /// then settles back on the spawn position.
    /// </summary>
    private Vector3 POS_1 = new Vector3(-10,-30,0);
    private Vector3 POS_2 = new Vector3(-5,30,-10);

    public bool alreadyCollected;

    /// <summary>
    /// Looked up lazily from the child named "Back" and cached.
    /// </summary>
    public UISprite Picture
    {
        get
        {
            if (_Picture == null)
                _Picture = transform.Find("Back").GetComponent<UISprite>();
            return _Picture;
        }
    }
    private UISprite _Picture;

    public static DroppedSet CreateDroppedSet(Transform ch_parent, Vector3 chest_coords, Vector2 tile_coords, SetData setData)
    {
        var item = PrefabCreator.CreateDroppedSet(ch_parent, chest_coords, tile_coords, setData);
        FieldCreator.instance.FieldItems.Add(item);
        item.ShowJump();
        return item;
    }

    public override void Collect()
    {
        // The flag keeps the set from being added to the collection window twice if Collect is
        // reached again.
        if (collected) return;
        collected = true;
        CollectInfoWindow.AddSet(collectedSet);
        base.Collect();
    }
    public override void AnimateAndCollect(float delaytime = 0)
    {
        if (alreadyCollected || transform == null || this == null) return;
        alreadyCollected = true;

        // Hidden at once, so only the reward effect is visible until completion destroys the
        // object.
        gameObject.SetActive(false);

        var targetPos = transform.position;
        var backpackPos = BattlefieldWindow.RewardChestsPos;
        // Both endpoints get the chest depth minus 5.
        targetPos.z = backpackPos.z = BattlefieldWindow.RewardChestsPos.z - 5;
        Common.VoidDelegate OnComplete = () =>
            {
                Collect();

                BattlefieldWindow.UpdateRewardCount();

                if (this != null && gameObject != null)
                    Destroy(gameObject);
            };

        RewardEffect.CreateRewardEffect(
            BattlefieldWindow.instance.transform.root, targetPos,
            backpackPos, OnComplete, RewardEffect.Effect_Type.RECIPE);
    }

    public override bool Collided(Vector3 pos)
    {
        // Axis-aligned box centred on the sprite, using its local scale as width and height. A
        // sprite at x 100 with scale 40 accepts x from 80 to 120, edges included.
        if (Picture.transform.position.x - Picture.transform.localScale.x / 2 <= pos.x)
            if (Picture.transform.position.x + Picture.transform.localScale.x / 2 >= pos.x)
                if (Picture.transform.position.y - Picture.transform.localScale.y / 2 <= pos.y)
                    if (Picture.transform.position.y + Picture.transform.localScale.y / 2 >= pos.y)
                        return true;
        return false;
    }
    public override bool AvailableForCollecting(bool firstTimeCheck = true)
    {
        return true;
    }

    private void ShowJump()
    {
        var endPos = transform.localPosition + POS_2;
        var stPos = transform.localPosition;
        transform.localPosition = transform.localPosition + POS_1;
        TweenDelegate.TweenCallback OnComplete = () =>
            {
                // Stops the outward tween before returning the item to its spawn position over
                // another 0.2 seconds.
                HOTween.Kill(transform);
                HOTween.To(transform, 0.2f, new TweenParms().Prop("localPosition", stPos).Ease(EaseType.EaseInCubic));
            };

        HOTween.To(transform, 0.2f, new TweenParms().Prop("localPosition", endPos).Ease(EaseType.EaseOutCubic).OnComplete(OnComplete));
    }
}
