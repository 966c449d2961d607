using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// The developer menus shown at the top level, in the order registered.
/// </summary>
public static class MirevexDebugMenuManager
{
    private static readonly List<MirevexDebugMenu> _rootMenus = new List<MirevexDebugMenu>();
    private static readonly ReadOnlyCollection<MirevexDebugMenu> _rootMenusReadOnly = _rootMenus.AsReadOnly();

    public static IReadOnlyList<MirevexDebugMenu> _pRootMenus
    {
        get { return _rootMenusReadOnly; }
    }

    /// <summary>
    /// Adds the menu. A menu of the same name takes the place of the one registered before, as a
    /// scene's object registers its menu again each time the scene loads.
    /// </summary>
    public static void RegisterRootDebugMenu(MirevexDebugMenu menu)
    {
        if (menu == null)
        {
            return;
        }
        int index = _rootMenus.FindIndex(registered => registered._pName == menu._pName);
        if (index < 0)
        {
            _rootMenus.Add(menu);
        }
        else
        {
            _rootMenus[index] = menu;
        }
    }

    /// <summary>
    /// Removes every root menu of that name.
    /// </summary>
    public static void UnregisterRootDebugMenu(string name)
    {
        _rootMenus.RemoveAll(menu => menu._pName == name);
    }
}
