/*
 * Declares an empty PropertyAttribute subclass, with no data or behavior, for tagging fields.
 */
using UnityEngine;

public class InputAssigmentAttribute : PropertyAttribute {}
