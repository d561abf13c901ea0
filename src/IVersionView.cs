using System;

/// <summary>
/// Editor of a clip version's parameters.
/// </summary>
public interface IVersionView
{
    event Action OnEdited;
}
