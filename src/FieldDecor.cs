/*
 * Decoration on a field tile. Once InitPlace gives it its tile coordinates, it can tint its
 * "alpha_" child widgets and set its depth from the row. It also lowers their alpha while a unit,
 * a visible enemy or a field item stands on that tile. RecountFade depends on the coordinates
 * stored by InitPlace.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class FieldDecor : MonoBehaviourExt
{
    public bool shouldAlphaFaded;
    public bool shouldPaint;
    public float activeAlpha = 1f;
    public float fadedAlpha = 0.7f;

    private List<UIWidget> _alphaWidgets;

    public bool shouldZRepositioning;
    private Vector2 _place;

    /// <summary>
    /// Built once from direct children whose names start with "alpha_" and that carry a UIWidget.
    /// Children added later are not picked up.
    /// </summary>
    public List<UIWidget> alphaWidgets
    {
        get
        {
            if (_alphaWidgets == null)
            {
                _alphaWidgets = new List<UIWidget>();
                for (int i = 0; i < transform.childCount; i++)
                    if (transform.GetChild(i).name.StartsWith("alpha_")
                        && transform.GetChild(i).GetComponent<UIWidget>() != null)
                        _alphaWidgets.Add(transform.GetChild(i).GetComponent<UIWidget>());
            }
            return _alphaWidgets;
        }
    }

    private const float GLOBAL_Z_SHIFT = 18.995f;

    public void InitPlace(Vector2 place)
    {
        _place = place;
        if (shouldPaint)
            foreach (var alphaWidget in alphaWidgets)
            {
                alphaWidget.color = UserDataStorage.currentLevel.tempTileTint;
            }
        if (shouldZRepositioning)
            transform.position = new Vector3(transform.position.x, transform.position.y, GLOBAL_Z_SHIFT - place.y * 0.01f);
        RecountFade();
    }

    public void RecountFade()
    {
        if (shouldAlphaFaded)
        {
            bool isUnitOnTile = FieldUtils.UnitOnTile(_place) != null;
            // Enemies still playing their appear effect don't count. The item found by Find
            // converts to true when present and false when none matches.
            bool isEnemyOnTile = FieldUtils.EnemyOnTile(_place) != null && !FieldUtils.EnemyOnTile(_place).hasAppearEffect;
            bool isItemOnTile = FieldCreator.instance.FieldItems.Find(x => x.Coords == _place);
            var a = (isUnitOnTile || isEnemyOnTile || isItemOnTile) ? fadedAlpha : activeAlpha;
            foreach (var alphaWidget in alphaWidgets)
            {
                alphaWidget.alpha = a;
            }
        }
    }

}
