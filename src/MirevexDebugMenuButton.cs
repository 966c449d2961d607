using System;

/// <summary>
/// A button of a developer menu: either runs an action or opens a submenu. The label is fixed
/// text, text built when read, or the submenu's name.
/// </summary>
public class MirevexDebugMenuButton
{
    private readonly MirevexDebugMenu _menu;
    private readonly string _label;
    private readonly Func<string> _labelFunction;
    private readonly Action _action;
    private readonly MirevexDebugMenu _submenu;

    public MirevexDebugMenuButton(MirevexDebugMenu menu, string label, Action action)
    {
        _menu = menu;
        _label = label;
        _action = action;
    }

    public MirevexDebugMenuButton(MirevexDebugMenu menu, Func<string> labelFunction, Action action)
    {
        _menu = menu;
        _labelFunction = labelFunction;
        _action = action;
    }

    public MirevexDebugMenuButton(MirevexDebugMenu menu, MirevexDebugMenu submenu)
    {
        _menu = menu;
        _submenu = submenu;
    }

    public string _pLabel
    {
        get
        {
            if (_labelFunction != null)
            {
                return _labelFunction();
            }
            if (_submenu != null)
            {
                return _submenu._pName;
            }
            return _label;
        }
    }

    /// <summary>
    /// Runs the button's action and returns the menu to show next: the submenu for a submenu
    /// button, else the button's own menu.
    /// </summary>
    public MirevexDebugMenu Press()
    {
        if (_action != null)
        {
            _action();
        }
        return _submenu ?? _menu;
    }
}
