/*
 * Keeps named groups of auto-sizing text controls so that every member of a group shows the same
 * font size, the smallest size any member prefers. A control finds its container by walking up its
 * parent chain and joins the group named by its AutoSizeGroup. It then reports each new preferred
 * size through UpdatePreferredSize, which applies the group minimum to all members. All group
 * bookkeeping happens under a lock on the group dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XFControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AutoFontSizeView : ContentView
    {
        /// <summary>
        /// Maps a group name to its members and their cached minimum; a group is dropped once its
        /// last member leaves.
        /// </summary>
        Dictionary<string, GroupInfo> _autoSizeGroups = new Dictionary<string, GroupInfo>();

        class GroupInfo {
            /// <summary>
            /// Set when membership changes, so the next update reapplies the minimum to every
            /// member even if the minimum itself did not move.
            /// </summary>
            public bool groupChanged = false;
            public IAutoFontSizeControl minControl = null;
            public double minSize = double.NaN;
            public List<IAutoFontSizeControl> controls = new List<IAutoFontSizeControl>();
        }

        public AutoFontSizeView()
        {
        }

        /// <summary>
        /// A control with an empty group name is never added to a group, so nothing is done for it.
        /// </summary>
        public void RemoveFromAutoSizeGroup(IAutoFontSizeControl autoSizeControl)
        {
            string group = autoSizeControl.AutoSizeGroup;
            if (group.Length > 0) {
                lock (_autoSizeGroups) {
                    GroupInfo groupInfo;
                    if (_autoSizeGroups.TryGetValue(group, out groupInfo)) {
                        groupInfo.controls.RemoveAll(ctrl => ctrl == autoSizeControl); 
                        groupInfo.groupChanged = true;
                        if (!(groupInfo.controls.Count > 0)) {
                            _autoSizeGroups.Remove(group);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nearest AutoFontSizeView ancestor after adding the control to it, or null if
        /// no ancestor is one, including when the control has no parent yet.
        /// </summary>
        public static AutoFontSizeView AddControlToAutoSizeView(IAutoFontSizeControl control)
        {
            Element element = control.Parent;
            while (element != null)
            {
                if (element is AutoFontSizeView view) {
                    view.AddToAutoSizeGroup(control);
                    return view;
                }     
                element = element.Parent;
            }

            return null;
        }

        public void AddToAutoSizeGroup(IAutoFontSizeControl autoSizeControl)
        {
            string group = autoSizeControl.AutoSizeGroup;
            if (group.Length > 0) {
                lock (_autoSizeGroups) {
                    GroupInfo groupInfo;
                    if (!_autoSizeGroups.TryGetValue(group, out groupInfo)) {
                        groupInfo = new GroupInfo();
                        _autoSizeGroups[group] = groupInfo;
                    }
                    // Adding the same control twice leaves a single entry and does not mark the
                    // group changed.
                    if (!groupInfo.controls.Contains(autoSizeControl)) {
                        groupInfo.controls.Add(autoSizeControl);
                        groupInfo.groupChanged = true;
                    }
                }
            }
        }

        public void UpdatePreferredSize(IAutoFontSizeControl control)
        {
            lock (_autoSizeGroups) {
                bool update = false;
                GroupInfo groupInfo;
                // Worked example: members A at 20 and B at 14, so B is the minimum. If B then
                // prefers 24, the first branch rescans and picks A, and every member is set to 20.
                if (_autoSizeGroups.TryGetValue(control.AutoSizeGroup, out groupInfo)) {
                    // Only a grown or lost minimum needs a full rescan; a shrunk one is handled by the
                    // next branch.
                    if (groupInfo.minControl == control && (groupInfo.minSize < control.PreferredFontSize || double.IsNaN(control.PreferredFontSize))) {
                        // If the control with current minimum preferred font size changed, and the new font size is larger, we need to recheck all controls
                        groupInfo.minSize = double.NaN;
                        foreach (IAutoFontSizeControl ctrl in groupInfo.controls) {
                            if (ctrl.PreferredFontSize < groupInfo.minSize || double.IsNaN(groupInfo.minSize)) {
                                groupInfo.minSize = ctrl.PreferredFontSize;;
                                groupInfo.minControl = ctrl;
                            }
                        }
                        update = true;
                    }
                    else if (control.PreferredFontSize < groupInfo.minSize || double.IsNaN(groupInfo.minSize)) {
                        // In this case, the current control has a smaller new font size
                        groupInfo.minSize = control.PreferredFontSize;
                        groupInfo.minControl = control;
                        update = true;
                    }
                    else if (groupInfo.groupChanged) {
                        // In this case, a control was added or removed from the group
                        update = true;
                    }
                    if (update) {
                        foreach (IAutoFontSizeControl ctrl in groupInfo.controls) {
                            // A NaN minimum means no member has a usable size yet, so font sizes
                            // are left as they are.
                            if (!double.IsNaN(groupInfo.minSize)) {
                                ctrl.FontSize = groupInfo.minSize;
                            }
                        }
                        groupInfo.groupChanged = false;
                    }
                }
                else {
                    // A control whose group is not registered, such as one with an empty group
                    // name, just gets its own preferred size; NaN leaves its font unchanged.
                    double ps = control.PreferredFontSize;
                    if (!double.IsNaN(ps)) {
                        control.FontSize = ps;
                    }
                }
            }
        }
    }
}
