/*
 * Holds one bank item's id, its purchase counts and the time it first appeared, with every count
 * kept in ObscuredInt. A separate bought count is kept for each server build type, and
 * interface_bought_count reads or writes the one that matches JalviRo.curServerBuildType. The
 * object converts to BankItemSaveData by copying every field. Equality compares the id and all
 * three counts, but not FirstAppearTime.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class BankItemSaveDataObscured{
	public BankItemSaveDataObscured(){
		
	}

	/// <summary>
	/// _b_count lands only in the counter for the current build type, and the other two counters
	/// stay 0. FirstAppearTime takes the local clock.
	/// </summary>
	public BankItemSaveDataObscured(int _id, int _b_count){
		id = _id;
		interface_bought_count = _b_count;

		FirstAppearTime = System.DateTime.Now;
	}

	public ObscuredInt id{
		get;
		set;
	}
	
	public ObscuredInt bought_count{
		get;
		set;
	}

	public ObscuredInt interface_bought_count{ //НЕ менять никогда !!!!!!!!!!!!!!!!!!
		get{ 
			// If the build type matches none of the three cases, the getter returns 0 and the
			// setter stores nothing.
			ObscuredInt ret_value = 0;
			
			switch(JalviRo.curServerBuildType){
				case ServerBuildType.RELEASE:
					ret_value = bought_count;
					break;
				
				case ServerBuildType.STAGE:
					ret_value = bought_count_stage;
					break;
				
				case ServerBuildType.DEV:
					ret_value = bought_count_debug;
					break;
			}
		
			return ret_value;
		}

		set{
			switch(JalviRo.curServerBuildType){
				case ServerBuildType.RELEASE:
					bought_count = value;
					break;
				
				case ServerBuildType.STAGE:
					bought_count_stage = value;
					break;
				
				case ServerBuildType.DEV:
					bought_count_debug = value;
					break;
			}
		}
	}

	public ObscuredInt bought_count_stage{
		get;
		set;
	}

	public ObscuredInt bought_count_debug{
		get;
		set;
	}

	public System.DateTime FirstAppearTime{
		get;
		set;
	}

	public BankItemSaveData ToBankItemSaveData(){
		BankItemSaveData item_bought_save_data = new BankItemSaveData{id=id, bought_count=bought_count, bought_count_debug=bought_count_debug, bought_count_stage=bought_count_stage, FirstAppearTime=FirstAppearTime};
		return item_bought_save_data;
	}

	public override bool Equals(object obj){
		// A non-matching type becomes null through as, so the result is false.
		return this == obj as BankItemSaveDataObscured;
	}
	
	public override int GetHashCode(){
		// Uses the same four fields as operator ==, so equal objects give equal hashes.
		int hash = 13;
		hash = (hash * 7) + id.GetHashCode();
		hash = (hash * 19) + bought_count.GetHashCode();
		hash = (hash * 11) + bought_count_debug.GetHashCode();
		hash = (hash * 31) + bought_count_stage.GetHashCode();
		return hash;
	}
	
	// Conversion to BankItemSaveData
	public static implicit operator BankItemSaveData(BankItemSaveDataObscured value){
		// The overloaded == returns true here only when value is itself null.
		if(value == ((BankItemSaveDataObscured)null)){ 
			return ((BankItemSaveData)null);
		}
		
		return value.ToBankItemSaveData() ;
	}
	
	// Checks whether the provided objects:
	//    1st are the same reference (or both null)
	//    2nd either of them is null
	//	  3rd compare the id and all bought counts
	// ReSharper disable InconsistentNaming
	public static bool operator ==(BankItemSaveDataObscured obj_1, BankItemSaveDataObscured obj_2){
		if(System.Object.ReferenceEquals(obj_1, obj_2)){
			return true;
		}
		
		// The casts to object keep this null test from calling this operator again.
		if(((object)obj_1 == null) || ((object)obj_2 == null)){
			return false;
		}
	
		return (obj_1.id == obj_2.id) && (obj_1.bought_count == obj_2.bought_count) && (obj_1.bought_count_debug == obj_2.bought_count_debug) &&
			(obj_1.bought_count_stage == obj_2.bought_count_stage);
	}
	
	public static bool operator !=(BankItemSaveDataObscured obj_1, BankItemSaveDataObscured obj_2){
		return !(obj_1 == obj_2);
	}
}
