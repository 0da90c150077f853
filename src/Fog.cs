/*
 * Fog layer made of a container and two child sprites. While enabled, the sprites sway endlessly
 * in randomly timed linear legs. Each InformMove queues one leftward step of the container, and
 * steps run strictly one after another until the queue empties. Sprites and container jump back by
 * one tile when they drift more than a tile left or below where they were first found. Disabling
 * stops new sways and steps and drops the queue.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class Fog : MonoBehaviourExt
{
    private static readonly float TILE_SIZE = 96f;

    private Vector3 spriteNormalPosition;
    private Transform _spriteContainer;
    /// <summary>
    /// The first access also records the resting position that wrapping is measured against.
    /// </summary>
    private Transform spriteContainer
    {
        get
        {
            if (_spriteContainer == null)
            {
                _spriteContainer = transform.Find("SpriteContainer");
                spriteNormalPosition = _spriteContainer.localPosition;
            }
            return _spriteContainer;
        }
    }

    private Vector3 sprite1NormalPosition;
    private Transform _sprite1;
    private Transform sprite1
    {
        get
        {
            if (_sprite1 == null)
            {
                _sprite1 = transform.Find("SpriteContainer/Sprite1");
                sprite1NormalPosition = _sprite1.localPosition;
            }
            return _sprite1;
        }
    }

    private Vector3 sprite2NormalPosition;
    private Transform _sprite2;
    private Transform sprite2
    {
        get
        {
            if (_sprite2 == null)
            {
                _sprite2 = transform.Find("SpriteContainer/Sprite2");
                sprite2NormalPosition = _sprite2.localPosition;
            }
            return _sprite2;
        }
    }

    public void InformMove()
    {
        // Moves requested while disabled are dropped rather than queued.
        if (_stopRequired) return;
        _requiredMoveCount++;
        ProduceMove();
    }

    private bool _isMoving;
    private bool _isSwaying;
    private bool _stopRequired;
    private int _requiredMoveCount;

    private void OnEnable()
    {
        _stopRequired = false;
        // If a sway cycle is still pending from before disabling, its scheduled restart resumes
        // swaying instead.
        if (!_isSwaying)
            StartSway();
    }
    private void OnDisable()
    {
        _stopRequired = true;
        _requiredMoveCount = 0;
    }

    private void StartSway()
    {
        if (_isSwaying || _stopRequired) return;
        _isSwaying = true;

        HOTween.Kill(sprite1);
        HOTween.Kill(sprite2);

        float duration = 4.2f;
        // Each first leg lasts between a quarter and three quarters of the 4.2-second cycle (1.05
        // to 3.15 s). The second leg takes the rest.
        float s1firstTime = duration * Random.value * 0.5f + duration / 4;
        float s2firstTime = duration * Random.value * 0.5f + duration / 4;

        float s1SecondTime = duration - s1firstTime;
        float s2SecondTime = duration - s2firstTime;

        // Between 0.15 and 0.35 of a tile. At 0.25, sprite2 travels 24 units per leg and 48 per
        // cycle, while sprite1 moves half that in x and a quarter in y.
        float shiftValue = Random.value / 5 + 0.15f;

        if (sprite1.localPosition.x < sprite1NormalPosition.x - TILE_SIZE)
            sprite1.localPosition += new Vector3(TILE_SIZE, 0, 0);
        if (sprite1.localPosition.y < sprite1NormalPosition.y - TILE_SIZE)
            sprite1.localPosition += new Vector3(0, TILE_SIZE, 0);
        if (sprite2.localPosition.x < sprite2NormalPosition.x - TILE_SIZE)
            sprite2.localPosition += new Vector3(TILE_SIZE, 0, 0);

        Common.VoidDelegate delayStartSway = () =>
        {
            _isSwaying = false;
            StartSway();
        };

        TweenDelegate.TweenCallback s1Fraction2 = () =>
        {
            // Reads localPosition when the first leg ends, so the second leg continues the same
            // distance further.
            HOTween.To(sprite1, s1SecondTime, new TweenParms().Prop("localPosition", sprite1.localPosition - new Vector3(TILE_SIZE * shiftValue / 2, TILE_SIZE * shiftValue / 4, 0)).Ease(EaseType.Linear));
        };

        TweenDelegate.TweenCallback s2Fraction2 = () =>
        {
            HOTween.To(sprite2, s2SecondTime, new TweenParms().Prop("localPosition", sprite2.localPosition - new Vector3(TILE_SIZE * shiftValue, 0, 0)).Ease(EaseType.Linear));
        };

        // The restart runs just after both legs end. StartSway then returns early if the fog has
        // been disabled.
        Initializer.WaitForProcedure(duration + .1f, delayStartSway);
        HOTween.To(sprite1, s1firstTime, new TweenParms().Prop("localPosition", sprite1.localPosition - new Vector3(TILE_SIZE * shiftValue / 2, TILE_SIZE * shiftValue / 4, 0)).OnComplete(s1Fraction2).Ease(EaseType.Linear));
        HOTween.To(sprite2, s2firstTime, new TweenParms().Prop("localPosition", sprite2.localPosition - new Vector3(TILE_SIZE * shiftValue, 0, 0)).OnComplete(s2Fraction2).Ease(EaseType.Linear));
    }

    private void ProduceMove()
    {
        if (_isMoving || _stopRequired) return;
        _isMoving = true;
        // Suppose three calls arrive, the first starting a step and two coming mid-step. The count
        // goes 1, 0, 1, 2, and each MoveEnds starts another step until it reaches 0, giving three
        // steps.
        _requiredMoveCount--;

        Common.VoidDelegate onMoveComplete = () =>
            {
                // After each 49.5-unit step, the container jumps right by a tile once it is more
                // than 96 units left of its rest position.
                if (spriteContainer.transform.localPosition.x < spriteNormalPosition.x - TILE_SIZE)
                    spriteContainer.transform.localPosition += new Vector3(TILE_SIZE, 0, 0);
                MoveEnds();
            };
        MyUtil.TweenShiftTransform(spriteContainer, 0.21f, new Vector3(-49.5f, 0, 0), onMoveComplete, EaseType.Linear, 0);
    }

    private void MoveEnds()
    {
        _isMoving = false;
        if (_requiredMoveCount > 0)
            ProduceMove();
    }
}
