/*
 * Runs one side-map button: Init stores the order and the two callbacks, sets the picture, lock
 * and click handler, and then calls Refresh, which runs refreshAction and then updateAction.
 * Update runs updateAction again at most once per second and, while blinking is on, pulses the
 * background's alpha. The callbacks receive the button itself and change it through the Set*
 * methods, which look up the named children on each call.
 */
using UnityEngine;

/// <summary>
/// A button at the side of the map: picture, label, a badge ("pimp") with a number, a lock, an
/// arrow and a blinking back. Its actions redraw it: refreshAction on every refresh, updateAction
/// also once a second.
/// </summary>
public class MapSideButton : MonoBehaviour
{
    public delegate void MapButtonAction(MapSideButton self);

    public int order;
    public MapButtonAction refreshAction;
    public MapButtonAction updateAction;
    /// <summary>
    /// Time.time at which updateAction may run again. It starts at 0, so the first Update after
    /// Init runs it straight away.
    /// </summary>
    float nextUpdate;
    bool blinking;

    /// <summary>
    /// These children are looked up by name on every access, and a missing child makes the
    /// GetComponent call throw.
    /// </summary>
    UISprite Picture { get { return transform.Find("Picture").GetComponent<UISprite>(); } }
    UILabel Label { get { return transform.Find("Label").GetComponent<UILabel>(); } }
    UISprite BG { get { return transform.Find("BG").GetComponent<UISprite>(); } }

    public void Init(int _order, string sprite, MapButtonAction refresh, MapButtonAction update, Common.VoidDelegate onClick, bool locked)
    {
        order = _order;
        refreshAction = refresh;
        updateAction = update;
        SetPicture(sprite);
        SetLockEnabled(locked);
        ButtonEventListener.AddFunctionToButton(gameObject, onClick);
        Refresh();
    }

    public void Refresh()
    {
        if (refreshAction != null)
            refreshAction(this);
        if (updateAction != null)
            updateAction(this);
    }

    void Update()
    {
        // Alpha is |t mod 1 − 0.5| + 0.5: it is 1 at each whole second and 0.5 at each half
        // second. For example, at t = 3.25 it is 0.75.
        if (blinking)
            BG.alpha = 0.5f + Mathf.Abs(Time.time % 1f - 0.5f);
        // Without an updateAction only the blinking runs. The time gate means the callback runs at
        // most once per frame and about once a second.
        if (updateAction == null || Time.time < nextUpdate)
            return;
        nextUpdate = Time.time + 1f;
        updateAction(this);
    }

    public void SetLabel(string text)
    {
        Label.text = text;
    }

    public void SetPicture(string sprite, bool pixelPerfect = false)
    {
        Picture.spriteName = sprite;
        if (pixelPerfect)
            Picture.MakePixelPerfect();
    }

    public void SetPimpEnabled(bool enabled, string text)
    {
        // The badge label is written even when the badge is being hidden, so it already holds the
        // text when the badge is shown again.
        transform.Find("Pimp").gameObject.SetActive(enabled);
        transform.Find("Pimp/Label").GetComponent<UILabel>().text = text;
    }

    public void SetLockEnabled(bool enabled)
    {
        transform.Find("Lock").gameObject.SetActive(enabled);
    }

    public void SetArrowEnabled(bool enabled)
    {
        transform.Find("Arrow").gameObject.SetActive(enabled);
    }

    public void SetBGBlinking(bool blinking)
    {
        this.blinking = blinking;
        // Alpha goes back to 1 on every call, so switching blinking off leaves the background
        // fully opaque instead of stuck mid-pulse.
        BG.alpha = 1f;
    }
}
