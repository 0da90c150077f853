/*
 * Declares a window component that adds no members of its own.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ForceLoginWindow : MonoBehaviourExt
{
}
