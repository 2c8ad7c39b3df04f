/*
 * Holds named anchor transforms, alive and dead body renderers, and a list of PlayerAttachment
 * entries that callers add and remove. Duplicates are allowed, and Remove drops only the first
 * match.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dressform : MonoBehaviour {

    public Transform anchorLegLeft;
    public Transform anchorLegRight;
    public Transform anchorArmLeft;
    public Transform anchorArmRight;
    public Transform anchorHelm;
    public Transform anchorCap;
    public Transform anchorHat;
    public Transform anchorNeck;
    public SkinnedMeshRenderer aliveBodyRenderer;
    public SkinnedMeshRenderer deadBodyRenderer;

    List<PlayerAttachment> attachments = new List<PlayerAttachment>();

    public void AddAttachment(PlayerAttachment attachment) {
        attachments.Add(attachment);
    }

    public void RemoveAttachment(PlayerAttachment attachment) {
        attachments.Remove(attachment);
    }

    /// <summary>
    /// Returns a copy, so callers can add or remove attachments while they iterate the result.
    /// </summary>
    public List<PlayerAttachment> GetAttachments() {
        return new List<PlayerAttachment>(attachments);
    }

}
