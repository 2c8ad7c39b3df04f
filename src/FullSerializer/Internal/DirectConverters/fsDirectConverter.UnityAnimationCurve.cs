/*
 * Converts a Unity AnimationCurve to and from a dictionary of named fsData members: keys,
 * preWrapMode and postWrapMode. DoSerialize writes the three members with SerializeMember,
 * DoDeserialize reads them back in the same order into the model it is given, and CreateInstance
 * supplies an empty curve. Each member call's fsResult is added into one result, so a failure in
 * one member is recorded while the remaining members are still processed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FullSerializer.Internal.DirectConverters
{
    /// <summary>
    /// AnimationCurve_DirectConverter handles converting a Unity AnimationCurve
    /// to fsData.
    /// </summary>
    public class AnimationCurve_DirectConverter : fsDirectConverter<AnimationCurve>
    {
        protected override fsResult DoSerialize(AnimationCurve model, Dictionary<string, fsData> serialized)
        {
            var result = fsResult.Success;

            result += SerializeMember(serialized, null, "keys", model.keys);
            result += SerializeMember(serialized, null, "preWrapMode", model.preWrapMode);
            result += SerializeMember(serialized, null, "postWrapMode", model.postWrapMode);

            return result;
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref AnimationCurve model)
        {
            var result = fsResult.Success;

            // The local starts from the current keys only so it has a definite value; the out
            // argument of DeserializeMember always overwrites it before it is assigned back.
            var keysComponent = model.keys;
            result +=
                this.DeserializeMember(data, null, "keys", out keysComponent);
            model.keys = keysComponent;

            var preWrapComponent = model.preWrapMode;
            result += this.DeserializeMember(data, null, "preWrapMode", out preWrapComponent);
            model.preWrapMode = preWrapComponent;

            var postWrapComponent = model.postWrapMode;
            result += this.DeserializeMember(data, null, "postWrapMode", out postWrapComponent);
            model.postWrapMode = postWrapComponent;

            return result;
        }

        public override object CreateInstance(fsData data, System.Type storageType)
        {
            // Returns a new curve; neither the data nor storageType is consulted.
            return new AnimationCurve();
        }
    }
}
