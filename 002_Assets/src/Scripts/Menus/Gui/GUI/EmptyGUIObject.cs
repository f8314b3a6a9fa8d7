/*
 * A GUIObject subclass that adds no members of its own.
 */
using UnityEngine;

public class EmptyGUIObject : GUIObject {
}
