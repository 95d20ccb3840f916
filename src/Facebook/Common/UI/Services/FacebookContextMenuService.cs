/*
 * Wraps the toolkit's ContextMenuService and remembers the most recently fetched or assigned menu
 * in one static field. HideCurrentContextMenu can then close that menu from anywhere.
 */
using Microsoft.Phone.Controls;
using System.Windows;

namespace Facebook.Common.UI.Services
{
    public static class FacebookContextMenuService
    {
        #region Variables
        private static ContextMenu currentContextMenu;
        #endregion

        public static ContextMenu GetContextMenu(DependencyObject element)//:the ContextMenu reference of the element object is obtained by GetContextMenu(DependencyObject element)
        {
            var menu = ContextMenuService.GetContextMenu(element);
            // A null result leaves the remembered menu unchanged.
            if (menu != null)
            {
                currentContextMenu = menu;
            }
            return menu;
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            ContextMenuService.SetContextMenu(element, value);
            // Unlike GetContextMenu, this also stores a null value, which clears the remembered
            // menu.
            currentContextMenu = value;
        }

        public static bool HideCurrentContextMenu()
        {
            // Closes and forgets the menu only when it is open; a closed menu stays remembered and
            // false is returned.
            if (currentContextMenu != null && currentContextMenu.IsOpen)
            {
                currentContextMenu.IsOpen = false;
                currentContextMenu = null;
                return true;
            }

            return false;
        }
    }
}
