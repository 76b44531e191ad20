/*
 * Keeps an optional Image sprite and Text label in step with the Toggle. Awake subscribes
 * OnValueChanged, and each change picks the on or off sprite and string. Nothing is applied until
 * the toggle first changes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleSpriteSwapper : MonoBehaviour
{

    private Toggle toggle;

    public Image image;
    public Sprite offSpite, onSprite;

    public Text text;
    public string offText, onText;

    void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener((bool value) => OnValueChanged(value));
    }

    public void OnValueChanged(bool isOn)
    {
        if (image)
        {
            image.sprite = isOn ? onSprite : offSpite;
        }

        if (text)
        {
            text.text = isOn ? onText : offText;
        }
    }
}
