/*
 * Keeps a cache of task pane items, one for each pane type. Initialize must run before GetItem,
 * because the dictionary is null until then. After Dispose, Initialize must run again before
 * GetItem is used. GetItem creates an item and lets the caller configure it only on the first
 * request for a type. ShowTaskPane then shows the pane and, if asked, gives it focus.
 */
using System;
using System.Collections.Generic;
using AddinExpress.MSO;
using AddinExpress.XL;

namespace AddinExpress.AddIns.XL
{
    /// <summary>
    /// Holds one task pane item for each pane type, made and configured on first request.
    /// </summary>
    public static class XlTaskPanesManager
    {
        private static Dictionary<Type, ADXExcelTaskPanesCollectionItem> items;

        public static void Initialize()
        {
            items = new Dictionary<Type, ADXExcelTaskPanesCollectionItem>();
        }

        public static ADXExcelTaskPanesCollectionItem GetItem(Type taskPaneType, Action<ADXExcelTaskPanesCollectionItem> configure)
        {
            ADXExcelTaskPanesCollectionItem item;
            // If configure throws, the item is never added, so the next request for that type
            // creates and configures a new one.
            if (!items.TryGetValue(taskPaneType, out item))
            {
                item = new ADXExcelTaskPanesCollectionItem(ADXAddinModule.CurrentInstance, taskPaneType);
                configure(item);
                items.Add(taskPaneType, item);
            }
            return item;
        }

        public static void ShowTaskPane(ADXExcelTaskPanesCollectionItem item, bool activate)
        {
            item.ShowTaskPane();
            // Activate and Focus act on TaskPaneInstance, which this code reads only after
            // ShowTaskPane has run.
            if (activate)
            {
                item.TaskPaneInstance.Activate();
                item.TaskPaneInstance.Focus();
            }
        }

        /// <summary>Closes every pane and forgets the items.</summary>
        public static void Dispose()
        {
            if (items == null)
            {
                return;
            }
            foreach (ADXExcelTaskPanesCollectionItem item in items.Values)
            {
                // A pane that was never shown may have no instance or container, so those are
                // skipped. Disposing the container closes the pane.
                if (item.TaskPaneInstance != null && item.TaskPaneInstance.ContainerControl != null)
                {
                    item.TaskPaneInstance.ContainerControl.Dispose();
                }
            }
            items = null;
        }
    }
}
