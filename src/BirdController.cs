using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The map's living decor: birds (and clouds, where allowed) fly across it now and then while
/// the map is unlocked; the small decors are shuffled on each show.
/// </summary>
public class BirdController : MonoBehaviour
{
    const float FLIGHT_TIME = 8f;
    const float FLIGHT_WIDTH = 1600f;
    const float MIN_PAUSE = 3f;
    const float MAX_PAUSE = 10f;

    bool locked = true;
    bool cloudsEnabled = true;
    float nextFlight;

    public void SetLocked(bool value)
    {
        locked = value;
        nextFlight = Time.time + Random.Range(MIN_PAUSE, MAX_PAUSE);
    }

    public void CloudFlightsState(bool enabled)
    {
        cloudsEnabled = enabled;
        if (!enabled)
            Stop(transform.Find("Clouds"));
    }

    public void StopAllFlights()
    {
        Stop(transform.Find("Birds"));
        Stop(transform.Find("Clouds"));
    }

    static void Stop(Transform group)
    {
        foreach (Transform flyer in group)
        {
            HOTween.Kill(flyer);
            flyer.gameObject.SetActive(false);
        }
    }

    public void RandomizeDecors()
    {
        foreach (Transform decor in transform.Find("Decors"))
            decor.gameObject.SetActive(Random.value < 0.5f);
    }

    void Update()
    {
        if (locked || Time.time < nextFlight)
            return;
        nextFlight = Time.time + FLIGHT_TIME + Random.Range(MIN_PAUSE, MAX_PAUSE);
        Fly(transform.Find("Birds"));
        if (cloudsEnabled)
            Fly(transform.Find("Clouds"));
    }

    /// <summary>
    /// One idle member of the group crosses the map from left to right at a random height.
    /// </summary>
    static void Fly(Transform group)
    {
        foreach (Transform flyer in group)
        {
            if (flyer.gameObject.activeSelf)
                continue;
            float y = Random.Range(-300f, 300f);
            flyer.localPosition = new Vector3(-FLIGHT_WIDTH / 2, y, flyer.localPosition.z);
            flyer.gameObject.SetActive(true);
            HOTween.To(flyer, FLIGHT_TIME, new TweenParms().Prop("localPosition", new Vector3(FLIGHT_WIDTH / 2, y, flyer.localPosition.z))
                .OnComplete(delegate { flyer.gameObject.SetActive(false); }));
            return;
        }
    }
}
