using UnityEngine;

/// <summary>
/// A simple script that debugs the message variable to the console
/// on start so we can check script indexing has worked without
/// costing a lot.
/// </summary>
public class SpamOnStart : MonoBehaviour
{
    /// <summary>
    /// This is logged unchanged; an empty or unset message still produces a log entry that points
    /// at this object.
    /// </summary>
    public string message;

    /// <summary>
    /// Called on start, telling the user a message.
    /// </summary>
    protected void Start() {
        // Passing gameObject as the context lets you select the logging object by clicking the
        // console entry.
        Debug.Log(message, gameObject);
    }
}
