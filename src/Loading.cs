/*
 * Drives a loading indicator: Show activates it and starts GameObjectExt.Round on the circle, Hide
 * kills HOTween tweens on the circle's transform before deactivating, and Text reads or writes the
 * message's TextMesh.
 */
using UnityEngine;
using Holoville.HOTween;
using PriveLio;

public class Loading : MonoBehaviour {

    public GameObject circle;
    public GameObject message;

    public string Text {
        get {
            return message.GetComponent<TextMesh>().text;
        }
        set {
            message.GetComponent<TextMesh>().text = value;
        }
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
        GameObjectExt.Round(circle, 28, 6.0f*10.0f, true);
    }

    public void Hide()
    {
        HOTween.Kill(circle.transform);
        this.gameObject.SetActive(false);
    }
}
