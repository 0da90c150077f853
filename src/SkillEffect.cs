using System;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Visual effects (prefabs under Resources/Effects, named by their EffectType) shown on monsters,
/// rewards and windows.
/// </summary>
public class SkillEffect
{
	public enum EffectType
	{
		NULL, NO_TYPE, ATTACK_PLUS, BLIND, BLOCK, BLUNT_STRIKE, BOSS_DEATH, BUFF, CAPTURE, CAPTURE_FAIL, CAPTURE_SUCSESS,
		CHAIN_ATTACK, CHEST_COLLECT, CLAW_STRIKE, COUNTER_ATTACK, CRIT, DAILY_REWARD, DAMAGE, DEATH, DEBUFF, ENERGY_PICKUP,
		EVOLVE, EVOLVE_SMALL, EXP, EXPLOSE, FLOOR_BLOOD_black, FLOOR_BLOOD_green, FLOOR_BLOOD_red, HEALING, HEALING_GREEN,
		HYPNOSE, INSTANT_KILL, LEVEL_UP, LEVEL_VICTORY_RAYS, LEVEL_VICTORY_REWARD, LEVEL_VICTORY_SPARKS, LIGHTNING_LARGE,
		LOW_HP, MINE_DAMAGE, MISS, MONEY_PICKUP, NEW_MONSTER, PIERCE, PUSH_BACK, REBORN, RESURRECT, RETURN_DAMAGE,
		SMALL_CHEST_PICKUP, SMOKE, STAT_BOOST, STEAL, STUN, SUMMON, SWORD_STRIKE, TELEPORT_AWAY, TRANSFORM
	}

	static readonly float EFFECT_LIFE_TIME = 2f;

	static GameObject Spawn(Transform parent, string name)
	{
		GameObject prefab = Resources.Load<GameObject>("Effects/" + name);
		GameObject effect = prefab != null ? UnityEngine.Object.Instantiate(prefab) : new GameObject();
		effect.name = name;
		effect.transform.parent = parent;
		return effect;
	}

	static void DestroyLater(GameObject effect)
	{
		Initializer.WaitForProcedure(EFFECT_LIFE_TIME, () => { if (effect != null) UnityEngine.Object.Destroy(effect); });
	}

	/// <summary>
	/// Creates the effect at localPos under parent. With destroyAfter it goes away after its play
	/// time; with onGuiLayer it is drawn on the parent's layer.
	/// </summary>
	public static GameObject CreateEffect(Transform parent, Vector3 localPos, EffectType type, bool destroyAfter = false, bool onGuiLayer = false)
	{
		GameObject effect = Spawn(parent, type.ToString());
		effect.transform.localPosition = localPos;
		if (onGuiLayer) MyUtil.SetLayerRecursively(effect, parent.gameObject.layer);
		if (destroyAfter) DestroyLater(effect);
		return effect;
	}

	/// <summary>
	/// Creates an effect that removes itself; layer below 0 keeps the prefab's layer. A colour
	/// changing effect takes the tint of its parent's picture.
	/// </summary>
	public static GameObject CreateEffectGlobal(Transform parent, Vector3 localPos, EffectType type, bool needColorChange, int layer)
	{
		GameObject effect = CreateEffect(parent, localPos, type, true);
		if (layer >= 0) MyUtil.SetLayerRecursively(effect, layer);
		Monster monster = parent.GetComponent<Monster>();
		if (needColorChange && monster != null)
			foreach (UISprite sprite in effect.GetComponentsInChildren<UISprite>())
				sprite.color = monster.Image.color;
		return effect;
	}

	/// <summary>
	/// The hit effect named by an EffectData, at a world position.
	/// </summary>
	public static GameObject CreateStrikedEffect(Transform parent, string effectName, Vector3 globalPos)
	{
		GameObject effect = Spawn(parent, effectName);
		effect.transform.position = globalPos;
		DestroyLater(effect);
		return effect;
	}

	/// <summary>
	/// An effect that flies from one world position to another after delay, then stays until
	/// DestroyEffect.
	/// </summary>
	public static GameObject CreateFlyingEffect(Transform parent, EffectType type, Vector3 from, Vector3 to, float time, float delay)
	{
		GameObject effect = Spawn(parent, type.ToString());
		effect.transform.position = from;
		HOTween.To(effect.transform, time, new TweenParms().Prop("position", to).Delay(delay));
		return effect;
	}

	public static void DestroyEffect(Transform parent, EffectType type)
	{
		Transform effect = parent.Find(type.ToString());
		if (effect != null)
			UnityEngine.Object.Destroy(effect.gameObject);
	}

	public static EffectType GetEffectTypeByString(string name)
	{
		EffectType type;
		return Enum.TryParse(name, true, out type) ? type : EffectType.NO_TYPE;
	}
}
