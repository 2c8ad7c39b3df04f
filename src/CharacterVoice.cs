/*
 * Plays voice sounds so that one interruptible line runs at a time. Normal requests are dropped
 * while any tracked source is playing. High-priority ones cut off the tracked sources and take
 * their place. Each source leaves the tracked list when it expires, through a wrapper around its
 * expire handler.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CharacterVoice : MonoBehaviour {

    public bool debugAudio;
    private List<OneshotAudioSource> interruptableSources = new List<OneshotAudioSource>();

    public virtual OneshotAudioSource TryEmitSound(AudioEmitter emitter, bool highPriority = false) {
        if (emitter == null) {
            return null;
        }
        return EmitSound(emitter, highPriority);
    }

    public virtual OneshotAudioSource EmitSound(AudioEmitter emitter, bool highPriority = false) {
        // Non-priority sounds are rejected while anything is still tracked.
        if (!highPriority && interruptableSources.Count > 0) {
            return null;
        }
        if (debugAudio) {
            Debug.Log("Emit " + emitter, this);
        }
        OneshotAudioSource source = emitter.Emit();
        if (source == null) {
            return null;
        }
        // Interrupts only after a successful emit, so a failed high-priority emit does not silence
        // the current line.
        if (highPriority) {
            InterruptSources();
        }
        MakeInterruptable(source);
        return source;
    }

    private void MakeInterruptable(OneshotAudioSource source) {
        OneshotAudioSource.ExpireHandler onExpired = source.onExpired;
        interruptableSources.Add(source);
        // Chains the earlier handler: the source is removed from tracking first, then the previous
        // handler runs.
        source.onExpired = expiredSource => {
            interruptableSources.Remove(source);
            onExpired(expiredSource);
        };
    }

    public void InterruptSources(OneshotAudioSource ignored = null) {
        // The list is swapped first because TryExpire fires the wrapped handler. Its Remove then
        // hits the new list instead of the one being enumerated.
        List<OneshotAudioSource> sources = interruptableSources;
        interruptableSources = new List<OneshotAudioSource>();
        foreach (OneshotAudioSource source in sources) {
            if (source == ignored) {
                continue;
            }
            bool expired = source.TryExpire();
            if (!expired) {
                Debug.LogError("Failed to expire: " + source, source);
            }
        }
        // The skipped source is added back so it stays tracked and can still be interrupted later.
        if (sources.Contains(ignored)) {
            interruptableSources.Add(ignored);
        }
    }
}
