/*
 * Base content control for a page layout built around a Drawer, where most members are virtual
 * no-ops for subclasses to fill in. The concrete helpers forward orientation, manipulation locking
 * and position changes to the Drawer. Subclasses assign Drawer and raise SelectionChanged and
 * HideMainContent through the protected On methods.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Facebook.Common.UI.Controls {
    public class MainLayout : ContentControl {
        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler HideMainContent;

        #region Fields

        public virtual Drawer Drawer { get; protected set; }
        public bool IsInSearchMode { get; set; }
        public bool IsContentPanelInViewPort { get; protected set; }
        #endregion

        #region Methods

        public virtual void ExitSearch(bool forceExit = false) { }
        public virtual void HideSearch() { }
        public virtual void SetSearch(string searchTerm) { }
        public virtual void InitializeDrawerPanels() { }
        public virtual void Refresh() { }

        public void DisableManipulation(bool disable = false) {
            if (Drawer != null)
                Drawer.DisableManipulation = disable;
        }

        public void UpdateOrientation(PageOrientation orientation) {
            if (Drawer != null)
                Drawer.UpdateOrientation(orientation);
        }

        /// <summary>
        /// Unlike DisableManipulation and UpdateOrientation, this does not check Drawer for null,
        /// so Drawer must be set before it is called.
        /// </summary>
        public void SetPosition(Drawer.Position position, bool hideMainContent = false, Action callback = null,
            bool suppressEvent = false) {

            if (callback != null) {
                // The handler is declared before it is assigned so the lambda can refer to itself
                // and unsubscribe, which makes the callback run once, on the first PositionChanged
                // that follows.
                EventHandler<PositionEventArgs> callbackHandler = null;
                callbackHandler = (sender, args) => {
                    Drawer.PositionChanged -= callbackHandler;
                    callback();
                };
                Drawer.PositionChanged += callbackHandler;
            }

            Drawer.SetDrawerPosition(position, hideMainContent, suppressEvent);
        }

        public virtual void SetDrawerEnabled(bool enabled) { }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
        }

        protected void OnHideMainContent() {
            if (HideMainContent != null)
                HideMainContent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises SelectionChanged with empty removed and added lists, so handlers learn only that
        /// the selection changed, not what changed.
        /// </summary>
        protected void OnSelectionChanged() {
            if (SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs(new List<Drawer.Position>(), new List<Drawer.Position>()));
        }

        #endregion

    }
}
