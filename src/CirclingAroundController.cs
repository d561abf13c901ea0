/*
 * Forwards each edit from a circling-around view into a settings table. The constructor subscribes
 * one handler per view event, and every handler writes one field of the table. Until SetContext
 * runs, edits go into a default table of the controller's own, which SetContext then replaces.
 */
using UnityEngine;

public class CirclingAroundController
{
    private CirclingAroundView _view;
    private CirclingAroundContext _context;
    private CirclingAroundTable _table = new();

    public CirclingAroundController(CirclingAroundView view)
    {
        _view = view;

        _view.OnAltitudeChanged += HandleAltitudeEdited;
        _view.OnClipTimeChanged += HandleClipTimeEdited;
        _view.OnFlightAngleChanged += HandleFlightAngleEdited;
        _view.OnReverseChanged += HandleReverseToggled;
        _view.OnSmoothEaseChanged += HandleSmoothEaseToggled;
        _view.OnRadiusChanged += HandleRadiusChanged;
        _view.OnSideTiltChanged += HandleSideTiltChanged;
    }

    public void SetContext(CirclingAroundContext context)
    {
        _context = context;
        // Throws InvalidCastException if the context's table is of another type.
        _table = (CirclingAroundTable)_context.Table;
    }
    
    private void HandleAltitudeEdited(int val) { _table.Altitude = val; }
    private void HandleClipTimeEdited(int val) { _table.ClipTime = val; }
    private void HandleFlightAngleEdited(int val) { _table.FlightAngle = val; }
    private void HandleReverseToggled(bool val) { _table.Reverse = val; }
    private void HandleSmoothEaseToggled(bool val) { _table.SmoothEase = val; }
    /// <summary>
    /// RoundToInt rounds halves to even, so 2.5 stores 2 and 3.5 stores 4.
    /// </summary>
    private void HandleRadiusChanged(float val) { _table.Radius = Mathf.RoundToInt(val); }
    private void HandleSideTiltChanged(float val) { _table.SideTilt = Mathf.RoundToInt(val); }

    public CirclingAroundContext GetCurrentContext() => _context;
}
