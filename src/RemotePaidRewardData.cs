/*
 * Serializable record for a paid reward parsed from a backend response, optionally carrying a bank
 * item. Equality goes by id alone, so two records with the same id compare equal whatever their
 * other fields hold.
 */
using System;

using Unibill.Impl;

using UnityEngine;

/*
 * Data storing possible reward to parse it from backend's response
 */
[Serializable]
public class RemotePaidRewardData {
    public RemotePaidRewardData() {
    }
    
    /// <summary>
    /// Every string field starts as not_inited, so a field the response leaves out keeps that
    /// marker instead of being null.
    /// </summary>
    public string id = "not_inited";
    public string type = "not_inited";
    public string provider = "not_inited";
    public string bank_item_id = "not_inited";
    public string is_bundle = "not_inited";
    public BankItemData bank_item;
    
    public override bool Equals(object obj) {
        return this == obj as RemotePaidRewardData;
    }
    
    public override int GetHashCode() {
        int hash = 13;
        hash = (hash * 7) + id.GetHashCode();
        hash = (hash * 7) + type.GetHashCode();
        return hash;
    }
    
    public override string ToString() {
        string str = "type " + type + ", provider: " + provider.ToString() + ", bank_item_id: " + bank_item_id;
        return str;
    }

    public static bool operator == (RemotePaidRewardData obj_1, RemotePaidRewardData obj_2) {
        if (ReferenceEquals(obj_1, obj_2)) {
            return true;
        }
        if (((object)obj_1 == null) || ((object)obj_2 == null)) {
            return false;
        }
        // Only id is compared; type, provider, bank_item_id, is_bundle and bank_item play no part
        // in equality.
        return obj_1.id == obj_2.id;
    }

    public static bool operator != (RemotePaidRewardData obj_1, RemotePaidRewardData obj_2) {
        return !(obj_1 == obj_2);
    }
}
