/*
 * Flattens one or two container hierarchies, a main one and an optional system one, into an
 * indented list of rows for a TreeScrollView. Each row is a container, a set or a set group, and
 * three open-state sets decide which children are listed. RebuildData walks the trees and records
 * each row's indent and top offset, then the view calls back by row index through GetItemPrefab,
 * ItemCreated, ItemWillBeDestroyed and GetIndentLevel. Selections arrive through static global
 * events subscribed in Awake; each Select method clears competing selections, updates the contents
 * UI and opens the ancestors so the row can be scrolled to. Interactive paths and dispose handlers
 * wrap changes in a ControllablesSelectStateChange registered with UndoManager, and hierarchy
 * events only set a dirty flag that LateUpdate consumes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

using UltimateUtilities;

namespace UltimateCore
{
  /// <summary>
  /// Serves as the controller that the tree view queries for rows, and also overrides
  /// InitControllables to expose three actions (expand, collapse, deselect) that can be bound to
  /// the buttons below.
  /// </summary>
  public class ControllablesSetContainerContentsUI : GenericOptimizedScrollViewController, TreeScrollViewController
  {
    /// <summary>
    /// Awake makes this object the view's controller. RebuildData does nothing while this is null,
    /// so the rows stay empty until it is assigned.
    /// </summary>
    public TreeScrollView treeScrollView;
    /// <summary>
    /// Optional; when set, Awake registers it as a trigger of the expand action and OnDestroy
    /// deregisters it.
    /// </summary>
    public UnityEngine.UI.Button expandAllButton;
    public UnityEngine.UI.Button collapseAllButton;
    public UnityEngine.UI.Button deselectAllButton;
    /// <summary>
    /// Optional receiver of the current selection: the selected container, set or group is pushed
    /// into it, and a selected controllable is scrolled to in it.
    /// </summary>
    public ControllablesContentsUI controllablesContentsUI;

    /// <summary>
    /// Starting value of _totalSize in every rebuild, so the first row's top is at this offset.
    /// Example with padding 5, spacing 5 and a 30-high container prefab: the first row is at 5 and
    /// the next starts at 40.
    /// </summary>
    public float topPadding = 5;
    /// <summary>
    /// Added after every row's height, so each row's offset is the sum of all earlier heights plus
    /// one spacing per earlier row.
    /// </summary>
    public float itemSpacing = 5;

    /// <summary>
    /// The three prefabs serve twice: their rect heights drive the layout in the rebuild, and
    /// GetItemPrefab returns them by row type, so the layout matches what the view creates.
    /// </summary>
    public RectTransform controllablesSetContainerUIPrefab;
    public RectTransform controllablesSetUIPrefab;
    public RectTransform controllablesSetGroupUIPrefab;

    /// <summary>
    /// When false, no state change is created or registered, either in the interactive select paths
    /// or in the dispose handlers.
    /// </summary>
    public bool useUndo = true;

    /// <summary>
    /// Tells which of the three reference fields of an Item is filled in.
    /// </summary>
    protected enum ItemType
    {
      Container,
      ControllablesSet,
      ControllablesSetGroup
    }

    /// <summary>
    /// One row of the flattened tree; only the field that matches type is set, and the other two
    /// stay null.
    /// </summary>
    protected class Item
    {
      public ItemType type;
      public ControllablesSetContainer container;
      public ControllablesSet controllablesSet;
      public ControllablesSetGroup controllablesSetGroup;
    }

    /// <summary>
    /// Shared between every Begin...Dispose handler and its End...Dispose counterpart: the begin
    /// handler creates it and captures the start state, and the end handler captures the end state,
    /// registers it and clears it. The end handler therefore relies on the begin one having run
    /// first.
    /// </summary>
    protected ControllablesSelectStateChange _controllablesSelectStateChange;

    /// <summary>
    /// Rows in display order; a row's position here is the index the tree view passes to every
    /// callback.
    /// </summary>
    protected List<Item> items = new List<Item>();

    /// <summary>
    /// Open states survive rebuilds and are only changed by the toggles, the Make...Visible
    /// methods, ExpandAll and CollapseAll. Root containers are listed expanded whether or not they
    /// appear here.
    /// </summary>
    protected HashSet<ControllablesSetContainer> containerOpened = new HashSet<ControllablesSetContainer>();
    protected HashSet<ControllablesSet> setOpened = new HashSet<ControllablesSet>();
    protected HashSet<ControllablesSetGroup> groupOpened = new HashSet<ControllablesSetGroup>();

    /// <summary>
    /// Mapping between item indexes and indent levels.
    /// </summary>
    protected List<int> indexToIndentLevel = new List<int>();

    /// <summary>
    /// Lists the child groups of an open group, depth first, each one level deeper than its parent.
    /// A closed group lists nothing below it, even when its descendants are in groupOpened.
    /// </summary>
    protected virtual void RebuildGroupsDataRecursive(ControllablesSetGroup group, int indentLevel)
    {
      if (groupOpened.Contains(group))
      {
        foreach (ControllablesSetGroup childGroup in group.ControllableSetGroups)
        {
          items.Add(new Item()
          {
            type = ItemType.ControllablesSetGroup,
            controllablesSetGroup = childGroup,
          });

          // The group's own row is added before recursing, so its children follow it directly in
          // the list.
          indexToIndentLevel.Add(indentLevel + 1);
          // The offset is recorded before the height is added, so it is the row's top edge.
          indexToPosition.Add(_totalSize);
          _totalSize += controllablesSetGroupUIPrefab.rect.height + itemSpacing;

          RebuildGroupsDataRecursive(childGroup, indentLevel + 1);
        }
      }
    }

    /// <summary>
    /// Emits the container row, then, if it is expanded, its visible sets each followed by their
    /// groups, then its child containers recursively. Indents trace as: root 0, its set 1, that
    /// set's group 2, a child group 3, a child container 1. A null container adds nothing.
    /// </summary>
    protected virtual void RebuildDataRecursive(ControllablesSetContainer container, int indentLevel)
    {
      if (container != null)
      {
        items.Add(new Item()
        {
          type = ItemType.Container,
          container = container,
        });
        indexToIndentLevel.Add(indentLevel);
        indexToPosition.Add(_totalSize);
        _totalSize += controllablesSetContainerUIPrefab.rect.height + itemSpacing;

        // A root container is always listed expanded; ItemCreated also locks its toggle, so it
        // cannot be collapsed from the UI.
        if (containerOpened.Contains(container) || container.IsRoot)
        {
          // A disabled container still shows its own row and its child containers, but none of its
          // sets.
          if (container.Enabled)
          {
            foreach (ControllablesSet controllablesSet in container.ControllablesSets)
            {
              // Hidden sets and sets with no controllables are skipped together with all their
              // groups, even when they are in setOpened.
              if (controllablesSet.Visible && controllablesSet.GetTotalControllableCount() > 0)
              {
                items.Add(new Item()
                {
                  type = ItemType.ControllablesSet,
                  controllablesSet = controllablesSet,
                });
                indexToIndentLevel.Add(indentLevel + 1);
                indexToPosition.Add(_totalSize);
                _totalSize += controllablesSetUIPrefab.rect.height + itemSpacing;

                if (setOpened.Contains(controllablesSet))
                {
                  foreach (ControllablesSetGroup controllablesSetGroup in controllablesSet.ControllablesSetGroups)
                  {
                    items.Add(new Item()
                    {
                      type = ItemType.ControllablesSetGroup,
                      controllablesSetGroup = controllablesSetGroup,
                    });
                    // Groups directly under a set sit two levels below the container, one below
                    // the set.
                    indexToIndentLevel.Add(indentLevel + 2);
                    indexToPosition.Add(_totalSize);
                    _totalSize += controllablesSetGroupUIPrefab.rect.height + itemSpacing;

                    RebuildGroupsDataRecursive(controllablesSetGroup, indentLevel + 2);
                  }
                }
              }
            }
          }

          // Child containers are indented like the sets, one level below their parent.
          foreach (ControllablesSetContainer childContainer in container.Children)
          {
            RebuildDataRecursive(childContainer, indentLevel + 1);
          }
        }
      }
    }


    /// <summary>
    /// Rebuilds every row, indent and offset from scratch. It needs both the main container and the
    /// view; without either it returns and leaves the previous rows in place.
    /// </summary>
    protected virtual void RebuildData()
    {
      if (_controllablesSetContainer != null && treeScrollView != null)
      {
        // The view is cleared while items still holds the old rows, so a destroy callback made
        // during clearing can still look up its row by index.
        treeScrollView.Clear();

        // The offset accumulator is reset here and grows by one row height plus spacing for each
        // row added.
        _totalSize = topPadding;

        items.Clear();

        indexToIndentLevel.Clear();
        indexToPosition.Clear();

        RebuildDataRecursive(_controllablesSetContainer, 0);

        if (_systemSetContainer != null)
        {
          // The system hierarchy is appended after the whole main hierarchy, also at indent 0, so
          // both trees appear in one list.
          RebuildDataRecursive(_systemSetContainer, 0);
        }

        // Called last so the view reads complete items, indents and offsets.
        treeScrollView.InvalidateData();
      }
    }


    /// <summary>
    /// Returns null for an index past the end of the rows.
    /// </summary>
    public override RectTransform GetItemPrefab(int index)
    {
      if (index < items.Count)
      {
        switch (items[index].type)
        {
          case ItemType.Container:
            return controllablesSetContainerUIPrefab;
          case ItemType.ControllablesSet:
            return controllablesSetUIPrefab;
          case ItemType.ControllablesSetGroup:
            return controllablesSetGroupUIPrefab;
          default:
            break;
        }
      }
      return null;
    }

    /// <summary>
    /// closed is true when the row is being collapsed, matching the toggle's isOn meaning
    /// collapsed. On collapse, the selected set is deselected if its container is this container or
    /// lies anywhere below it, because its row is about to disappear.
    /// </summary>
    protected virtual void ToggleContainer(ControllablesSetContainer container, bool closed)
    {
      if (closed)
      {
        containerOpened.Remove(container);
      }
      else
      {
        containerOpened.Add(container);
      }

      if (closed)
      {
        if (_selectedControllablesSet != null)
        {
          ControllablesSetContainer selectedControllablesSetContainer = _selectedControllablesSet.Container;
          while (selectedControllablesSetContainer != null)
          {
            if (container == selectedControllablesSetContainer)
            {
              _selectedControllablesSet.GlobalSelected = false;
              break;
            }
            // Walks up the parent chain until the root, whose parent is null.
            selectedControllablesSetContainer = selectedControllablesSetContainer.Container;
          }
        }
      }

      RebuildData();
    }

    /// <summary>
    /// Opening or closing a set rebuilds the whole list, not just the affected rows.
    /// </summary>
    protected virtual void ToggleSet(ControllablesSet set, bool closed)
    {
      if (closed)
      {
        setOpened.Remove(set);
      }
      else
      {
        setOpened.Add(set);
      }

      RebuildData();
    }

    protected virtual void ToggleGroup(ControllablesSetGroup group, bool closed)
    {
      if (closed)
      {
        groupOpened.Remove(group);
      }
      else
      {
        groupOpened.Add(group);
      }

      RebuildData();
    }


    /// <summary>
    /// Runs when the selected container starts an interactive dispose; it captures the selection
    /// before the dispose changes it.
    /// </summary>
    protected virtual void BeginControllablesSetContainerDispose(ControllablesSetContainer container)
    {
      if (useUndo)
      {
        _controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        _controllablesSelectStateChange.CaptureBeginState();
      }
    }

    /// <summary>
    /// Clears the container selection before capturing the end state, so the registered change
    /// records that deselection.
    /// </summary>
    protected virtual void EndControllablesSetContainerDispose(ControllablesSetContainer container)
    {
      // Note: this is actually quite complex and should not occur during a scene destroy.
      if (useUndo)
      {
        SelectControllablesSetContainer(null);
        _controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(_controllablesSelectStateChange);
        _controllablesSelectStateChange = null;
      }
    }

    protected ControllablesSetContainer _selectedControllablesSetContainer;
    /// <summary>
    /// The setter moves the dispose listeners from the old container to the new one, so only the
    /// currently selected container reports disposal here. Assigning the same value does nothing,
    /// which keeps listeners from being added twice.
    /// </summary>
    public ControllablesSetContainer SelectedControllablesSetContainer
    {
      get
      {
        return _selectedControllablesSetContainer;
      }
      set
      {
        if (_selectedControllablesSetContainer != value)
        {
          if (_selectedControllablesSetContainer != null)
          {
            _selectedControllablesSetContainer.OnBeginDisposeInteractive.RemoveListener(BeginControllablesSetContainerDispose);
            _selectedControllablesSetContainer.OnEndDisposeInteractive.RemoveListener(EndControllablesSetContainerDispose);
          }

          _selectedControllablesSetContainer = value;
          if (_selectedControllablesSetContainer != null)
          {
            _selectedControllablesSetContainer.OnBeginDisposeInteractive.AddListener(BeginControllablesSetContainerDispose);
            _selectedControllablesSetContainer.OnEndDisposeInteractive.AddListener(EndControllablesSetContainerDispose);
          }
        }
      }
    }

    /// <summary>
    /// Captures the selection before and after the change into a single undo entry.
    /// </summary>
    protected virtual void SelectControllablesSetContainerInteractive(ControllablesSetContainer controllablesSetContainer)
    {
      ControllablesSelectStateChange controllablesSelectStateChange = null;
      if (useUndo)
      {
        controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        controllablesSelectStateChange.CaptureBeginState();
      }

      SelectControllablesSetContainer(controllablesSetContainer);

      if (useUndo)
      {
        controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(controllablesSelectStateChange);
      }
    }

    /// <summary>
    /// Opens every ancestor container (and the container itself when alsoOpen is true), rebuilds
    /// only if one of those was newly opened, then finds the container's row and asks the view to
    /// scroll to it. HashSet.Add returns false for containers already open, so no rebuild happens
    /// when nothing changed.
    /// </summary>
    protected virtual void MakeControllablesSetContainerVisible(ControllablesSetContainer controllablesSetContainer, bool alsoOpen)
    {
      if (controllablesSetContainer != null)
      {
        bool changed = false;

        if (alsoOpen)
        {
          // Make sure the ControllablesSet is visible.
          bool wasAdded = containerOpened.Add(controllablesSetContainer);
          if (wasAdded)
          {
            changed = true;
          }
        }
        // Additionally, make sure the parent containers are opened too.
        ControllablesSetContainer parentControllablesSetContainer = controllablesSetContainer.Container;
        // The walk starts at the parent and stops at the root, whose parent is null.
        while (parentControllablesSetContainer != null)
        {
          bool wasAdded = containerOpened.Add(parentControllablesSetContainer);
          if (wasAdded)
          {
            changed = true;
          }
          parentControllablesSetContainer = parentControllablesSetContainer.Container;
        }

        if (changed)
        {
          RebuildData();
        }

        // Search for its index.
        int index = -1;
        // A linear search by reference. When the container is in neither displayed hierarchy, no
        // row matches, index stays -1 and nothing is scrolled.
        for (int i = 0; i < items.Count; i++)
        {
          if (items[i].type == ItemType.Container && items[i].container == controllablesSetContainer)
          {
            index = i;
            break;
          }
        }

        // Then present in the TreeScrollView.
        if (index >= 0)
        {
          treeScrollView.MakeItemVisible(index);
        }
      }
    }

    /// <summary>
    /// The one-argument form is the one hooked to OnRequestedUIVisibility; it reveals the row
    /// without expanding the container itself.
    /// </summary>
    protected virtual void MakeControllablesSetContainerVisible(ControllablesSetContainer controllablesSetContainer)
    {
      MakeControllablesSetContainerVisible(controllablesSetContainer, false);
    }


    /// <summary>
    /// In this order: drops the global controllable selection if it lies in another container;
    /// stores the selection; if it is not null, clears the global set and group selections so only
    /// one kind of tree selection stays active; passes the selection to the contents UI (null
    /// included); and finally reveals and opens it.
    /// </summary>
    protected virtual void SelectControllablesSetContainer(ControllablesSetContainer controllablesSetContainer)
    {
      // The comparison uses the controllable's container, so a controllable inside the newly
      // selected container stays selected.
      if (Controllable.GlobalSelectedControllable != null && Controllable.GlobalSelectedControllable.Container != controllablesSetContainer)
      {
        Controllable.GlobalSelectedControllable.SetGlobalSelected(false);
      }

      SelectedControllablesSetContainer = controllablesSetContainer;

      if (_selectedControllablesSetContainer != null)
      {
        ControllablesSet selectedControllablesSet = ControllablesSet.GlobalSelectedControllablesSet;
        if (selectedControllablesSet != null)
        {
          selectedControllablesSet.GlobalSelected = false;
        }

        ControllablesSetGroup selectedControllablesSetGroup = ControllablesSetGroup.GlobalSelectedControllablesSetGroup;
        if (selectedControllablesSetGroup != null)
        {
          selectedControllablesSetGroup.GlobalSelected = false;
        }
      }

      if (controllablesContentsUI != null)
      {
        controllablesContentsUI.ControllablesSetContainer = _selectedControllablesSetContainer;
      }

      if (_selectedControllablesSetContainer != null)
      {
        MakeControllablesSetContainerVisible(_selectedControllablesSetContainer, true);
      }
    }

    /// <summary>
    /// Same begin/end undo pattern as for containers, triggered by the selected set's dispose
    /// events.
    /// </summary>
    protected virtual void BeginControllablesSetDispose(ControllablesSet controllablesSet)
    {
      if (useUndo)
      {
        _controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        _controllablesSelectStateChange.CaptureBeginState();
      }
    }

    /// <summary>
    /// Clears the set selection before capturing the end state, so the undo entry includes it.
    /// </summary>
    protected virtual void EndControllablesSetDispose(ControllablesSet controllablesSet)
    {
      // Note: this is actually quite complex and should not occur during a scene destroy.
      if (useUndo)
      {
        SelectControllablesSet(null);
        _controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(_controllablesSelectStateChange);
        _controllablesSelectStateChange = null;
      }
    }

    protected ControllablesSet _selectedControllablesSet;
    /// <summary>
    /// Moves the set's dispose listeners from the old selection to the new one; assigning the same
    /// set does nothing.
    /// </summary>
    public ControllablesSet SelectedControllablesSet
    {
      get
      {
        return _selectedControllablesSet;
      }
      set
      {
        if (_selectedControllablesSet != value)
        {
          if (_selectedControllablesSet != null)
          {
            _selectedControllablesSet.OnBeginDisposeInteractive.RemoveListener(BeginControllablesSetDispose);
            _selectedControllablesSet.OnEndDisposeInteractive.RemoveListener(EndControllablesSetDispose);
          }

          _selectedControllablesSet = value;
          if (_selectedControllablesSet != null)
          {
            _selectedControllablesSet.OnBeginDisposeInteractive.AddListener(BeginControllablesSetDispose);
            _selectedControllablesSet.OnEndDisposeInteractive.AddListener(EndControllablesSetDispose);
          }
        }
      }
    }

    /// <summary>
    /// Undoable wrapper around SelectControllablesSet.
    /// </summary>
    protected virtual void SelectControllablesSetInteractive(ControllablesSet controllablesSet)
    {
      ControllablesSelectStateChange controllablesSelectStateChange = null;
      if (useUndo)
      {
        controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        controllablesSelectStateChange.CaptureBeginState();
      }

      SelectControllablesSet(controllablesSet);

      if (useUndo)
      {
        controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(controllablesSelectStateChange);
      }
    }

    /// <summary>
    /// Opens the set when alsoOpen is true, plus every container above it, rebuilds if anything
    /// changed, then scrolls to the set's row. A set that is hidden, empty or in a disabled
    /// container has no row, so no scroll happens.
    /// </summary>
    protected virtual void MakeControllablesSetVisible(ControllablesSet controllablesSet, bool alsoOpen)
    {
      if (controllablesSet != null)
      {
        bool changed = false;

        if (alsoOpen)
        {
          // Make sure the ControllablesSet is visible.
          bool wasAdded = setOpened.Add(controllablesSet);
          if (wasAdded)
          {
            changed = true;
          }
        }

        // Additionally, make sure the parent containers are opened too.
        ControllablesSetContainer parentControllablesSetContainer = controllablesSet.Container;
        while (parentControllablesSetContainer != null)
        {
          bool wasAdded = containerOpened.Add(parentControllablesSetContainer);
          if (wasAdded)
          {
            changed = true;
          }
          parentControllablesSetContainer = parentControllablesSetContainer.Container;
        }

        if (changed)
        {
          RebuildData();
        }

        // Search for its index.
        int index = -1;
        for (int i = 0; i < items.Count; i++)
        {
          if (items[i].type == ItemType.ControllablesSet && items[i].controllablesSet == controllablesSet)
          {
            index = i;
            break;
          }
        }

        // Then present in the TreeScrollView.
        if (index >= 0)
        {
          treeScrollView.MakeItemVisible(index);
        }
      }
    }

    protected virtual void MakeControllablesSetVisible(ControllablesSet controllablesSet)
    {
      MakeControllablesSetVisible(controllablesSet, false);
    }

    /// <summary>
    /// Same pattern as the container version, except that a selected controllable is kept only when
    /// its own set is the one being selected.
    /// </summary>
    protected virtual void SelectControllablesSet(ControllablesSet controllablesSet)
    {
      if (Controllable.GlobalSelectedControllable != null)
      {
        if (Controllable.GlobalSelectedControllable.Set != controllablesSet)
        {
          Controllable.GlobalSelectedControllable.SetGlobalSelected(false);
        }
      }

      SelectedControllablesSet = controllablesSet;

      if (_selectedControllablesSet != null)
      {
        // The namespace-qualified type name is used because this class also has a property called
        // ControllablesSetContainer.
        ControllablesSetContainer selectedControllablesSetContainer = UltimateCore.ControllablesSetContainer.GlobalSelectedControllablesSetContainer;
        if (selectedControllablesSetContainer != null)
        {
          selectedControllablesSetContainer.GlobalSelected = false;
        }

        ControllablesSetGroup selectedControllablesSetGroup = ControllablesSetGroup.GlobalSelectedControllablesSetGroup;
        if (selectedControllablesSetGroup != null)
        {
          selectedControllablesSetGroup.GlobalSelected = false;
        }
      }

      if (controllablesContentsUI != null)
      {
        controllablesContentsUI.ControllablesSet = _selectedControllablesSet;
      }

      if (_selectedControllablesSet != null)
      {
        MakeControllablesSetVisible(_selectedControllablesSet, true);
      }
    }


    /// <summary>
    /// Same begin/end undo pattern, triggered by the selected group's dispose events.
    /// </summary>
    protected virtual void BeginControllablesSetGroupDispose(ControllablesSetGroup controllablesSetGroup)
    {
      if (useUndo)
      {
        _controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        _controllablesSelectStateChange.CaptureBeginState();
      }
    }

    /// <summary>
    /// Clears the group selection before capturing the end state.
    /// </summary>
    protected virtual void EndControllablesSetGroupDispose(ControllablesSetGroup controllablesSetGroup)
    {
      // Note: this is actually quite complex and should not occur during a scene destroy.
      if (useUndo)
      {
        SelectControllablesSetGroup(null);
        _controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(_controllablesSelectStateChange);
        _controllablesSelectStateChange = null;
      }
    }


    protected ControllablesSetGroup _selectedControllablesSetGroup;
    /// <summary>
    /// Moves the group's dispose listeners from the old selection to the new one; assigning the
    /// same group does nothing.
    /// </summary>
    public ControllablesSetGroup SelectedControllablesSetGroup
    {
      get
      {
        return _selectedControllablesSetGroup;
      }
      set
      {
        if (_selectedControllablesSetGroup != value)
        {
          if (_selectedControllablesSetGroup != null)
          {
            _selectedControllablesSetGroup.OnBeginDisposeInteractive.RemoveListener(BeginControllablesSetGroupDispose);
            _selectedControllablesSetGroup.OnEndDisposeInteractive.RemoveListener(EndControllablesSetGroupDispose);
          }

          _selectedControllablesSetGroup = value;
          if (_selectedControllablesSetGroup != null)
          {
            _selectedControllablesSetGroup.OnBeginDisposeInteractive.AddListener(BeginControllablesSetGroupDispose);
            _selectedControllablesSetGroup.OnEndDisposeInteractive.AddListener(EndControllablesSetGroupDispose);
          }
        }
      }
    }

    /// <summary>
    /// Undoable wrapper around SelectControllablesSetGroup.
    /// </summary>
    protected virtual void SelectControllableSetGroupInteractive(ControllablesSetGroup controllablesSetGroup)
    {
      ControllablesSelectStateChange controllablesSelectStateChange = null;
      if (useUndo)
      {
        controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        controllablesSelectStateChange.CaptureBeginState();
      }

      SelectControllablesSetGroup(controllablesSetGroup);

      if (useUndo)
      {
        controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(controllablesSelectStateChange);
      }
    }

    /// <summary>
    /// A group row appears only when every container above its set is expanded, its set is open and
    /// every parent group is open. So all of these are added to the open states, along with the
    /// group itself when alsoOpen is true, before the single rebuild and the search for the group's
    /// row.
    /// </summary>
    protected virtual void MakeControllablesSetGroupVisible(ControllablesSetGroup controllablesSetGroup, bool alsoOpen)
    {
      if (controllablesSetGroup != null)
      {
        bool changed = false;

        if (alsoOpen)
        {
          // Make sure the ControllablesSetGroup is visible.
          bool wasAdded = groupOpened.Add(controllablesSetGroup);
          if (wasAdded)
          {
            changed = true;
          }
        }

        // Additionally, make sure the parent containers are opened too.
        ControllablesSetContainer parentControllablesSetContainer = controllablesSetGroup.ControllablesSet.Container;
        // The container walk starts from the container of the set that owns this group.
        while (parentControllablesSetContainer != null)
        {
          bool wasAdded = containerOpened.Add(parentControllablesSetContainer);
          if (wasAdded)
          {
            changed = true;
          }
          parentControllablesSetContainer = parentControllablesSetContainer.Container;
        }

        // Parent groups are followed through ContainerGroup until a top-level group, whose
        // ContainerGroup is null.
        ControllablesSetGroup parentControllablesSetGroup = controllablesSetGroup.ContainerGroup;
        while (parentControllablesSetGroup != null)
        {
          bool wasAdded = groupOpened.Add(parentControllablesSetGroup);
          if (wasAdded)
          {
            changed = true;
          }
          parentControllablesSetGroup = parentControllablesSetGroup.ContainerGroup;
        }

        // The owning set is opened regardless of alsoOpen, since top-level groups are listed only
        // under an open set.
        bool wasAddedAgain = setOpened.Add(controllablesSetGroup.ControllablesSet);
        if (wasAddedAgain)
        {
          changed = true;
        }

        if (changed)
        {
          RebuildData();
        }

        // Search for its index.
        int index = -1;
        for (int i = 0; i < items.Count; i++)
        {
          if (items[i].type == ItemType.ControllablesSetGroup && items[i].controllablesSetGroup == controllablesSetGroup)
          {
            index = i;
            break;
          }
        }

        // Then present in the TreeScrollView.
        if (index >= 0)
        {
          treeScrollView.MakeItemVisible(index);
        }
      }
    }

    protected virtual void MakeControllablesSetGroupVisible(ControllablesSetGroup controllablesSetGroup)
    {
      MakeControllablesSetGroupVisible(controllablesSetGroup, false);
    }

    /// <summary>
    /// Same pattern as the other Select methods; a selected controllable is kept only when its
    /// group is the one being selected.
    /// </summary>
    protected virtual void SelectControllablesSetGroup(ControllablesSetGroup controllablesSetGroup)
    {
      if (Controllable.GlobalSelectedControllable != null)
      {
        if (Controllable.GlobalSelectedControllable.Group != controllablesSetGroup)
        {
          Controllable.GlobalSelectedControllable.SetGlobalSelected(false);
        }
      }

      SelectedControllablesSetGroup = controllablesSetGroup;

      if (_selectedControllablesSetGroup != null)
      {
        ControllablesSetContainer selectedControllablesSetContainer = UltimateCore.ControllablesSetContainer.GlobalSelectedControllablesSetContainer;
        if (selectedControllablesSetContainer != null)
        {
          selectedControllablesSetContainer.GlobalSelected = false;
        }

        ControllablesSet selectedControllablesSet = ControllablesSet.GlobalSelectedControllablesSet;
        if (selectedControllablesSet != null)
        {
          selectedControllablesSet.GlobalSelected = false;
        }
      }

      if (controllablesContentsUI != null)
      {
        controllablesContentsUI.ControllablesSetGroup = _selectedControllablesSetGroup;
      }

      if (_selectedControllablesSetGroup != null)
      {
        MakeControllablesSetGroupVisible(_selectedControllablesSetGroup, true);
      }
    }


    /// <summary>
    /// Marks a group and all its descendant groups open, depth first.
    /// </summary>
    protected virtual void MarkAllGroupsOpened(ControllablesSetGroup group)
    {
      if (group != null)
      {
        groupOpened.Add(group);
        foreach (ControllablesSetGroup childGroup in group.ControllableSetGroups)
        {
          MarkAllGroupsOpened(childGroup);
        }
      }
    }

    /// <summary>
    /// Marks every set in the container and its descendants open, together with all their groups.
    /// Hidden or empty sets are marked too, but the rebuild still leaves them out.
    /// </summary>
    protected virtual void MarkAllSetsAndGroupsOpened(ControllablesSetContainer container)
    {
      if (container != null)
      {
        foreach (ControllablesSet set in container.ControllablesSets)
        {
          setOpened.Add(set);
          foreach (ControllablesSetGroup group in set.ControllablesSetGroups)
          {
            MarkAllGroupsOpened(group);
          }
        }
        foreach (ControllablesSetContainer childContainer in container.Children)
        {
          MarkAllSetsAndGroupsOpened(childContainer);
        }
      }
    }

    /// <summary>
    /// Marks a container and all its descendant containers open.
    /// </summary>
    protected virtual void MarkContainerOpened(ControllablesSetContainer container)
    {
      if (container != null)
      {
        containerOpened.Add(container);
        foreach (ControllablesSetContainer childContainer in container.Children)
        {
          MarkContainerOpened(childContainer);
        }
      }
    }


    /// <summary>
    /// Expands both hierarchies; a null system container is skipped by the helpers' null checks. A
    /// single rebuild runs after all open states are set.
    /// </summary>
    public virtual void ExpandAll()
    {
      MarkContainerOpened(_controllablesSetContainer);
      MarkAllSetsAndGroupsOpened(_controllablesSetContainer);

      MarkContainerOpened(_systemSetContainer);
      MarkAllSetsAndGroupsOpened(_systemSetContainer);

      RebuildData();
    }

    /// <summary>
    /// Unlike the deselect action, this interactive path registers no undo entry.
    /// </summary>
    public virtual void ExpandAllInteractive()
    {
      ExpandAll();
      // Don't use undo for this, not worth the effort.
    }

    /// <summary>
    /// These overloads take the triggering Action so they can be attached to the action's trigger
    /// events; the argument is ignored.
    /// </summary>
    protected virtual void ExpandAll(Action action)
    {
      ExpandAll();
    }

    protected virtual void ExpandAllInteractive(Action action)
    {
      ExpandAllInteractive();
    }


    /// <summary>
    /// Clears all open states and rebuilds; root containers still show their sets and child
    /// containers, because roots are always expanded. Selection is left unchanged.
    /// </summary>
    public virtual void CollapseAll()
    {
      containerOpened.Clear();
      setOpened.Clear();
      groupOpened.Clear();

      RebuildData();
    }

    public virtual void CollapseAllInteractive()
    {
      CollapseAll();
      //Don't use undo for this, not worth the effort.
    }

    protected virtual void CollapseAll(Action action)
    {
      CollapseAll();
    }

    protected virtual void CollapseAllInteractive(Action action)
    {
      CollapseAllInteractive();
    }


    /// <summary>
    /// Deselects through each object's GlobalSelected rather than through the Select methods. The
    /// selected controllable is not touched here.
    /// </summary>
    public virtual void DeselectAll()
    {
      if (_selectedControllablesSetContainer != null)
      {
        _selectedControllablesSetContainer.GlobalSelected = false;
      }

      if (_selectedControllablesSet != null)
      {
        _selectedControllablesSet.GlobalSelected = false;
      }

      if (_selectedControllablesSetGroup != null)
      {
        _selectedControllablesSetGroup.GlobalSelected = false;
      }
    }

    /// <summary>
    /// The only one of the three button actions whose interactive path is undoable.
    /// </summary>
    public virtual void DeselectAllInteractive()
    {
      ControllablesSelectStateChange controllablesSelectStateChange = null;
      if (useUndo)
      {
        controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        controllablesSelectStateChange.CaptureBeginState();
      }

      DeselectAll();

      if (useUndo)
      {
        controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(controllablesSelectStateChange);
      }
    }

    protected virtual void DeselectAll(Action action)
    {
      DeselectAll();
    }

    protected virtual void DeselectAllInteractive(Action action)
    {
      DeselectAllInteractive();
    }


    /// <summary>
    /// Same begin/end undo pattern, triggered by the selected controllable's dispose events.
    /// </summary>
    protected virtual void BeginControllableDispose(Controllable controllable)
    {
      if (useUndo)
      {
        _controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        _controllablesSelectStateChange.CaptureBeginState();
      }
    }

    /// <summary>
    /// Clears the controllable selection before capturing the end state.
    /// </summary>
    protected virtual void EndControllableDispose(Controllable controllable)
    {
      // Note: this is actually quite complex and should not occur during a scene destroy.
      if (useUndo)
      {
        SelectControllable(null);
        _controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(_controllablesSelectStateChange);
        _controllablesSelectStateChange = null;
      }
    }

    protected Controllable _selectedControllable;
    /// <summary>
    /// Moves the controllable's dispose listeners from the old selection to the new one; assigning
    /// the same controllable does nothing.
    /// </summary>
    public Controllable SelectedControllable
    {
      get
      {
        return _selectedControllable;
      }
      set
      {
        if (_selectedControllable != value)
        {
          if (_selectedControllable != null)
          {
            _selectedControllable.OnBeginDisposeInteractive.RemoveListener(BeginControllableDispose);
            _selectedControllable.OnEndDisposeInteractive.RemoveListener(EndControllableDispose);
          }

          _selectedControllable = value;
          if (_selectedControllable != null)
          {
            _selectedControllable.OnBeginDisposeInteractive.AddListener(BeginControllableDispose);
            _selectedControllable.OnEndDisposeInteractive.AddListener(EndControllableDispose);
          }
        }
      }
    }

    /// <summary>
    /// Undoable wrapper around SelectControllable.
    /// </summary>
    protected virtual void SelectControllableInteractive(Controllable controllable)
    {
      ControllablesSelectStateChange controllablesSelectStateChange = null;
      if (useUndo)
      {
        controllablesSelectStateChange = new ControllablesSelectStateChange(this);
        controllablesSelectStateChange.CaptureBeginState();
      }

      SelectControllable(controllable);

      if (useUndo)
      {
        controllablesSelectStateChange.CaptureEndState();
        UndoManager.RegisterStateChange(controllablesSelectStateChange);
      }
    }

    /// <summary>
    /// Stores the selection. If the controllable already belongs to the selected container, group
    /// or set (checked in that order), the tree selection is kept. Otherwise its group, or its set
    /// when it has no group, is selected through GlobalSelected. Then the contents UI scrolls to
    /// it. Passing null only clears the stored selection.
    /// </summary>
    protected virtual void SelectControllable(Controllable controllable)
    {
      SelectedControllable = controllable;

      if (controllable != null)
      {
        bool selected = false;
        if (_selectedControllablesSetContainer != null && _selectedControllablesSetContainer.HasControllable(controllable))
        {
          selected = true;
        }
        else if (_selectedControllablesSetGroup != null && _selectedControllablesSetGroup.HasControllable(controllable))
        {
          selected = true;
        }
        else if (_selectedControllablesSet != null && _selectedControllablesSet.HasControllable(controllable))
        {
          selected = true;
        }

        if (!selected)
        {
          ControllablesSetGroup group = controllable.Group;
          if (group != null)
          {
            group.GlobalSelected = true;
          }
          else
          {
            ControllablesSet set = controllable.Set;
            if (set != null)
            {
              set.GlobalSelected = true;
            }
          }
        }

        if (controllablesContentsUI != null)
        {
          // Runs on both branches above, so the contents UI scrolls to the controllable even when
          // the tree selection was kept.
          controllablesContentsUI.ScrollToControllable(controllable);
        }
      }
    }


    /// <summary>
    /// Binds a newly created row to its object and sets up its collapse toggle, whose isOn means
    /// collapsed. isOn is set before the listener is added, so the initial value does not trigger a
    /// toggle and a rebuild. The listener reads items[index] when it fires, so it relies on
    /// ItemWillBeDestroyed removing it before the row is reused.
    /// </summary>
    public override void ItemCreated(RectTransform item, int index)
    {
      switch (items[index].type)
      {
        case ItemType.Container:
          {
            ControllablesSetContainerUI controllablesSetContainerUI = item.GetComponent<ControllablesSetContainerUI>();
            if (controllablesSetContainerUI != null)
            {
              ControllablesSetContainer controllablesSetContainer = items[index].container;
              if (controllablesSetContainer != null)
              {
                controllablesSetContainerUI.ControllablesSetContainer = controllablesSetContainer;
                if (controllablesSetContainerUI.collapsedToggle != null)
                {
                  // Roots are always expanded, so their toggle shows expanded and is locked.
                  if (controllablesSetContainer.IsRoot)
                  {
                    controllablesSetContainerUI.collapsedToggle.isOn = false;
                    controllablesSetContainerUI.collapsedToggle.interactable = false;
                  }
                  else
                  {
                    controllablesSetContainerUI.collapsedToggle.isOn = !containerOpened.Contains(controllablesSetContainer);
                    controllablesSetContainerUI.collapsedToggle.interactable = true;
                    controllablesSetContainerUI.collapsedToggle.onValueChanged.AddListener((bool unexpanded) =>
                    {
                      ToggleContainer(items[index].container, unexpanded);
                    });
                  }
                }
              }
            }
            break;
          }
        case ItemType.ControllablesSet:
          {
            ControllablesSetUI controllablesSetUI = item.GetComponent<ControllablesSetUI>();
            if (controllablesSetUI != null)
            {
              if (items[index].controllablesSet != null)
              {
                controllablesSetUI.ControllablesSet = items[index].controllablesSet;
                if (controllablesSetUI.collapsedToggle != null)
                {
                  // A set with no groups has nothing to expand, so its toggle is hidden.
                  if (controllablesSetUI.ControllablesSet.ControllableSetGroupsCount > 0)
                  {
                    controllablesSetUI.collapsedToggle.gameObject.SetActive(true);
                    controllablesSetUI.collapsedToggle.isOn = !setOpened.Contains(items[index].controllablesSet);
                    controllablesSetUI.collapsedToggle.onValueChanged.AddListener((bool unexpanded) =>
                    {
                      ToggleSet(items[index].controllablesSet, unexpanded);
                    });
                  }
                  else
                  {
                    controllablesSetUI.collapsedToggle.gameObject.SetActive(false);
                  }
                }
              }
            }
            break;
          }
        case ItemType.ControllablesSetGroup:
          {
            ControllablesSetGroupUI controllablesSetGroupUI = item.GetComponent<ControllablesSetGroupUI>();
            if (controllablesSetGroupUI != null)
            {
              // A disposed group leaves the row unbound.
              if (items[index].controllablesSetGroup != null && !items[index].controllablesSetGroup.WasDisposed)
              {
                controllablesSetGroupUI.ControllablesSetGroup = items[index].controllablesSetGroup;
                if (controllablesSetGroupUI.collapsedToggle != null)
                {
                  // Only groups with child groups get a visible toggle.
                  if (controllablesSetGroupUI.ControllablesSetGroup.ControllableSetGroupsCount > 0)
                  {
                    controllablesSetGroupUI.collapsedToggle.gameObject.SetActive(true);
                    controllablesSetGroupUI.collapsedToggle.isOn = !groupOpened.Contains(items[index].controllablesSetGroup);
                    controllablesSetGroupUI.collapsedToggle.onValueChanged.AddListener((bool unexpanded) =>
                    {
                      ToggleGroup(items[index].controllablesSetGroup, unexpanded);
                    });
                  }
                  else
                  {
                    controllablesSetGroupUI.collapsedToggle.gameObject.SetActive(false);
                  }
                }
              }
            }
            break;
          }
        default:
          break;
      }
    }

    /// <summary>
    /// Unbinds a row and returns its toggle to its default state so the view can reuse it.
    /// Listeners are removed before isOn is reset, so the reset does not fire a toggle; the toggle
    /// is shown again because ItemCreated may have hidden it. This reads items[index], so it must
    /// run while items still holds the old row.
    /// </summary>
    public override void ItemWillBeDestroyed(RectTransform item, int index)
    {
      switch (items[index].type)
      {
        case ItemType.Container:
          {
            ControllablesSetContainerUI controllablesSetContainerUI = item.GetComponent<ControllablesSetContainerUI>();
            if (controllablesSetContainerUI != null)
            {
              controllablesSetContainerUI.ControllablesSetContainer = null;
              if (controllablesSetContainerUI.collapsedToggle != null)
              {
                controllablesSetContainerUI.collapsedToggle.onValueChanged.RemoveAllListeners();
                controllablesSetContainerUI.collapsedToggle.isOn = false;
              }
            }
            break;
          }
        case ItemType.ControllablesSet:
          {
            ControllablesSetUI controllablesSetUI = item.GetComponent<ControllablesSetUI>();
            if (controllablesSetUI != null)
            {
              controllablesSetUI.ControllablesSet = null;
              if (controllablesSetUI.collapsedToggle != null)
              {
                controllablesSetUI.collapsedToggle.onValueChanged.RemoveAllListeners();
                controllablesSetUI.collapsedToggle.isOn = false;
                controllablesSetUI.collapsedToggle.gameObject.SetActive(true);
              }
            }
            break;
          }
        case ItemType.ControllablesSetGroup:
          {
            ControllablesSetGroupUI controllablesSetGroupUI = item.GetComponent<ControllablesSetGroupUI>();
            if (controllablesSetGroupUI != null)
            {
              controllablesSetGroupUI.ControllablesSetGroup = null;
              if (controllablesSetGroupUI.collapsedToggle != null)
              {
                controllablesSetGroupUI.collapsedToggle.onValueChanged.RemoveAllListeners();
                controllablesSetGroupUI.collapsedToggle.isOn = false;
                controllablesSetGroupUI.collapsedToggle.gameObject.SetActive(true);
              }
            }
            break;
          }
        default:
          break;
      }
    }

    /// <summary>
    /// Returns 0 for an index past the end of the rows.
    /// </summary>
    public int GetIndentLevel(int index)
    {
      if (index < indexToIndentLevel.Count)
      {
        return indexToIndentLevel[index];
      }

      return 0;
    }

    /// <summary>
    /// Set by hierarchy events from both containers and cleared by LateUpdate, so several changes
    /// in one frame lead to a single rebuild.
    /// </summary>
    protected bool _hierarchyDirty;
    protected virtual void HierarchyChanged(ControllablesSetContainer controllablesSetContainer)
    {
      _hierarchyDirty = true;
    }

    /// <summary>
    /// Serialized so it can be assigned in the inspector; Awake registers the hierarchy listener
    /// when it is set there, and the property setter handles later changes.
    /// </summary>
    [SerializeField]
    protected ControllablesSetContainer _controllablesSetContainer;

    protected virtual void Deregister()
    {
      _controllablesSetContainer.OnHierarchyChanged.RemoveListener(HierarchyChanged);
    }

    protected virtual void Register()
    {
      _controllablesSetContainer.OnHierarchyChanged.AddListener(HierarchyChanged);
    }

    /// <summary>
    /// The setter deregisters the hierarchy listener from the old container, registers it on the
    /// new one and rebuilds. Setting the same value does nothing.
    /// </summary>
    public virtual ControllablesSetContainer ControllablesSetContainer
    {
      get
      {
        return _controllablesSetContainer;
      }
      set
      {
        if (_controllablesSetContainer != value)
        {
          if (_controllablesSetContainer != null)
          {
            Deregister();
          }

          _controllablesSetContainer = value;

          if (_controllablesSetContainer != null)
          {
            Register();
          }

          RebuildData();
        }
      }
    }

    /// <summary>
    /// Optional second hierarchy, listed after the main one.
    /// </summary>
    [SerializeField]
    protected ControllablesSetContainer _systemSetContainer;

    protected virtual void DeregisterSystem()
    {
      _systemSetContainer.OnHierarchyChanged.RemoveListener(HierarchyChanged);
    }

    protected virtual void RegisterSystem()
    {
      _systemSetContainer.OnHierarchyChanged.AddListener(HierarchyChanged);
    }

    /// <summary>
    /// Same listener handover and rebuild as the main container, using the system register methods.
    /// </summary>
    public virtual ControllablesSetContainer SystemSetContainer
    {
      get
      {
        return _systemSetContainer;
      }
      set
      {
        if (_systemSetContainer != value)
        {
          if (_systemSetContainer != null)
          {
            DeregisterSystem();
          }

          _systemSetContainer = value;

          if (_systemSetContainer != null)
          {
            RegisterSystem();
          }

          RebuildData();
        }
      }
    }


    /// <summary>
    /// Created in InitControllables and used by Awake and OnDestroy to attach and detach the
    /// buttons, so they must exist by the time those run.
    /// </summary>
    protected Action expandAllAction;
    protected Action collapseAllAction;
    protected Action deselectAllAction;

    /// <summary>
    /// Builds the three button actions. Each uses custom interactive undo and routes
    /// non-interactive triggers to the plain method and interactive triggers to the Interactive
    /// variant.
    /// </summary>
    protected override List<Controllable> InitControllables()
    {
      List<Controllable> controllables = new List<Controllable>();

      expandAllAction = new Action("ExpandAll", "ExpandAll", "Expand All", Controllable.LevelOption.Simple); // DisplayName is "Expand All"
      expandAllAction.useCustomInteractiveUndo = true;
      expandAllAction.OnTriggeredNonInteractive.AddListener(ExpandAll);
      expandAllAction.OnTriggeredInteractive.AddListener(ExpandAllInteractive);
      controllables.Add(expandAllAction);

      collapseAllAction = new Action("CollapseAll", "CollapseAll", "Collapse All", Controllable.LevelOption.Simple); // DisplayName is "Collapse All".
      collapseAllAction.useCustomInteractiveUndo = true;
      collapseAllAction.OnTriggeredNonInteractive.AddListener(CollapseAll);
      collapseAllAction.OnTriggeredInteractive.AddListener(CollapseAllInteractive);
      controllables.Add(collapseAllAction);

      deselectAllAction = new Action("DeselectAll", "DeselectAll", "Deselect All", Controllable.LevelOption.Simple); // DisplayName is "Deselect All".
      deselectAllAction.useCustomInteractiveUndo = true;
      deselectAllAction.OnTriggeredNonInteractive.AddListener(DeselectAll);
      deselectAllAction.OnTriggeredInteractive.AddListener(DeselectAllInteractive);
      controllables.Add(deselectAllAction);

      return controllables;
    }

    /// <summary>
    /// Guarded by awakeCalled, so repeated calls do nothing. Order: base setup, view controller,
    /// button triggers, hierarchy listeners, first rebuild, then the static global listeners.
    /// </summary>
    public override void Awake()
    {
      if (!awakeCalled)
      {
        base.Awake();

        if (treeScrollView != null)
        {
          // The view queries this object for prefabs, indents and item creation from now on.
          treeScrollView.Controller = this;
        }

        if (expandAllButton != null)
        {
          expandAllAction.RegisterTriggerButton(expandAllButton);
        }

        if (collapseAllButton != null)
        {
          collapseAllAction.RegisterTriggerButton(collapseAllButton);
        }

        if (deselectAllButton != null)
        {
          deselectAllAction.RegisterTriggerButton(deselectAllButton);
        }

        if (_controllablesSetContainer != null)
        {
          Register();
        }

        if (_systemSetContainer != null)
        {
          RegisterSystem();
        }

        // The first rebuild runs after the hierarchy listeners are registered, so a change made
        // afterwards is picked up by the dirty flag.
        RebuildData();

        // Also capture global events.
        ControllablesSetContainer.OnGlobalSelectControllablesSetContainerNonInteractive.AddListener(SelectControllablesSetContainer);
        // Static events are shared by all instances, so every selection and visibility request in
        // the application reaches this component.
        ControllablesSetContainer.OnGlobalSelectControllablesSetContainerInteractive.AddListener(SelectControllablesSetContainerInteractive);
        ControllablesSetContainer.OnRequestedUIVisibility.AddListener(MakeControllablesSetContainerVisible);

        ControllablesSet.OnGlobalSelectControllablesSetNonInteractive.AddListener(SelectControllablesSet);
        ControllablesSet.OnGlobalSelectControllablesSetInteractive.AddListener(SelectControllablesSetInteractive);
        ControllablesSet.OnRequestedUIVisibility.AddListener(MakeControllablesSetVisible);

        ControllablesSetGroup.OnGlobalSelectControllablesSetGroupNonInteractive.AddListener(SelectControllablesSetGroup);
        ControllablesSetGroup.OnGlobalSelectControllablesSetGroupInteractive.AddListener(SelectControllableSetGroupInteractive);
        ControllablesSetGroup.OnRequestedUIVisibility.AddListener(MakeControllablesSetGroupVisible);

        Controllable.OnGlobalSelectControllableNonInteractive.AddListener(SelectControllable);
        Controllable.OnGlobalSelectControllableInteractive.AddListener(SelectControllableInteractive);
      }
    }

    /// <summary>
    /// Runs after the frame's Update calls, so several hierarchy changes made in the same frame
    /// cause one rebuild.
    /// </summary>
    protected virtual void LateUpdate()
    {
      if (_hierarchyDirty)
      {
        RebuildData();
        _hierarchyDirty = false;
      }
    }

    /// <summary>
    /// <para>Undoes everything that was done in Awake().</para>
    /// </summary>
    protected override void OnDestroy()
    {
      // Static events outlive this component, so each listener added in Awake is removed here.
      base.OnDestroy();

      if (treeScrollView != null)
      {
        treeScrollView.Controller = null;
      }

      if (expandAllButton != null)
      {
        expandAllAction.DeregisterTriggerButton(expandAllButton);
      }

      if (collapseAllButton != null)
      {
        collapseAllAction.DeregisterTriggerButton(collapseAllButton);
      }

      if (deselectAllButton != null)
      {
        deselectAllAction.DeregisterTriggerButton(deselectAllButton);
      }

      // Goes through the property setter, which removes the hierarchy listener from the main
      // container.
      ControllablesSetContainer = null;

      ControllablesSetContainer.OnGlobalSelectControllablesSetContainerNonInteractive.RemoveListener(SelectControllablesSetContainer);
      ControllablesSetContainer.OnGlobalSelectControllablesSetContainerInteractive.RemoveListener(SelectControllablesSetContainerInteractive);
      ControllablesSetContainer.OnRequestedUIVisibility.RemoveListener(MakeControllablesSetContainerVisible);

      ControllablesSet.OnGlobalSelectControllablesSetNonInteractive.RemoveListener(SelectControllablesSet);
      ControllablesSet.OnGlobalSelectControllablesSetInteractive.RemoveListener(SelectControllablesSetInteractive);
      ControllablesSet.OnRequestedUIVisibility.RemoveListener(MakeControllablesSetVisible);

      ControllablesSetGroup.OnGlobalSelectControllablesSetGroupNonInteractive.RemoveListener(SelectControllablesSetGroup);
      ControllablesSetGroup.OnGlobalSelectControllablesSetGroupInteractive.RemoveListener(SelectControllableSetGroupInteractive);
      ControllablesSetGroup.OnRequestedUIVisibility.RemoveListener(MakeControllablesSetGroupVisible);

      Controllable.OnGlobalSelectControllableNonInteractive.RemoveListener(SelectControllable);
      Controllable.OnGlobalSelectControllableInteractive.RemoveListener(SelectControllableInteractive);
    }
  }

}
