/// <summary>
/// A scene object that shows when it is selected.
/// </summary>
public interface ISelectableObject
{
    void Select();
    void Deselect();
}
