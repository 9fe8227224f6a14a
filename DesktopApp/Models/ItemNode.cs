/*
 * Observable models for a tree and for grid rows. ItemNode nodes nest through Children and carry
 * ItemCommonInfo entries in Items, plus an icon and flags for visibility, expansion, selection and
 * branch type. ChItem is one grid row filled by DataGridView with the items shown across channels.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalvilioDBase;
using System.Collections.ObjectModel;
using Wpf.Ui.Controls;

namespace DesktopApp.Models
    {
    public partial class ItemNode : ObservableObject
        {
        [ObservableProperty]
        private SymbolRegular _symbolCode;

        [ObservableProperty]
        private bool _isVisible = true;

        [ObservableProperty]
        private bool _isExpanded = true;

        [ObservableProperty]
        private bool _isSelected;

        /// <summary>
        /// 树状/柱状
        /// </summary>
        [ObservableProperty]
        private bool _isBranch;

        [ObservableProperty]
        private string _name;

        /// <summary>
        /// 当该节点为树状类型时，无信息体
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ItemCommonInfo> _items;

        [ObservableProperty]
        private ObservableCollection<ItemNode> _children;

        /// <summary>
        /// Both collections start empty, so bindings and adds never meet null.
        /// </summary>
        public ItemNode()
            {
            Items = [];
            Children = [];
            }
        }

    public partial class ChItem : ObservableObject
        {
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ItemCount))]
        private ObservableCollection<ItemCommonInfo> _Items;

        /// <summary>
        /// ItemCount is computed on each read. Its change is raised only when the Items collection
        /// is replaced, not when entries are added to or removed from it.
        /// </summary>
        public int ItemCount => Items.Count;

        [ObservableProperty]
        private string _Name = string.Empty;

        public ChItem()
            {
            Items = [];
            }
        }
    }
