/*
 * Converts a Unity GUIStyleState to and from a dictionary of fsData members holding its background
 * and textColor. DoSerialize writes both members, DoDeserialize reads them back into the model it
 * is given, and CreateInstance supplies a new default state. Results are combined with +=, so a
 * failed member is recorded without skipping the other.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FullSerializer.Internal.DirectConverters {
    /// <summary>
    /// GUIStyleState_DirectConverter handles converting a Unity GUIStyleState
    /// object to fsData.
    /// </summary>
    public class GUIStyleState_DirectConverter : fsDirectConverter<GUIStyleState> {
        protected override fsResult DoSerialize(GUIStyleState model, Dictionary<string, fsData> serialized) {
            var result = fsResult.Success;

            result += SerializeMember(serialized, null, "background", model.background);
            result += SerializeMember(serialized, null, "textColor", model.textColor);

            return result;
        }

        protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref GUIStyleState model) {
            var result = fsResult.Success;

            // The local is seeded from the model only to give it a definite value; the out
            // argument of DeserializeMember always replaces it before it is written back.
            var backgroundComponent = model.background;
            result +=
                this.DeserializeMember(data, null, "background", out backgroundComponent);
            model.background = backgroundComponent;

            var textColorComponent = model.textColor;
            result += this.DeserializeMember(data, null, "textColor", out textColorComponent);
            model.textColor = textColorComponent;

            return result;
        }

        public override object CreateInstance(fsData data, System.Type storageType) {
            return new GUIStyleState();
        }
    }
}
