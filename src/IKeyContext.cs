/// <summary>
/// An entity that can be a key of a clip.
/// </summary>
public interface IKeyContext : IEntityClipContext
{
    SegmentType SegmentType { get; set; }
}
