/*
 * Turns edits of a circling-around version's inputs into typed events. Text fields report when
 * editing ends and are parsed with the invariant culture, while toggles report on every change.
 * Each accepted edit raises its field's event and then OnEdited, in that order. Text that fails to
 * parse raises neither. SetValues fills the inputs from a stored row and sets the toggles without
 * notifying.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inputs of a circling-around version; each edit raises its own event, then OnEdited.
/// </summary>
public class CirclingAroundView : MonoBehaviour, IVersionView
{
    [SerializeField] private TMP_InputField altitudeInput;
    [SerializeField] private TMP_InputField clipTimeInput;
    [SerializeField] private TMP_InputField flightAngleInput;
    [SerializeField] private TMP_InputField radiusInput;
    [SerializeField] private TMP_InputField sideTiltInput;
    [SerializeField] private Toggle reverseToggle;
    [SerializeField] private Toggle smoothEaseToggle;

    public event Action<int> OnAltitudeChanged;
    public event Action<int> OnClipTimeChanged;
    public event Action<int> OnFlightAngleChanged;
    public event Action<bool> OnReverseChanged;
    public event Action<bool> OnSmoothEaseChanged;
    public event Action<float> OnRadiusChanged;
    public event Action<float> OnSideTiltChanged;
    public event Action OnEdited;

    private void Awake()
    {
        altitudeInput.onEndEdit.AddListener(text => EditInt(text, OnAltitudeChanged));
        clipTimeInput.onEndEdit.AddListener(text => EditInt(text, OnClipTimeChanged));
        flightAngleInput.onEndEdit.AddListener(text => EditInt(text, OnFlightAngleChanged));
        radiusInput.onEndEdit.AddListener(text => EditFloat(text, OnRadiusChanged));
        sideTiltInput.onEndEdit.AddListener(text => EditFloat(text, OnSideTiltChanged));
        reverseToggle.onValueChanged.AddListener(value => Edit(value, OnReverseChanged));
        smoothEaseToggle.onValueChanged.AddListener(value => Edit(value, OnSmoothEaseChanged));
    }

    /// <summary>
    /// Shows a version's stored values without raising events.
    /// </summary>
    public void SetValues(CirclingAroundTable table)
    {
        altitudeInput.text = table.Altitude.ToString(CultureInfo.InvariantCulture);
        clipTimeInput.text = table.ClipTime.ToString(CultureInfo.InvariantCulture);
        flightAngleInput.text = table.FlightAngle.ToString(CultureInfo.InvariantCulture);
        radiusInput.text = table.Radius.ToString(CultureInfo.InvariantCulture);
        sideTiltInput.text = table.SideTilt.ToString(CultureInfo.InvariantCulture);
        reverseToggle.SetIsOnWithoutNotify(table.Reverse);
        smoothEaseToggle.SetIsOnWithoutNotify(table.SmoothEase);
    }

    private void EditInt(string text, Action<int> handler)
    {
        // Accepts only digits with an optional sign and surrounding spaces, so "1,000" or "12.5"
        // fail and the edit is dropped without any event.
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            Edit(value, handler);
        }
    }

    private void EditFloat(string text, Action<float> handler)
    {
        // The point is the decimal separator and exponents are allowed, so "2.5" parses while
        // "2,5" is rejected.
        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
        {
            Edit(value, handler);
        }
    }

    private void Edit<T>(T value, Action<T> handler)
    {
        // The field's listener receives the value before OnEdited fires; with no field listener,
        // OnEdited still fires.
        handler?.Invoke(value);
        OnEdited?.Invoke();
    }
}
