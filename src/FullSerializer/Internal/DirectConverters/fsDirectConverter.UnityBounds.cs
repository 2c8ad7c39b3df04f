/*
 * Converts a Unity Bounds to and from fsData by storing only its center and size, which are enough
 * to rebuild the box. DoDeserialize reads center first and then size, each through a local, and
 * adds every member's fsResult into one value so both members are attempted even if one fails.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FullSerializer.Internal.DirectConverters {
    /// <summary>
    /// Bounds_DirectConverter handles converting a Unity Bounds object
    /// to fsData.
    /// </summary>
    public class Bounds_DirectConverter : fsDirectConverter<Bounds> {
        protected override fsResult DoSerialize(Bounds model, Dictionary<string, fsData> serialized) {
            var result = fsResult.Success;

            result += SerializeMember(serialized, null, "center", model.center);
            result += SerializeMember(serialized, null, "size", model.size);

            return result;
        }

        /// <summary>
        /// Bounds is a struct, so the model is taken by ref and each value has to be written back
        /// into it for the caller to see the change.
        /// </summary>
        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref Bounds model) {
            var result = fsResult.Success;

            var centerComponent = model.center;
            result +=
                this.DeserializeMember(data, null, "center", out centerComponent);
            model.center = centerComponent;

            var sizeComponent = model.size;
            result += this.DeserializeMember(data, null, "size", out sizeComponent);
            model.size = sizeComponent;

            return result;
        }

        public override object CreateInstance(fsData data, System.Type storageType) {
            return new Bounds();
        }
    }
}
