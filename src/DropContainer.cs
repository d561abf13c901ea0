using UnityEngine;

/// <summary>
/// Marks a list that accepts dragged rows.
/// </summary>
public class DropContainer : MonoBehaviour
{
    public enum ContainerType
    {
        Entities,
        Keys
    }

    public ContainerType containerType;
}
