/*
 * Builds the horizontal strip of guild-castle building cards and scrolls it to a chosen one.
 * InitializeBuildings destroys any previous cards and creates one per current tower. It sizes the
 * drag collider to the count, then calls MoveToBoost. The card prefab is loaded once into a static
 * field, and the UpgradeItems parent is found lazily by child name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildCastleBuildingsController : MonoBehaviourExt
{
	private static GameObject _CastleBuildItem;

	private GameObject _UpgradeItems;

	public BoxCollider boxColider;

	public UIDraggablePanel DragPanel;

	public List<GuildCastleBuildingItem> curBuildings;

	public GuildCastleBuildingsController()
	{
	}

	/// <summary>
	/// -1 means "don't scroll". 0 picks the first card by list position. Any other value picks the
	/// last card whose id matches. If none matches, the offset stays 0 and only the strip's own
	/// position is used.
	/// </summary>
	public void MoveToBoost(int id)
	{
		if (id == -1)
		{
			return;
		}
		float single = 0f;
		if (id == 0)
		{
			if (this.curBuildings != null && this.curBuildings.Count > 0)
			{
				single = this.curBuildings[id].transform.localPosition.x;
			}
		}
		else if (this.curBuildings != null)
		{
			GuildCastleBuildingItem guildCastleBuildingItem = this.curBuildings.FindLast((GuildCastleBuildingItem x) => x.id == id);
			if (guildCastleBuildingItem != null)
			{
				single = guildCastleBuildingItem.transform.localPosition.x;
			}
		}
		float single1 = single + base.transform.localPosition.x;
		// The drag panel is moved by the negative of the card's x plus the strip's own x, bringing
		// that card toward the panel origin. A press and release are then sent to the panel.
		this.DragPanel.MoveRelative(new Vector3(-single1, 0f, 0f));
		this.DragPanel.Press(true);
		this.DragPanel.Press(false);
	}

	private void setColiderSize(int count)
	{
		// Each card gets 400 units of collider width, with the left edge kept at -200. For
		// example, 3 cards give width 1200, centred at 400, spanning -200 to 1000.
		this.boxColider.size = new Vector2((float)count * 400f, this.boxColider.size.y);
		this.boxColider.center = new Vector2(this.boxColider.size.x / 2f - 200f, this.boxColider.center.y);
	}

	public void InitializeBuildings(int move_to)
	{
		List<GuildCastleData> currentTowersList = GuildCastleDataHelper.getCurrentTowersList();
		int count = 0;
		if (this.curBuildings != null)
		{
			foreach (GuildCastleBuildingItem curBuilding in this.curBuildings)
			{
				UnityEngine.Object.Destroy(curBuilding.gameObject);
			}
		}
		this.curBuildings = new List<GuildCastleBuildingItem>();
		foreach (GuildCastleData currentTowersList1 in currentTowersList)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GuildCastleBuildingsController.CastleBuildItem);
			gameObject.transform.parent = this.UpgradeItems.transform;
			// Cards are placed 320 units apart at a fixed y of -60; for example, the third card
			// sits at x = 640.
			gameObject.transform.localPosition = new Vector3((float)count * 320f, -60f, 0f);
			GuildCastleBuildingItem component = gameObject.GetComponent<GuildCastleBuildingItem>();
			component.InitGuildCastleItem(currentTowersList1);
			this.curBuildings.Add(component);
			count++;
		}
		this.setColiderSize(count);
		// Scrolling runs last because MoveToBoost reads the freshly filled curBuildings.
		this.MoveToBoost(move_to);
	}

	private static GameObject CastleBuildItem
	{
		get
		{
			if (GuildCastleBuildingsController._CastleBuildItem == null)
			{
				GuildCastleBuildingsController._CastleBuildItem = (GameObject)Resources.Load("Prefabs/GuildCastleBuildingItem");
			}
			return GuildCastleBuildingsController._CastleBuildItem;
		}
	}

	private GameObject UpgradeItems
	{
		get
		{
			if (this._UpgradeItems == null)
			{
				this._UpgradeItems = transform.Find("UpgradeItems").gameObject;
			}
			return this._UpgradeItems;
		}
	}
}
