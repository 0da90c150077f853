using UnityEngine;

/// <summary>
/// The small card over an enemy in battle: name, level and main stats, placed above its picture.
/// </summary>
public class EnemyMonsterInfoDescription : MonoBehaviour
{
    UILabel Label(string path) { return transform.Find(path).GetComponent<UILabel>(); }

    public void InitMonster(MonsterData monster)
    {
        Label("Name_TF").text = monster.GetName();
        Label("Level_TF").text = monster.level.ToString();
        Label("Attack_TF").text = Mathf.RoundToInt(monster.attack).ToString();
        Label("Defence_TF").text = Mathf.RoundToInt(monster.defence).ToString();
        Label("Health_TF").text = Mathf.RoundToInt(monster.health) + "/" + Mathf.RoundToInt(monster.max_health);
    }

    /// <summary>
    /// Puts the card just above a picture at position that is height tall.
    /// </summary>
    public void InitPosition(Vector3 position, float height)
    {
        transform.position = new Vector3(position.x, position.y + height / 2f, transform.position.z);
    }
}
