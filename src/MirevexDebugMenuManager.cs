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
    /// Adds the menu (a menu already registered is not added again). A caller that rebuilds its
    /// menu unregisters the old one by name first.
    /// </summary>
    public static void RegisterRootDebugMenu(MirevexDebugMenu menu)
    {
        if (menu == null || _rootMenus.Contains(menu))
        {
            return;
        }
        _rootMenus.Add(menu);
    }

    /// <summary>
    /// Removes every root menu of that name.
    /// </summary>
    public static void UnregisterRootDebugMenu(string name)
    {
        _rootMenus.RemoveAll(menu => menu._pName == name);
    }
}
