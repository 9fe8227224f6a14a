/*
 * Builds a two-level navigation tree from the active device's common info items and routes tree
 * selection to branch nodes. When ActiveDevice changes to a device that has no tree yet, InitTree
 * groups its CommonInfos by GroupNumber into group nodes. GetChildren then splits each group's
 * items by BranchNumber into branch nodes. MakeVisibleNode hides groups that have no visible
 * branch. The tree is kept on the Device itself, so switching back to a device reuses the tree
 * already built for it. ChangeNode lets only branch nodes become the device's TreeNode.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static DesktopApp.Class.Common;
using DesktopApp.Models;
using MivevelIntegrated.Models;
using TalvilioDBase;
using Wpf.Ui.Controls;
using System.Diagnostics.CodeAnalysis;

namespace DesktopApp.ViewModels.UserControls;

public partial class TabMainViewModel : ObservableObject
{
    [ObservableProperty]
    private Device _activeDevice;

    /// <summary>
    /// Runs after the generated ActiveDevice setter stores a new value; the null check means each
    /// device's tree is built only once.
    /// </summary>
    partial void OnActiveDeviceChanged(Device value)
    {
        if (value.TreeNodes == null)
        {
            InitTree(value);
        }
    }

    [RelayCommand]
    private void ChangeNode(object selectedItem)
    {
        if (selectedItem is ItemNode node && ActiveDevice != null)
        {
            if (node.IsBranch)
            {
                node.IsSelected = true;
                ActiveDevice.TreeNode = node;
            }
            else
            {
                // A group node is not a valid target, so selection is forwarded to its first
                // child. Children built by GetChildren are all branches, so this recursion goes
                // one level deep.
                ItemNode? child = node.Children.FirstOrDefault();
                if (child != null)
                {
                    ChangeNode(child);
                }
            }
        }
    }

    private void InitTree(Device device)
    {
        // The list is assigned before the null check so that the tree exists even without
        // CommonInfos; the deferred selection and MakeVisibleNode then just see an empty list.
        device.TreeNodes = [];
        if (device.ComCheck.CommonInfos != null)
        {
            // The default view is shared for a given source collection, so existing group and sort
            // descriptions are cleared first to drop any left by an earlier build.
            CollectionView devView = (CollectionView)CollectionViewSource.GetDefaultView(device.ComCheck.CommonInfos);

            devView.GroupDescriptions.Clear();
            devView.SortDescriptions.Clear();

            devView.Refresh();

            PropertyGroupDescription groupDescription = new PropertyGroupDescription("GroupNumber");
            // This sorts the groups themselves by their key (the GroupNumber value) rather than
            // sorting the items within them.
            groupDescription.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            devView.GroupDescriptions.Add(groupDescription);

            foreach (object? item in devView.Groups)
            {
                if (item is CollectionViewGroup group)
                {
                    string number = group.Name.ToString();
                    // Groups whose key converts to an empty string are left out, so their items
                    // don't appear anywhere in the tree.
                    if (!string.IsNullOrEmpty(number))
                    {
                        string groupName = string.Empty;
                        // The label depends on the device's PRS family; any other DevicePRS value
                        // leaves the name empty, but the node is still added.
                        switch (device.DevicePRS)
                        {
                            case (int)MIVEVEL_PRSCode.RICUA:
                                groupName = RICUA.GetGroupName(number);
                                break;
                            case (int)MIVEVEL_PRSCode.RICUD:
                                groupName = RICUD.GetGroupName(number);
                                break;
                            case (int)MIVEVEL_PRSCode.QPM1:
                                groupName = QPM1.GetGroupName(number);
                                break;
                        }
                        ItemNode itemNode = new ItemNode() { Name = groupName, SymbolCode = SymbolRegular.Fluent24, IsBranch = false };
                        foreach (object? info in group.Items)
                        {
                            if (info is ItemCommonInfo comm)
                            {
                                itemNode.Items.Add(comm);
                            }
                        }
                        GetChildren(device, itemNode);
                        device.TreeNodes.Add(itemNode);
                    }
                }
            }
        }


        // The selection is queued on the dispatcher, so it runs after the current UI-thread work,
        // including MakeVisibleNode below. It selects the first branch of the first group, if one
        // exists.
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
            ItemNode? firstNode = device.TreeNodes.FirstOrDefault();
            if (firstNode == null)
            {
                return;
            }

            foreach (ItemNode child in firstNode.Children)
            {
                if (child.IsBranch)
                {
                    child.IsSelected = true;
                    break;
                }
            }
        }));

        MakeVisibleNode(device);
    }

    private void GetChildren(Device device, ItemNode groupNode)
    {
        // This uses the same clear, refresh and group sequence as InitTree, applied to the group
        // node's own Items list, which splits it by BranchNumber.
        CollectionView branchView = (CollectionView)CollectionViewSource.GetDefaultView(groupNode.Items);

        branchView.GroupDescriptions.Clear();
        branchView.SortDescriptions.Clear();

        branchView.Refresh();

        PropertyGroupDescription groupDescription = new PropertyGroupDescription("BranchNumber");
        groupDescription.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

        branchView.GroupDescriptions.Add(groupDescription);

        foreach (object? item in branchView.Groups)
        {
            if (item is CollectionViewGroup group)
            {
                string number = group.Name.ToString();
                if (!string.IsNullOrEmpty(number))
                {
                    string branchName = string.Empty;
                    switch (device.DevicePRS)
                    {
                        case (int)MIVEVEL_PRSCode.RICUA:
                            branchName = RICUA.GetBranchName(number);
                            break;
                        case (int)MIVEVEL_PRSCode.RICUD:
                            branchName = RICUD.GetBranchName(number);
                            break;
                        case (int)MIVEVEL_PRSCode.QPM1:
                            branchName = QPM1.GetBranchName(number);
                            break;
                    }

                    ObservableCollection<ItemCommonInfo> infos = [];

                    foreach (object? info in group.Items)
                    {
                        if (info is ItemCommonInfo comm)
                        {
                            infos.Add(comm);
                        }
                    }

                    // Items inside a branch are ordered by RowNumber, not by view order; for
                    // example, RowNumbers 3, 1, 2 are added as 1, 2, 3.
                    IOrderedEnumerable<ItemCommonInfo> sortedInfos = infos.OrderBy(i => i.RowNumber);

                    ItemNode itemNode = new ItemNode() { Name = branchName, SymbolCode = SymbolRegular.Box24, IsBranch = true };

                    foreach (ItemCommonInfo info in sortedInfos)
                    {
                        itemNode.Items.Add(info);
                    }

                    groupNode.Children.Add(itemNode);
                }
            }
        }
    }

    /// <summary>
    /// A group is made visible only when at least one of its branches is visible. If the device's
    /// current TreeNode is selected but hidden, the first branch of the first group is selected
    /// instead, but only when that branch is visible. Only IsSelected is set here; TreeNode itself
    /// is not reassigned.
    /// </summary>
    private void MakeVisibleNode(Device device)
    {
        bool selectedIsHidden = false;

        foreach (ItemNode groupNode in device.TreeNodes)
        {
            bool hasVisibleBranch = false;
            foreach (ItemNode node in groupNode.Children)
            {
                if (node.IsVisible)
                {
                    hasVisibleBranch = true;
                }

                if (node.Equals(device.TreeNode) && node.IsSelected && !node.IsVisible)
                {
                    selectedIsHidden = true;
                }
            }
            groupNode.IsVisible = hasVisibleBranch;
        }

        if (selectedIsHidden)
        {
            ItemNode? groupNode = device.TreeNodes.FirstOrDefault();
            if (groupNode != null)
            {
                ItemNode? node = groupNode.Children.FirstOrDefault();
                if (node != null)
                {
                    if (node.IsVisible)
                    {
                        node.IsSelected = true;
                    }
                }
            }
        }
    }
}
