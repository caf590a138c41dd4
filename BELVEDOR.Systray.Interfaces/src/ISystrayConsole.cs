using System;
using System.Windows.Forms;

namespace BELVEDOR.Systray.Interfaces;

/// <summary>
/// Section in tray menu where menuitem should be placed
/// </summary>
public enum ConsoleTrayMenuSection
{
    /// <summary>
    /// Plugin section
    /// </summary>
    PluginSection,

    /// <summary>
    /// Base section containing open console, open pro app
    /// </summary>
    BaseSection,

    /// <summary>
    /// Close section containing exit menu item
    /// </summary>
    CloseSection
}

/// <summary>
/// This interface would be implemented by plugin to interact with systray
/// </summary>
public interface ISystrayConsole
{
    /// <summary>
    /// Plugin can add tray menu item in systray using this function
    /// </summary>
    /// <param name="menuItemText">Text of menu item</param>
    /// <param name="menuSection"> <see cref="ConsoleTrayMenuSection"/> , <see cref="ConsoleTrayMenuSection.PluginSection"/> is preferred choice</param>
    /// <param name="clickEvent">Event that will be triggered when user clicks on tray menu item</param>
    /// <returns>ToolStripMenuItem reference that can be further used to de-register/remove event</returns>
    ToolStripMenuItem AddTrayMenuItem(string menuItemText, ConsoleTrayMenuSection menuSection, EventHandler clickEvent);

    /// <summary>
    /// Will add BELVEDOR icon in systray
    /// <remarks>Systray Console would not show unless this is added </remarks>
    /// </summary>
    void AddSystrayIcon();

    /// <summary>
    /// Open console menu item would be available
    /// </summary>
    ToolStripMenuItem AddOpenConsoleMenuItem();

    /// <summary>
    /// Shows the thick client described by <see cref="IThickClientDetails"/> on double click
    /// </summary>
    /// <returns>true if details are registered succesfully</returns>
    bool AddShowThickClientOnDoubleClick();

    /// <summary>
    /// Exit menu item would be added, clicking on this would close thick client/belvedor also could be exited
    /// </summary>
    ToolStripMenuItem AddExitMenuItem();
}
