using System.Collections.Generic;

/// <summary>
/// A component that offers entries for the right-click context menu.
/// </summary>
public interface IContextMenuProvider
{
    List<ContextMenuEntry> GetMenuItems();
}
