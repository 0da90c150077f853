/*
 * Empty error window that only inherits WindowScriptCore behaviour.
 */
using UnityEngine;

public class ServerErrorWindow : WindowScriptCore<ServerErrorWindow>
{
}
