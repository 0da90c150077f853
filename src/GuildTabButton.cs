/*
 * A tab button whose highlighted state swaps to the chosen sprite and enlarges the background by
 * CHOSEN_BG_SCALE. SetChosenAndInteractive keeps the collider enabled.
 */
using UnityEngine;

public class GuildTabButton : TabButton
{
    public GuildTabButton()
    {
    }

    public override void SetChosen(bool chosen)
    {
        base.SetChosen(chosen);
    }

    public void SetChosenAndInteractive(bool chosen)
    {
        base.SetChosen(chosen);
        // The collider is enabled after the base call, whatever state the base call left it in.
        buttonCollider.enabled = true;
    }

    public override void SetHightlighted(bool hightlighted)
    {
        background.spriteName = hightlighted ? this.chosen_sprite : this.normal_sprite;
        // The scale is always derived from backgroundScale, so removing the highlight restores the
        // size exactly.
        background.transform.localScale = hightlighted ? this.backgroundScale * GuildTabButton.CHOSEN_BG_SCALE : this.backgroundScale;
    }
}
