/*
 * Holds the summon tab buttons and numbers them 1, 2, 3 and so on in list order on Start. It
 * forwards chosen, enabled, active and offer-label updates to every button in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class SummonButtonsController : MonoBehaviour
{
    public List<SummonTabButton> SummonButtons;

    public static int lastSummonWindowType = 1;

    void Start()
    {
        for (int i = 0; i < SummonButtons.Count; i++)
        {
            // Type numbers start at 1, so the first button in the list is type 1. SetChosen
            // matches against these numbers.
            SummonButtons[i].Init(i + 1);
        }
    }

    public void SetChosen(bool chosen, int button_number)
    {
        foreach (SummonTabButton summonButton in SummonButtons)
        {
            // Only a button whose type equals button_number can be chosen. Passing chosen as false
            // clears every button.
            summonButton.SetChosen(chosen && button_number == summonButton.summon_window_type);
        }
    }

    public void SetSummonButtonsEnabled(bool _enabled)
    {
        foreach (SummonTabButton summonButton in SummonButtons)
        {
            summonButton.SetEnabled(_enabled);
        }
    }

    public void SetButtonsActive(bool _active)
    {
        foreach (SummonTabButton summonButton in SummonButtons)
        {
            summonButton.gameObject.SetActive(_active);
        }
    }

    public void ReconfigureOffersLabels()
    {
        foreach (var summonButton in SummonButtons)
        {
            summonButton.ReconfigureOffersLabel();
        }
    }
}
