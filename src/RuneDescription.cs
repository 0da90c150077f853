/*
 * Holding a press on this object for longer than COUNTDOWN_TIME shows its rune title and
 * description at its position.
 */
using UnityEngine;

public class RuneDescription : MonoBehaviourExt {
	public static readonly float COUNTDOWN_TIME = 0.2f;
	public string RuneTitle;
	public string RuneDescr;
	public float time;
	public bool countTime;

	void OnPress(bool isDown) {
		if (isDown) 
		{
			// A disabled component ignores the press, but a release still hides the description.
			if(enabled == false) return;
			countTime = true;
			time = 0f;
		}
		else 
		{
			countTime = false;
			time = 0f;
			DescriptionListener.instance.HideRuneDescription();
		}
	}
	
	void Update()
	{
		if(countTime)
		{
			time += Time.deltaTime;
			if(time > COUNTDOWN_TIME)
			{
				countTime = false;
				DescriptionListener.instance.ShowRuneDescription(RuneTitle, RuneDescr, transform.position);
						
			}
		}
	}

	public override void OnDestroy ()
	{
		DescriptionListener.instance.HideRuneDescription();
	}
}
