/*
 * Describes an entry effect as a type, a duration in time and a list of string parameters. Helpers
 * map a config string to the type, spawn an effect prefab by name under a parent, and build a
 * default effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class IncomingEffectData
{
    public enum IncomingEffectType {NONE, LEFT_STEPPING, FROM_ALPHA};
    public IncomingEffectType type;
    public float time = 1;

    public List<string> values;

    public IncomingEffectData(){}

    /// <summary>
    /// Loads from Resources/Prefabs/IncomingEffectPrefab; a missing prefab is skipped without
    /// error. The instance is parented and placed at local z -10.
    /// </summary>
    public static void LoadIncomeEffectPrefab(string name, Transform parent)
    {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/IncomingEffectPrefab/" + name);
        if(prefab!=null)
        {
            GameObject tmp_go = GameObject.Instantiate<GameObject>(prefab);
            tmp_go.transform.parent = parent;
            tmp_go.transform.localPosition = new Vector3(0, 0, -10);
        }
    }

    /// <summary>
    /// Unrecognised strings map to NONE.
    /// </summary>
    public static IncomingEffectType GetEffectTypeByString(string str)
    {
        switch (str)
        {
            case "none": return IncomingEffectType.NONE;
            case "left_stepping": return IncomingEffectType.LEFT_STEPPING;
            case "from_alpha": return IncomingEffectType.FROM_ALPHA;
            default: return IncomingEffectType.NONE;
        }
    }

    /// <summary>
    /// Builds a new instance on every read, so a caller can change it without affecting other
    /// callers.
    /// </summary>
    public static IncomingEffectData StandartIncomingEffect
    {
        get
        {
            IncomingEffectData ied = new IncomingEffectData();
            ied.type = IncomingEffectType.NONE;
            ied.time = 3;
            ied.values = new List<string>();
            ied.values.Add("2.0"); //длина
            ied.values.Add("1.0"); //толщина
            ied.values.Add("TUTOR_3_Effect"); //текстура
            ied.values.Add("1.0"); //прозрачность текстуры
            return ied; 
        }
    }
}
