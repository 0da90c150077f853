using UnityEngine;

/// <summary>
/// Drags the map camera sideways (with a slide after release), kept between the map's bounds
/// (MapManager's TopLeftPoint and BottomRightPoint); arrows show where more map lies.
/// </summary>
public class MapCameraDrag : MonoBehaviourExt
{
    public const float BOUNDS_OFFSET = 50f;
    const float SLIDE_DAMPING = 0.95f;

    bool mouseDown;
    float prevX;
    float delta;

    static Transform Camera { get { return Initializer.Map_Camera.transform; } }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) && WindowManager.instance.openedCount == 1)
        {
            mouseDown = true;
            prevX = Input.mousePosition.x;
            delta = 0f;
        }
        else if (Input.GetMouseButtonUp(0))
            mouseDown = false;
        if (mouseDown)
        {
            // dragging right shows what lies left
            delta = (prevX - Input.mousePosition.x) * Initializer.instance.GetWorldWidth() / Screen.width;
            prevX = Input.mousePosition.x;
        }
        else
            delta *= SLIDE_DAMPING;
        if (Mathf.Abs(delta) > 0.01f)
            MoveToPosition(Camera.position.x + delta);
    }

    public void setDeltaToZero()
    {
        delta = 0f;
        mouseDown = false;
    }

    /// <summary>
    /// Puts the camera at x, clamped so the screen stays within the bounds.
    /// </summary>
    public void MoveToPosition(float x)
    {
        float half = Initializer.instance.GetWorldWidth() / 2f;
        float left = MapManager.instance.top_left_point.position.x + half;
        float right = MapManager.instance.bottom_right_point.position.x - half;
        Vector3 pos = Camera.position;
        pos.x = right < left ? (left + right) / 2f : Mathf.Clamp(x, left, right);
        Camera.position = pos;
        updateArrows();
    }

    public void updateArrows()
    {
        float half = Initializer.instance.GetWorldWidth() / 2f;
        float x = Camera.position.x;
        Transform map = WindowScriptCore<MapWindow>.instance.transform;
        map.Find("LeftArrow").gameObject.SetActive(x - half > MapManager.instance.top_left_point.position.x + 1f);
        map.Find("RightArrow").gameObject.SetActive(x + half < MapManager.instance.bottom_right_point.position.x - 1f);
    }
}
