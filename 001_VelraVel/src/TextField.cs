using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One text property for a GameObject that holds either a UI Text or a TextMeshPro text, so
/// callers need not know which one the object uses.
/// </summary>
[DisallowMultipleComponent]
public class TextField : MonoBehaviour
{
    [SerializeField] private Text _uiText;
    [SerializeField] private TMP_Text _tmpText;

    public string text
    {
        get
        {
            FindText();
            if (_uiText != null)
            {
                return _uiText.text;
            }

            return _tmpText != null ? _tmpText.text : string.Empty;
        }
        set
        {
            FindText();
            if (_uiText != null)
            {
                _uiText.text = value;
            }

            if (_tmpText != null)
            {
                _tmpText.text = value;
            }
        }
    }

    /// <summary>
    /// The object's TextField, added on first use; null when the object holds no text.
    /// </summary>
    public static TextField GetTextFieldComponent(GameObject gameObject)
    {
        var textField = gameObject.GetComponent<TextField>();
        if (textField != null)
        {
            return textField;
        }

        if (gameObject.GetComponent<Text>() == null && gameObject.GetComponent<TMP_Text>() == null)
        {
            return null;
        }

        return gameObject.AddComponent<TextField>();
    }

    private void FindText()
    {
        if (_uiText == null && _tmpText == null)
        {
            _uiText = GetComponent<Text>();
            _tmpText = GetComponent<TMP_Text>();
        }
    }
}
