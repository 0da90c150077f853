using UnityEngine;

/// <summary>
/// Marks the slot of the fuse window that holds a monster (BackpackMonster sizes its hit box by it).
/// </summary>
public class FusePlace : MonoBehaviour
{
}
