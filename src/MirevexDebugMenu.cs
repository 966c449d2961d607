using System;
using System.Collections.Generic;

/// <summary>
/// A developer menu: a name, its buttons in the order added, and info texts shown above them.
/// </summary>
public class MirevexDebugMenu
{
    private class InfoText
    {
        public Func<string> _function;
        public bool _refreshEachTime;
    }

    private readonly string _name;
    private readonly List<MirevexDebugMenuButton> _buttons = new List<MirevexDebugMenuButton>();
    private readonly List<InfoText> _infoTexts = new List<InfoText>();

    public MirevexDebugMenu(string name)
    {
        _name = name;
    }

    public string _pName
    {
        get { return _name; }
    }

    /// <summary>
    /// Lay the buttons out in one column instead of a grid.
    /// </summary>
    public bool _pIsSingleColumn { get; set; }

    public IReadOnlyList<MirevexDebugMenuButton> _pButtons
    {
        get { return _buttons; }
    }

    public void AddButton(MirevexDebugMenuButton button)
    {
        if (button != null)
        {
            _buttons.Add(button);
        }
    }

    /// <summary>
    /// Adds a text built by the function. With refreshEachTime it is built again each time the
    /// menu's info text is read; otherwise once, on the first read.
    /// </summary>
    public void AddInfoTextFunction(Func<string> infoTextFunction, bool refreshEachTime)
    {
        if (infoTextFunction != null)
        {
            _infoTexts.Add(new InfoText { _function = infoTextFunction, _refreshEachTime = refreshEachTime });
        }
    }
}
