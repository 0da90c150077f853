/*
 * Loads speech bubble rows from the XML table into Bubble records and picks a localized line for a
 * pair of monsters. The constructor stores itself as the static instance that AllBubbles and
 * GetBubble read through, and it can read the table at once; otherwise the list is read on first
 * access. ParceTarget turns each row's two target cells into class, race, rarity, id and speaking
 * criteria. GetBubble keeps the bubbles whose targets, owner and type fit, then returns the
 * localization entry for a random one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpeechBubblesDataHelper : XMLHandler {
	/// <summary>
	/// Set by the constructor, and the static members read through it. A SpeechBubblesDataHelper
	/// must therefore be constructed before GetBubble is called, and the last one constructed is
	/// the one used.
	/// </summary>
	private static SpeechBubblesDataHelper instance;
	
	public SpeechBubblesDataHelper(bool read_xml) {
		_initPaths( "XLS/Player/SpeechBubbles.xlsx", "XML/SpeechBubbles" );
		
		instance = this;
		
		if(read_xml) {
			ReadObjectsListFromXml();
		}
	}
	
	private List<Bubble> _bubble;

	/// <summary>
	/// Reads the table only while the list is null; an empty list read from XML is kept and not
	/// re-read.
	/// </summary>
	private static List<Bubble> AllBubbles {
		get{
			if(instance._bubble == null) {
				instance.ReadObjectsListFromXml();
			}
			return instance._bubble;
		}
	}
	
	public override void SaveToXML() {
		MyDataTable dt = Read_XLS( _xlsPath, "List" );
		
		WriteDataTableToXml(dt, _fullXmlPath);
	}
	
	public override void ReadObjectsListFromXml() {
		base.ReadObjectsListFromXml();
		
		_bubble = ReadFromXML();
	}



	public class Bubble{
		public int id;
		public BubbleTarget target1;
		public BubbleTarget target2;
		public BubbleOwner owner;
		public BubbleType type;
	}

	public class BubbleTarget{
		public List<int> targetIDs;
		public MonsterData.Race targetRace;
		public MonsterData.Class targetClass;
		public MonsterData.Rarity targetRarity;
		public string targetString;
		public bool speakingOnly;

		public override string ToString ()
		{
			string ids = "BubbleTarget{targetIDs={";
			for(int i=0; i< targetIDs.Count; i++)
			{
				ids = ids+targetIDs[i]+",";
			}
			ids = ids.Substring(0,ids.Length-1);
			ids += "}, targetRace="+targetRace+", targetClass="+targetClass+", targetRarity="+targetRarity+", targetString='"+targetString+"', speakingOnly="+speakingOnly+"}";
			return ids;
		}

	}

	public enum BubbleOwner{
		ALL,
		FRIEND,
		ENEMY

	}
	public enum BubbleType{
		ALL,
		MOVE,
		WAIT
	}
	
	private List<Bubble> ReadFromXML ()
	{
		List<XMLHandler.ColumnItem> mc = new List<XMLHandler.ColumnItem>();
		mc.Add( new XMLHandler.ColumnItem("id", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("target_1", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("target_2", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("owner", typeof(string) ));
		mc.Add( new XMLHandler.ColumnItem("bubble_type", typeof(string) ));

		MyDataTable dt = _readXml(mc);
		
		List<Bubble> items_data = new List<Bubble>();
		for(int i=0; i<dt.Rows.Count; i++) {
			MyDataRow dr = dt.Rows[i];
			// Rows whose first cell is empty are skipped.
			if( !string.IsNullOrEmpty( dr.ItemArray[0].ToString() ) ) {
				Bubble shots = new Bubble();
				for(int j = 0; j < dr.ItemArray.Length; j++) {
					string key = dr.Columns[j];
					
					// Null or empty cells become string.Empty, so ParceTarget always gets a
					// non-null string. An empty target cell therefore yields an empty
					// targetString, which TargetFitsMonster treats as matching any monster.
					string value = dr.ItemArray[j] != null && (dr.ItemArray[j].ToString() != string.Empty) ? dr.ItemArray[j].ToString() : (string.Empty);
					
					switch(key) {
						case "id":
							// Convert.ToInt32 throws a FormatException when the id cell is empty
							// or not an integer.
							shots.id = System.Convert.ToInt32(value);
							break;
						case "target_1":
							shots.target1 = ParceTarget(value);
							break;
						case "target_2":
							shots.target2 = ParceTarget(value);
							break;
						case "owner":
							shots.owner = ParceOwner(value);
							break;
						case "bubble_type":
							shots.type = ParceType(value);
							break;


						default: 
							break;
					} 
				}
				
				items_data.Add(shots);
			}
		}		
		return items_data;
	}
	
	/// <summary>
	/// Matching is case-sensitive. Any other text, including an empty cell, gives ALL, which
	/// GetBubble accepts for either owner.
	/// </summary>
	private static BubbleOwner ParceOwner(string owner){
		switch (owner) {
			case "friend":
				return BubbleOwner.FRIEND;
			case "enemy":
				return BubbleOwner.ENEMY;
			default :
			return BubbleOwner.ALL;
		
		}
	}

	/// <summary>
	/// Only exact "move" and "wait" are recognized; anything else becomes ALL, which fits every
	/// requested type.
	/// </summary>
	private static BubbleType ParceType(string type){
		switch (type) {
			case "move":
				return BubbleType.MOVE;
			case "wait":
				return BubbleType.WAIT;
			default :
			return BubbleType.ALL;
			
		}
	}

	/// <summary>
	/// The whole cell is passed to each MonsterData lookup, and when it has a comma or is a single
	/// integer it is also split into ids. Example: "3, 5,7" loses its spaces to become "3,5,7". The
	/// loop takes "3" and leaves "5,7", then takes "5" and leaves "7". "7" parses whole and is
	/// taken, the remainder becomes empty and the loop stops, giving ids 3, 5 and 7.
	/// </summary>
	private static BubbleTarget ParceTarget(string _target){
		BubbleTarget newTarget = new  BubbleTarget();
		newTarget.targetClass = MonsterData.GetClassByString(_target);
		newTarget.targetIDs = new List<int>();
		newTarget.targetRace = MonsterData.GetRaceByString(_target);
		newTarget.targetRarity = MonsterData.GetRarityByFullName(_target);
		newTarget.targetString = _target;
		newTarget.speakingOnly = _target == "speaking";
		int res;
		if(_target.Contains(",") || int.TryParse(_target, out res)) {
			if(_target != string.Empty) {
				string tmp = _target.Replace(" ", string.Empty);
				while(tmp.Contains(",") || int.TryParse(tmp, out res)) {
					string parce = tmp.IndexOf(",")>0?tmp.Substring(0, tmp.IndexOf(",")):tmp;
					if(int.TryParse(parce, out res)) {
						newTarget.targetIDs.Add(res);
					}
					tmp = tmp.Length > parce.Length ? tmp.Substring(parce.Length + 1) : string.Empty;
				}
			}
		}
		return newTarget;
	}

	/// <summary>
	/// The owner filter is checked against mon1's owner only. Random.Range with int arguments
	/// excludes the upper bound, so every match can be picked. With no match the id is 0, and the
	/// "#bubble_0" entry is looked up.
	/// </summary>
	public static string GetBubble(MonsterData mon1, MonsterData mon2, BubbleType type = BubbleType.ALL){
		List<Bubble> all = AllBubbles.FindAll(obj=>TargetFitsMonster(obj.target1, mon1)&&TargetFitsMonster(obj.target2, mon2)
		                                             &&(obj.owner == BubbleOwner.ALL ||(obj.owner == BubbleOwner.ENEMY && mon1.Owner == MonsterData.OwnerType.ENEMY
		   														   ||obj.owner == BubbleOwner.FRIEND && mon1.Owner == MonsterData.OwnerType.PLAYER))
		                                             && (type == obj.type || obj.type == BubbleType.ALL));
		
		Bubble new_obj = all.Count>0?all[UnityEngine.Random.Range(0,all.Count)]:null;
		int id = new_obj != null ? new_obj.id : 0;
		return Localization.instance.Get("#bubble_"+id);
	}

	/// <summary>
	/// An empty target fits anything, even a null monster. Otherwise a null monster never fits, and
	/// one matching criterion (class, race, rarity, speaking flag or listed id) is enough.
	/// </summary>
	private static bool TargetFitsMonster(BubbleTarget trg, MonsterData mns){
		if(trg.targetString == string.Empty)
			return true;
		if(mns==null)
			return false;
		return trg.targetClass == mns.monster_class
			|| trg.targetRace == mns.race
				|| trg.targetRarity == mns.rarity
				||(trg.speakingOnly && mns.speaking)
				|| trg.targetIDs.Contains(mns.monster_id);
	}

}
