/*
 * Empty PropertyAttribute marker tagging inspector fields that hold key code aliases.
 */
using UnityEngine;

public class KeyCodeAliasAttribute : PropertyAttribute {
}
