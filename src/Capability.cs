/*
 * A class holding a supported flag that defaults to true, plus an empty marker property attribute.
 */
using UnityEngine;

public class Capability {
    public bool supported = true;
}

public class CapabilityAttribute : PropertyAttribute {
}
