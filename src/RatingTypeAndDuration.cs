/*
 * Pairs a rating type with a rating duration type as one value with field-based equality, and
 * converts it to and from a text key. GetString joins the two EnumHandler strings with an
 * underscore, and FromString splits such a key back, so both rely on matching EnumHandler mappings
 * in each direction. A lazily built static list holds the combinations the code offers, shared by
 * every caller.
 */
using System;
using System.Collections.Generic;

using static JalviRo;

using UnityEngine;

public class RatingTypeAndDuration {
    public RatingTypeAndDuration() {
    }

    public RatingTypeAndDuration(RatingType r_type, RatingDurationType d_type) {
        rating_type = r_type;
        duration_type = d_type;
    }
    
    #region props
    public RatingType rating_type { get; set; }
    
    public RatingDurationType duration_type { get; set; }
    #endregion

    /// <summary>
    /// Static cache filled on first request; the same list instance is handed to every caller, so
    /// adding to or removing from it changes what all later callers see.
    /// </summary>
    static List<RatingTypeAndDuration> _AllRatingTypesAndDurations;
    public static List<RatingTypeAndDuration> GetAllRatingTypesAndDurations() {
        // An emptied list counts as unbuilt, so it is refilled with the two PvP entries, weekly
        // and monthly, rather than returned empty.
        if (_AllRatingTypesAndDurations == null || _AllRatingTypesAndDurations.Count == 0) {
            _AllRatingTypesAndDurations = new List<RatingTypeAndDuration>();
            _AllRatingTypesAndDurations.Add(new RatingTypeAndDuration(RatingType.PvP, RatingDurationType.Weekly));
            _AllRatingTypesAndDurations.Add(new RatingTypeAndDuration(RatingType.PvP, RatingDurationType.Monthly));
        }
        return _AllRatingTypesAndDurations;
    }

    
    /// <summary>
    /// Produces a key of the form type string, underscore, duration string; FromString is meant to
    /// read this format back.
    /// </summary>
    public string GetString() {
        string type_str = EnumHandler.GetStringByRatingType(rating_type);
        string duration_str = EnumHandler.GetStringByRatingDurationType(duration_type);
        string result = type_str + "_" + duration_str;
        return result;
    }

    /// <summary>
    /// Only the first two underscore-separated parts are used, so any further parts are ignored. A
    /// string with no underscore, or a part that maps to the No value, logs an error and returns
    /// null instead of throwing. It reads no instance state, so the result does not depend on which
    /// instance it is called on.
    /// </summary>
    public RatingTypeAndDuration FromString(string type_duration_str) {
        string[] types_durs = type_duration_str.Split('_');
        if (types_durs.Length < 2) {
            Debug.LogError("Wrong string to parse to  RatingTypeAndDuration: " + type_duration_str);
            return null;
        }
        RatingType r_type = EnumHandler.GetRatingTypeByString(types_durs[0]);
        RatingDurationType r_dur = EnumHandler.GetRatingDurationTypeByString(types_durs[1]);
        if (r_type == RatingType.No) {
            Debug.LogError("Wrong string to parse to RatingType: " + types_durs[0]);
            return null;
        }
        if (r_dur == RatingDurationType.No) {
            Debug.LogError("Wrong string to parse to RatingDurationType: " + types_durs[1]);
            return null;
        }
        return new RatingTypeAndDuration(r_type, r_dur);
    }

    #region equality members

    /// <summary>
    /// Delegates to the == operator; a null or an object of another type becomes null through the
    /// as cast and so compares unequal.
    /// </summary>
    public override bool Equals(object obj) {
        return this == obj as RatingTypeAndDuration;
    }
    
    /// <summary>
    /// Combines the same two fields the == operator compares, so equal values hash alike; with
    /// field hash codes 1 and 2 the result is (13*7+1)*7+2 = 646.
    /// </summary>
    public override int GetHashCode() {
        int hash = 13;
        hash = (hash * 7) + rating_type.GetHashCode();
        hash = (hash * 7) + duration_type.GetHashCode();
        return hash;
    }

    #endregion
    
    public override string ToString() {
        return String.Format("RatingTypeAndDuration, type: {0}, duration: {1}", rating_type.ToString(), duration_type.ToString());
    }
    
    public RatingTypeAndDuration Clone() {
        return new RatingTypeAndDuration {
            duration_type = duration_type,
            rating_type = rating_type
        };
    }
    
    /// <summary>
    /// The same reference, including both null, is equal; exactly one null is unequal; otherwise
    /// both enum fields must match. The object casts keep the null checks from calling this
    /// operator again.
    /// </summary>
    public static bool operator == (RatingTypeAndDuration elem_1, RatingTypeAndDuration elem_2) {
        if (ReferenceEquals(elem_1, elem_2)) {
            return true;
        }
        if (((object)elem_1 == null) || ((object)elem_2 == null)) {
            return false;
        }
        bool equal = elem_1.rating_type == elem_2.rating_type && elem_1.duration_type == elem_2.duration_type ;
        return equal;
    }

    public static bool operator != (RatingTypeAndDuration elem_1, RatingTypeAndDuration elem_2) {
        return !(elem_1 == elem_2);
    }
}
