/*
 * Turns a left-mouse press and release on the active slider into a previous-page or next-page
 * callback. InitSlider stores the two callbacks and adds the instance once to the static
 * AllSliders list, and SetActive then marks one registered slider as active. On each LateUpdate
 * the active slider records the press position if CheckIfSlideEnabled allows it. On release it
 * measures the drag and picks a callback by the drag's direction along x or y. CheckIfSlideEnabled
 * decides per slider type, using window state or raycasts from the UI camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class Slider : MonoBehaviourExt{

    //Mouse Down and Mouse UP variables
    public SliderType slider_type;

    private Vector3 mouseDownPos;
    private Vector3 mouseUpPos;
  
    public bool mouseDown;
    public float slideDistance;

    //Whem we move mouse up, ActiveSlider is a slider where we have pressed the mouse down, others are inactive
    public bool activeSlider;
    /// <summary>
    /// Shared by every instance; SetActive only changes sliders registered here through InitSlider.
    /// </summary>
    public static List<Slider> AllSliders = new List<Slider>();
    public bool isYslider;

    private Common.VoidDelegate nextPageDelegate;
    private Common.VoidDelegate prevPageDelegate;

    public bool isSliderInited;
    private Common.VoidDelegate slideDelegate;

    public bool JustSlided
    {
        get
        {
            // Distance is in screen pixels and must be strictly above 50: a drag from (100,200) to
            // (130,240) is exactly 50 and changes no page.
            return slideDistance > 50;
        }
    }


    public virtual  void InitSlider(Common.VoidDelegate prev, Common.VoidDelegate next)
    {
        prevPageDelegate = prev;
        nextPageDelegate = next;
        // Calling InitSlider again replaces the callbacks but does not add a duplicate list entry.
        if (!isSliderInited)
        {
            AllSliders.Add(this);
            isSliderInited = true;
        }
    }

    public void SetActive()
    {
        for (int i = 0; i < AllSliders.Count; i++)
        {
            // Every other registered slider is switched off; if this instance was never
            // registered, its own flag is left as it was.
            AllSliders[i].activeSlider = AllSliders[i] == this;
        }
    }


    public enum SliderType
    {
        NONE,
        MAP_SECTOR_SLIDER,
        LOCATION_LEVELS_SLIDER,
        EVOLUTION_SLIDER,
        EVENT_SLIDER,
        ITEM_SELECTION_SHOWER,
        WARLORD_SELECTION_SLIDER,
        MONSTER_INFO_SLIDER,
        MONSTER_CAPTURE_SLIDER,
        MONSTER_COMPARE_SLIDER,
        FRIEND_WARLORD_SLIDER,
        HELP_SLIDER,
        GUILD_BADGES_SLIDER,
       
   }


    void LateUpdate()
    {
        if (!activeSlider)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            if (CheckIfSlideEnabled())
            {
                // mouseDown is set only when the press was allowed, so a release without an
                // allowed press does nothing.
                mouseDown = true;
                mouseDownPos = Input.mousePosition;  
                slideDistance = 0;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (mouseDown)
            {
                mouseDown = false;
                mouseUpPos = Input.mousePosition;

                slideDistance = Vector3.Distance(mouseDownPos, mouseUpPos);
                float xDistance = mouseUpPos.x - mouseDownPos.x;
                float yDistance = mouseUpPos.y - mouseDownPos.y;

                if (JustSlided)
                {
                    if (isYslider)
                    {
                        // Screen y grows upward, so an upward drag goes to the previous page on
                        // vertical sliders, while a rightward drag goes to the next page on
                        // horizontal ones.
                        if (yDistance > 0) slideDelegate = prevPageDelegate;
                        else slideDelegate = nextPageDelegate;
                    }
                    else
                    {
                        if (xDistance > 0) slideDelegate = nextPageDelegate;
                        else slideDelegate = prevPageDelegate;
                    }

                        // Either callback may be null if InitSlider was given null.
                        if (slideDelegate != null) slideDelegate();
                }
           }
        }

    }

    bool CheckIfSlideEnabled()
    {
        switch (slider_type)
        {
            case SliderType.EVOLUTION_SLIDER:
                return WindowScriptCore<EvolveWindow>.instance.CanSlide();
            case SliderType.ITEM_SELECTION_SHOWER:


                return HitItemShowerCollider();


            case SliderType.WARLORD_SELECTION_SLIDER:


                return HitWarlordSlideCollider() && WindowScriptCore<ChooseHeroWindow>.IsInstantiatedAndShown();


            case SliderType.MONSTER_INFO_SLIDER:
                // This type never starts a drag, and types with no case here fall through to true.
                return false;
            case SliderType.FRIEND_WARLORD_SLIDER:
                return WindowScriptCore<FriendWarlordWindow>.instance.SlideEnabled();

            case SliderType.GUILD_BADGES_SLIDER:
                return (this is GuildBadgesSlider) && (this as GuildBadgesSlider).IsCollided();
        }

        return true;
    }



    bool HitItemShowerCollider()
    {
        // A hit counts when the hit object's parent has the same name as this slider's parent.
        string item_shower_name = transform.parent.gameObject.name;

        Camera currentCam = Initializer.UI_camera;
        Vector2 screenPosition = Input.mousePosition;
        Ray ray = currentCam.ScreenPointToRay(screenPosition);
        List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(ray));
        foreach (RaycastHit hit in hits)
        {
            if (hit.transform.parent.name == item_shower_name)
            {
                return true;
            }
    }

        return false;
    }



    bool HitWarlordSlideCollider()
    {
        string selectorName = name;

        Camera currentCam = Initializer.UI_camera;
        Vector2 screenPosition = Input.mousePosition;
        Ray ray = currentCam.ScreenPointToRay(screenPosition);
        List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(ray));
        foreach (RaycastHit hit in hits)
        {
           
            // Here the hit object's grandparent must have the same name as this slider's own
            // GameObject.
            if (hit.transform.parent.parent.name == selectorName)
            {
                return true;
            }
        }
       
        return false;
    }

 
}
