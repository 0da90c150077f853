/*
 * Holds one bundle's save state in anti-cheat obscured values. It keeps a separate purchase
 * counter for each server build type, and interface_bought_count picks one by
 * JalviRo.curServerBuildType. ToBundleSaveData and the implicit conversion copy every field into a
 * plain BundleSaveData. Equality and the hash cover id, all three counters and both flags, but not
 * appearDate.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class BundleSaveDataObscured
{
    public BundleSaveDataObscured()
    {
    }

    public BundleSaveDataObscured(int id, int bCount)
    {
        this.id = id;
		// Only the counter for the current build type gets bCount, and the other two stay 0.
		this.interface_bought_count = bCount;
        this.wasDestroyed = false;
        this.appearDate = UserDataStorage.serverNowTime;
    }

    public ObscuredInt id { get; set; }

    public ObscuredInt boughtCount { get; set; }

	/// <summary>
	/// For example, under STAGE, setting 3 writes only bought_count_stage and leaves boughtCount
	/// unchanged. A build type outside the three cases reads as 0 and ignores writes.
	/// </summary>
	public ObscuredInt interface_bought_count
	{
		get
		{
			ObscuredInt tempInt = 0;
			switch(JalviRo.curServerBuildType)
			{
			case ServerBuildType.RELEASE:
				tempInt = boughtCount;
				break;
			case ServerBuildType.STAGE:
				tempInt = bought_count_stage;
				break;
			case ServerBuildType.DEV:
				tempInt = bought_count_debug;
				break;
			}
			return tempInt;
		}

		set
		{
			switch(JalviRo.curServerBuildType)
			{
			case ServerBuildType.RELEASE:
				boughtCount = value;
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

	public ObscuredInt bought_count_stage { get; set; }

	public ObscuredInt bought_count_debug { get; set; }

    public ObscuredBool wasDestroyed { get; set; }

    public ObscuredBool wasBougntSomething { get; set; }

    public System.DateTime appearDate { get; set; }

    public BundleSaveData ToBundleSaveData()
    {
        var result = new BundleSaveData
        {
            id = id,
            boughtCount = boughtCount,
			bought_count_stage = this.bought_count_stage,
			bought_count_debug = this.bought_count_debug,
            wasDestroyed = wasDestroyed,
            wasBougntSomething = wasBougntSomething,
            appearDate = appearDate
        };

        return result;
    }

    public override bool Equals(object obj)
    {
        // The as cast turns an object of another type into null, so the == operator below returns
        // false for it.
        return this == obj as BundleSaveDataObscured;
    }

    public override int GetHashCode()
    {
        // The arithmetic wraps on overflow in C#'s default unchecked context. appearDate is left
        // out, which keeps the hash consistent with ==.
        int hash = 103;
        hash = hash * 7 + id.GetHashCode();
        hash = hash * 19 + boughtCount.GetHashCode();
        hash = hash * 13 + bought_count_debug.GetHashCode();
        hash = hash * 11 + bought_count_stage.GetHashCode();
        hash = hash * 41 + wasDestroyed.GetHashCode();
        hash = hash * 3 + wasBougntSomething.GetHashCode();

        return hash;
    }

    public static implicit operator BundleSaveData(BundleSaveDataObscured value)
    {
        // A null source converts to null instead of calling ToBundleSaveData.
        if (value == null)
        {
            return null;
        }

        return value.ToBundleSaveData();
    }

    public static bool operator ==(BundleSaveDataObscured obj1, BundleSaveDataObscured obj2)
    {
        if (ReferenceEquals(obj1, obj2))
        {
            return true;
        }

        // The casts to object stop these null checks from calling this operator again.
        if ((object)obj1 == null || (object)obj2 == null)
        {
            return false;
        }

        return obj1.id == obj2.id
            && obj1.boughtCount == obj2.boughtCount
			&& obj1.bought_count_debug == obj2.bought_count_debug
			&& obj1.bought_count_stage == obj2.bought_count_stage
            && obj1.wasDestroyed == obj2.wasDestroyed
            && obj1.wasBougntSomething == obj2.wasBougntSomething;
    }

    public static bool operator !=(BundleSaveDataObscured obj1, BundleSaveDataObscured obj2)
    {
        return !(obj1 == obj2);
    }
}
