/*
 * Opens the guild shop, passing null, when this object is clicked.
 */
using UnityEngine;

public class StatueGuildButton : MonoBehaviour
{
    void Start()
    {
        ButtonEventListener.AddFunctionToButton(gameObject, OnImageClick);
    }

    void OnImageClick()
    {
        GuildShopWindow.ShowShop(null);
    }
}
