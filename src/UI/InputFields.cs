using System;
using Il2CppInterop.Runtime;
using TMPro;
using UnityEngine.Events;

namespace RenteVik.DirectConnect.UI;

/// <summary>
/// The game's TMP input fields keep listeners wired at design time; resetting them avoids double events and
/// leaves a single submit action of our own. Errors are shown through the field's placeholder label.
/// </summary>
internal static class InputFields
{
    /// <summary>
    /// A characterLimit of 0 means no limit, as in TMP.
    /// </summary>
    public static void Reset(TMP_InputField field, TMP_InputField.ContentType type, int characterLimit, Action<string> onSubmit)
    {
        field.text = string.Empty;
        field.onSubmit = new TMP_InputField.SubmitEvent();
        field.onEndEdit = new TMP_InputField.SubmitEvent();
        field.onValueChanged = new TMP_InputField.OnChangeEvent();
        field.onSelect = new TMP_InputField.SelectionEvent();
        field.onDeselect = new TMP_InputField.SelectionEvent();
        field.onValidateInput = null;
        field.inputValidator = null;
        field.lineType = TMP_InputField.LineType.SingleLine;
        field.contentType = type;
        field.characterLimit = characterLimit;
        // The managed action has to be converted into an Il2Cpp UnityAction. After the resets
        // above, it is the field's only submit listener.
        field.onSubmit.AddListener(DelegateSupport.ConvertDelegate<UnityAction<string>>(onSubmit));
        field.ForceLabelUpdate();
    }

    public static void SetPlaceholder(TMP_InputField field, string value)
    {
        if (field == null || field.placeholder == null)
        {
            return;
        }

        // A placeholder without a TMP_Text component keeps its text.
        TMP_Text placeholder = field.placeholder.GetComponent<TMP_Text>();
        if (placeholder != null)
        {
            placeholder.text = value;
        }
    }

    public static void ShowError(TMP_InputField field, string message)
    {
        if (field == null)
        {
            return;
        }

        // The text is emptied first because the placeholder shows only while the text is empty.
        field.text = string.Empty;
        SetPlaceholder(field, message);
        // Focus returns to the field so the value can be typed again.
        field.Select();
    }
}
