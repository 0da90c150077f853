/*
 * Window type with no members of its own; all of its behaviour comes from WindowScriptCore.
 */
using UnityEngine;

public class CaptureWindow : WindowScriptCore<CaptureWindow> {
	
}
