using UnityEngine;

/// <summary>
/// A captured monster lying on the field as a ball until the army collects it; collecting puts
/// the monster in the capture window's list, to be captured there after the level.
/// </summary>
public class CapturedMonsterItem : FieldItem
{
	public MonsterData captData;
	public Vector2 initialCoords;

	public static CapturedMonsterItem CreateCaptureItem(Transform parent, Vector3 localPosition, MonsterData data, Vector2 coords, Vector2 initialCoords)
	{
		GameObject obj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/CapturedMonsterItem"));
		obj.transform.parent = parent;
		obj.transform.localPosition = localPosition;
		CapturedMonsterItem item = obj.GetComponent<CapturedMonsterItem>();
		item.captData = data;
		item.Coords = coords;
		item.initialCoords = initialCoords;
		FieldCreator.instance.FieldItems.Add(item);
		return item;
	}

	public override bool IsDraggable(bool showRejection = true)
	{
		return captData.isCaptureDraggingAllowed;
	}

	public override bool AvailableForCollecting(bool firstTimeCheck = true)
	{
		return captData.isCaptureCollectingAllowed;
	}

	public override void AnimateAndCollect(float delaytime = 0)
	{
		if (collecting)
			return;
		collecting = true;
		Collect();
	}

	public override void Collect()
	{
		CaptureInfoWindow.AddCaptureItem(captData, initialCoords);
		BattlefieldWindow.UpdateCapturedCount();
		base.Collect();
		Destroy(gameObject);
	}
}
