/*
 * A property attribute that keeps the Type passed to its constructor in propType.
 */
using UnityEngine;
using System;

public class BitMaskAttribute : PropertyAttribute
{
    public Type propType;
    public BitMaskAttribute(Type type)
    {
        propType = type;
    }
}
