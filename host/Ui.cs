// Builds the uGUI objects of the scenes in code, as Unity's scene files would hold them: each with a RectTransform,
// blank placeholder art, and the listeners the scene would wire.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Ui {
  public static GameObject Node(GameObject parent, string name) {
    var go = new GameObject(name, typeof(RectTransform));
    if (parent != null) go.transform.SetParent(parent.transform, false);
    return go;
  }

  public static T Node<T>(GameObject parent, string name) where T : Component => Node(parent, name).AddComponent<T>();

  /// <summary>A screen canvas with its camera and an EventSystem beside it when its scene has none yet (one kept
  /// from another scene, such as the in-game UI's while the menu loads, goes with that scene).</summary>
  public static Canvas Canvas(string name, Camera camera = null) {
    var canvas = Node<Canvas>(null, name);
    canvas.worldCamera = camera;
    ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
    if (!Object.FindObjectsOfType<EventSystem>().Any(e => e.gameObject.scene == canvas.gameObject.scene))
      new GameObject("EventSystem").AddComponent<EventSystem>();
    return canvas;
  }

  public static Text Text(GameObject parent, string name, string text = "") {
    var label = Node<Text>(parent, name);
    label.text = text;
    return label;
  }

  public static Image Image(GameObject parent, string name) {
    var image = Node<Image>(parent, name);
    image.sprite = Content.BlankSprite(name);
    return image;
  }

  public static Button Button(GameObject parent, string name, UnityAction onClick = null) {
    var button = Node<Button>(parent, name);
    if (onClick != null) button.onClick.AddListener(onClick);
    return button;
  }

  public static Toggle Toggle(GameObject parent, string name, bool isOn = false, UnityAction<bool> onChanged = null) {
    var toggle = Node<Toggle>(parent, name);
    toggle.isOn = isOn;
    if (onChanged != null) toggle.onValueChanged.AddListener(onChanged);
    return toggle;
  }

  public static Slider Slider(GameObject parent, string name, float min, float max, float value, UnityAction<float> onChanged = null) {
    var slider = Node<Slider>(parent, name);
    slider.minValue = min;
    slider.maxValue = max;
    slider.value = value;
    if (onChanged != null) slider.onValueChanged.AddListener(onChanged);
    return slider;
  }
}
