// Stand-in for UnityEngine.Events, uGUI (UnityEngine.UI) and TextMeshPro (TMPro): only the members that
// Direct Connect and the game's stand-in use. See README.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>An event without arguments.</summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }

    /// <summary>An event with one argument.</summary>
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in _listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas.</summary>
    public abstract class Graphic : MonoBehaviour
    {
    }

    /// <summary>A clickable button.</summary>
    public sealed class Button : MonoBehaviour
    {
        /// <summary>
        /// In this stub, onClick runs only when Invoke is called, because there is no pointer
        /// handling or interactable check; uGUI's Button raises it on a click while active and
        /// interactable.
        /// </summary>
        public ButtonClickedEvent onClick = new();

        public sealed class ButtonClickedEvent : UnityEvent
        {
        }
    }
}

namespace TMPro
{
    /// <summary>A TextMeshPro label.</summary>
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = string.Empty;
        public float fontSize = 36f;
        public float fontSizeMin;
        public float fontSizeMax;
        public bool enableAutoSizing;
    }

    /// <summary>A TextMeshPro input field; its label shows the text, its placeholder shows while the text is empty.</summary>
    public sealed class TMP_InputField : UnityEngine.MonoBehaviour
    {
        private string _text = string.Empty;

        public TMP_Text? textComponent;
        public UnityEngine.UI.Graphic? placeholder;
        public SubmitEvent onSubmit = new();
        public SubmitEvent onEndEdit = new();
        public OnChangeEvent onValueChanged = new();
        public SelectionEvent onSelect = new();
        public SelectionEvent onDeselect = new();
        public OnValidateInput? onValidateInput;
        public UnityEngine.Object? inputValidator;
        public LineType lineType = LineType.SingleLine;
        public ContentType contentType = ContentType.Standard;
        public int characterLimit;

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public enum ContentType
        {
            Standard,
            Password,
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline,
        }

        public bool isFocused { get; private set; }

        public string text
        {
            get => _text;
            set
            {
                _text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
                onValueChanged.Invoke(_text);
                ForceLabelUpdate();
            }
        }

        public void ForceLabelUpdate()
        {
            if (textComponent != null)
            {
                textComponent.text = contentType == ContentType.Password ? new string('*', _text.Length) : _text;
            }

            if (placeholder != null)
            {
                placeholder.enabled = _text.Length == 0;
            }
        }

        /// <summary>
        /// Select sets focus at once here, whereas TextMeshPro's field becomes focused only when
        /// its activation runs in a later update.
        /// </summary>
        public void Select() => isFocused = true;

        /// <summary>
        /// clearSelection is ignored here; in TextMeshPro it also clears the event system's current
        /// selection.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false) => isFocused = false;

        public sealed class SubmitEvent : UnityEvent<string>
        {
        }

        public sealed class OnChangeEvent : UnityEvent<string>
        {
        }

        public sealed class SelectionEvent : UnityEvent<string>
        {
        }
    }
}
