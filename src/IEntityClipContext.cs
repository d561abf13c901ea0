/// <summary>
/// An entity that can be placed in a clip.
/// </summary>
public interface IEntityClipContext : IEntityContext
{
    bool IsVisible { get; set; }
}
