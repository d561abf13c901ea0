/*
 * Plain data for one menu line: a label, an optional action and optional nested entries.
 */
using System;
using System.Collections.Generic;

public class ContextMenuEntry
{
    public string Label;
    public Action Callback;
    public List<ContextMenuEntry> SubItems;

    public ContextMenuEntry(string label, Action callback = null, List<ContextMenuEntry> subItems = null)
    {
        Label = label;
        Callback = callback;
        SubItems = subItems;
    }
}
