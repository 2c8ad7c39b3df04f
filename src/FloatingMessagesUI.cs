/*
 * Pops up short text messages above world positions using a fixed ring of animated text objects. A
 * request shows at once only when nothing is queued and the next text in the ring is ready;
 * otherwise it waits in a first-in first-out queue that Update drains one message per frame.
 * Readiness needs the shared cooldown to have dropped below zero; each display resets it to delay.
 * With waitForAnimation set, it also needs the next text's animation to have finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloatingMessagesUI : MonoBehaviour {
    public AnimatedTextUI[] texts;
    public CursorTextUI cursorText;

    private float cooldown;
    public float delay;
    public bool waitForAnimation;
    private int textsUsed;
    private Queue<Message> queued = new Queue<Message>();

    protected void Start() {
        foreach (var text in this.texts) {
            text.gameObject.SetActive(false);
        }
    }

    public void RequestDisplayMessage(string text, Vector3 origin) {
        var message = new Message();
        message.text = text;
        message.origin = origin;

        // A message waits behind those already queued.
        if (this.queued.Count == 0 && this.ReadyToDisplayMessage()) {
            this.DisplayMessage(message);
        } else {
            this.queued.Enqueue(message);
        }
    }

    protected void Update() {
        this.cooldown -= Time.deltaTime;

        if (this.queued.Count > 0 && this.ReadyToDisplayMessage()) {
            this.DisplayMessage(this.queued.Dequeue());
        }
    }

    private bool ReadyToDisplayMessage() {
        AnimatedTextUI textPooled = this.GetNextText();
        Animation animation = textPooled.GetComponent<Animation>();

        if (this.waitForAnimation && animation.isPlaying) return false;
        return this.cooldown < 0f;
    }

    private void DisplayMessage(Message message) {
        this.cooldown = this.delay;
        AnimatedTextUI textPooled = this.GetNextText();

        textPooled.gameObject.SetActive(true);
        textPooled.text.text = message.text;

        Animation animation = textPooled.GetComponent<Animation>();
        animation.Rewind();
        animation.Play();

        textPooled.transform.position = message.origin + Vector3.up;
        this.textsUsed++;
    }

    private AnimatedTextUI GetNextText() {
        // Round-robin over the pool: with 3 texts, the fourth message reuses texts[0] (3 % 3 = 0)
        // and replaces whatever that text still shows.
        int index = this.textsUsed % this.texts.Length;
        return this.texts[index];
    }

    private struct Message {
        public string text;
        public Vector3 origin;
    }
}
