/*
 * Drives one row of the color-issue list. It shows a part manipulator's name, its current and
 * replacement colors and a material badge, and lets the user pick a new target color.
 * SetManipulator must run before any refresh does work, because UpdateUI, Update and
 * UpdateBrickIcon return early while Manipulator is null. State moves between Closed, Open,
 * Extended and Collapsed through SetState, which redraws the row and raises OnStateChanged. Color
 * picks and UseSuggested write DstColor on the manipulator and set Open directly. Group, ungroup,
 * select, deselect and apply actions are raised as events for the owning list to act on.
 */
using System.Collections.Generic;
using PriviNex.PartUtils;
using UnityEngine;

namespace PriviNex.UI
{
    public class ColorValidatorPartUIBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject       applyButton;
        [SerializeField] private Color            closedColor;
        [SerializeField] private UIWidget         closedUI;
        [SerializeField] private ColorPickerUIBehaviour  colorPickerUI;
        [SerializeField] private GameObject       colorUI;
        [SerializeField] private StudioColorUIBehavior   currentColorUI;
        [SerializeField] private GameObject       delineator;
        [SerializeField] private UIWidget         extendedUI;
        [SerializeField] private GameObject       extendedUngroupButton;
        [SerializeField] private GameObject       linkAlert;
        [SerializeField] private Color            openedColor;
        [SerializeField] private UIWidget         openedUI;
        [SerializeField] public UISprite          partIcon;
        [SerializeField] public UISprite          partMaterialIcon;
        [SerializeField] private UILabel          partNameLabel;
        [SerializeField] public UISprite          partSubIcon;
        [SerializeField] private StudioColorUIBehavior   replaceWithColorUI;
        /// <summary>
        /// Widgets whose width is set to this row's widget width at the end of each UpdateUI and in
        /// each Size call.
        /// </summary>
        [SerializeField] private List<UIWidget>   resizeChildren;
        [SerializeField] private UIEventListener  searchListener;
        [SerializeField] private StudioColorMenuUIBehaviour   studioColorMenuUI;
        [SerializeField] private GameObject       ungroupButton;
        /// <summary>
        /// When true, SetState ignores every request, so the row keeps its state; the color-pick
        /// handlers write State directly and are not stopped by it.
        /// </summary>
        public                   bool             locked;
        [SerializeField] public  UIWidget         widget;

        public ColorValidatorPartUIBehaviour()
        {
        }

        public bool IsGroupRoot { get; set; }
        public PartManipulator Manipulator { get; private set; }
        /// <summary>
        /// A new row starts Closed, so the first UpdateUI lays it out with the closed panel.
        /// </summary>
        public UIState State { get; private set; } = UIState.Closed;

        public event PartValidatorUIDelegate OnUpdated;
        public event PartValidatorUIDelegate OnSelected;
        public event PartValidatorUIDelegate OnDeselected;
        public event PartValidatorUIDelegate OnStateChanged;
        public event PartValidatorUIDelegate OnGroup;
        public event PartValidatorUIDelegate OnUngroup;
        public event PartValidatorUIDelegate OnApply;

        /// <summary>
        /// Draws once with whatever manipulator is already bound, then subscribes to the picker's
        /// selection and the search field's submit. useEllipsisText lets long names be shortened
        /// with the ellipsisText suffix that UpdateUI sets.
        /// </summary>
        private void Start()
        {
            UpdateUI();
            colorPickerUI.onColorSelected += ColorPickerUIOnonColorSelected;
            searchListener.onSubmit       += OnChangeSearchText;

            partNameLabel.useEllipsisText = true;
        }

        /// <summary>
        /// Reads the submitted text from the label on the sending object and hands it to the color
        /// picker as its filter, unchanged and not lowercased.
        /// </summary>
        private void OnChangeSearchText(GameObject label_go)
        {
            var textinput     = label_go.GetComponent<UILabel>();
            string searchstr = textinput.text;

            colorPickerUI.SearchString = searchstr;
        }

        /// <summary>
        /// Writing State directly skips SetState, so the lock flag is not checked and
        /// OnStateChanged is not raised; UpdateUI below still lays the row out as Open.
        /// </summary>
        private void ColorPickerUIOnonColorSelected(ColorTile colortile)
        {
            State            = UIState.Open;
            Manipulator.DstColor = colortile.LDrawColorCode;

            UpdateReplaceWithColorUI();
            UpdateUI();
        }

        private void UpdateReplaceWithColorUI()
        {
            // Looks up the display color for the destination LDraw code; when the lookup returns
            // null, the swatch keeps the color it already had.
            var color = ColorLibrary.Instance.GetStudioColorForLDrawCode(Manipulator.DstColor);

            if (replaceWithColorUI && color != null)
                replaceWithColorUI.Color = color;
        }

        /// <summary>
        /// Toggled only by the two hover methods, each of which does nothing when the flag already
        /// holds the requested value.
        /// </summary>
        private bool _inHover;

        public void DoHoverEnd()
        {
            if (!_inHover) return;

            _inHover = false;
        }

        public void DoHoverBegin()
        {
            if (_inHover) return;

            _inHover = true;
        }

        /// <summary>
        /// Binds the row to a manipulator. The first part's model feeds the color menu and the
        /// current DstColor becomes the picker's suggestion. Then each available color from the
        /// part info is added to the picker. Without part info the picker gets only the suggestion.
        /// </summary>
        public void SetManipulator(PartManipulator partManipulator)
        {
            Manipulator = partManipulator;

            var model = Manipulator.FirstPart.Model;
            studioColorMenuUI.Model = model;
            
            colorPickerUI.SetSuggestedColor(Manipulator.DstColor);

            if(partManipulator.Info == null) return;

            foreach (var availableColor in partManipulator.Info.AvailableColors)
            {
                // Entries with ColorId 0 are skipped, so they never become pickable colors.
                if (availableColor.ColorId == 0) continue;
                colorPickerUI.AddColor(availableColor);
            }
        }

        /// <summary>
        /// Tints both icons with the first part's color and picks a material badge from the LDraw
        /// color's category name. Any category other than the seven tested here hides the badge.
        /// </summary>
        private void UpdateBrickIcon()
        {
            if (Manipulator == null) return;

            var part = Manipulator.FirstPart;
            partIcon.color    = part.Color;
            partSubIcon.color = part.Color;

            if (partMaterialIcon)
            {
                var studioColor = part.LDrawColor;

                if (part.LDrawColor.CategoryName.Equals("Transparent Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Trans";
                }
                else if (studioColor.CategoryName.Equals("Glitter Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Glitter";
                }
                else if (studioColor.CategoryName.Equals("Chrome Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Chrome";
                }
                else if (studioColor.CategoryName.Equals("Metallic Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Metallic";
                }
                else if (studioColor.CategoryName.Equals("Pearl Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Pearl";
                }
                else if (studioColor.CategoryName.Equals("Rubber Colors"))
                {
                    partMaterialIcon.enabled    = true;
                    partMaterialIcon.spriteName = "Material_Rubber";
                }
                else if (studioColor.CategoryName.Equals("Speckle Colors"))
                {
                    partMaterialIcon.enabled = true;

                    // Within the speckle category, two specific color codes get their own sprites;
                    // every other speckle code uses the plain speckle sprite.
                    if (part.ColorCode == 133)
                        partMaterialIcon.spriteName = "Material_Speckle_Gold";
                    else if (part.ColorCode == 75)
                        partMaterialIcon.spriteName = "Material_Speckle_Copper";
                    else
                        partMaterialIcon.spriteName = "Material_Speckle";
                }
                else
                {
                    partMaterialIcon.enabled   = false;
                }
            }
        }

        /// <summary>
        /// Matches when either the shown name or the current color string contains the text. Only
        /// those strings are lowercased, so the caller must pass lowercase text: "Red" fails
        /// against a label holding "red", while "red" matches. An empty string matches every row.
        /// </summary>
        public bool Search(string searchText)
        {
            if (partNameLabel.text.ToLower().Contains(searchText))
                return true;

            if (currentColorUI.ColorStr.ToLower().Contains(searchText))
                return true;

            return false;
        }

        private void Group()
        {
            OnGroup?.Invoke(this);
        }

        private void Ungroup()
        {
            OnUngroup?.Invoke(this);
        }

        /// <summary>
        /// Sets the destination to the manipulator's suggested color and opens the row by the same
        /// path as a picker selection.
        /// </summary>
        public void UseSuggested()
        {
            State                = UIState.Open;
            Manipulator.DstColor = Manipulator.SuggestedColor;

            UpdateReplaceWithColorUI();
            UpdateUI();
        }

        /// <summary>
        /// True when the manipulator holds more than one part; UpdateUI uses it to decide whether a
        /// group is offered for ungrouping or shows the link alert.
        /// </summary>
        private bool HasUniqueParts()
        {
            if (Manipulator.Count > 1)
                return true;

            return false;
        }

        /// <summary>
        /// In the Open state the opened panel is set active every frame, not only when UpdateUI
        /// runs.
        /// </summary>
        private void Update()
        {
            if(Manipulator == null) return;

            if (State == UIState.Open) openedUI.gameObject.SetActive(true);
        }

        /// <summary>
        /// Picks the event from IsGroup as it stands before any handler runs, then redraws so the
        /// button label follows whatever the handler changed.
        /// </summary>
        public void ToggleGroup()
        {
            if (Manipulator.IsGroup)
                Ungroup();
            else
                Group();

            UpdateUI();
        }

        /// <summary>
        /// Rebuilds the row from the manipulator: the name label and both swatches first, then,
        /// only if a widget is assigned, the panel layout for the current state, the anchors, the
        /// icon and the child widths, and finally OnUpdated. Without a widget the method stops
        /// after the swatches and raises no event.
        /// </summary>
        public void UpdateUI()
        {
            if(Manipulator == null) return;
            
            var partInfo  = Manipulator.FirstPart.Model.PartInfo;

            // Uses the part info's description when part info exists, otherwise the model's own
            // description.
            var description = partInfo == null ? Manipulator.FirstPart.Model.Description : partInfo.description;

            string partMenuName;
            // For several parts the count is appended, so three parts give "Name Desc (3)". The
            // same " (3)" is set as the ellipsis suffix, so the count stays visible when the label
            // is shortened.
            if (Manipulator.Count > 1)
            {
                partMenuName = $"{Manipulator.ModelName} {description} ({Manipulator.Count.ToString()})";
                partNameLabel.ellipsisText = $" ({Manipulator.Count.ToString()})";
            }
            else
            {
                partMenuName = $"{Manipulator.ModelName} {description}";
                partNameLabel.ellipsisText = "";
            }

            partNameLabel.text = partMenuName;

            var color = ColorLibrary.Instance.GetStudioColorForLDrawCode(Manipulator.SrcColor);

            if (currentColorUI)
                currentColorUI.Color = color;

            UpdateReplaceWithColorUI();

            if (!widget) return;

            // The row is activated on every redraw; only the Collapsed branch below hides it
            // again.
            gameObject.SetActive(true);
            // The link alert is hidden by default and shown again only for an open group that does
            // not hold more than one part.
            linkAlert.SetActive(false);

            if (State == UIState.Open)
            {
                closedUI.gameObject.SetActive(false);
                extendedUI.gameObject.SetActive(false);

                colorUI.gameObject.SetActive(true);
                delineator.SetActive(true);

                partNameLabel.color = openedColor;

                var label = ungroupButton.GetComponentInChildren<UILabel>(true);

                if (label)
                {
                    // A group is offered for ungrouping when it holds more than one part;
                    // otherwise the button is hidden and the link alert shows. A non-group always
                    // shows the button labelled for grouping.
                    if (Manipulator.IsGroup)
                    {
                        label.text = "Ungroup issue";

                        if (!Manipulator.IsGroup)
                        {
                            ungroupButton.SetActive(false);
                        }
                        else if (!HasUniqueParts())
                        {
                            linkAlert.SetActive(true);
                            ungroupButton.SetActive(false);
                        }
                        else
                        {
                            ungroupButton.SetActive(true);
                        }
                    }
                    else
                    {
                        label.text = "Group issue";
                        ungroupButton.SetActive(true);
                    }
                }

                applyButton.SetActive(true);
                // Each redraw in the Open state closes the replacement swatch's color finder.
                replaceWithColorUI.CloseColorFinder();

                // The opened panel takes the row's width and the row takes the opened panel's
                // height; each state branch sets the row height from its own panel.
                openedUI.width  = widget.width;
                widget.height = openedUI.height;
            }
            else if (State == UIState.Closed)
            {
                partNameLabel.color = closedColor;

                openedUI.gameObject.SetActive(false);
                extendedUI.gameObject.SetActive(false);

                closedUI.gameObject.SetActive(true);

                widget.height = closedUI.height;
            }
            else if (State == UIState.Extended)
            {
                colorUI.gameObject.SetActive(false);

                ungroupButton.gameObject.SetActive(false);
                applyButton.gameObject.SetActive(false);

                delineator.SetActive(false);

                var extendedLabel = extendedUngroupButton.GetComponentInChildren<UILabel>();

                if (extendedLabel)
                {
                    if (Manipulator.IsGroup)
                    {
                        extendedLabel.text = "Ungroup issue";
                    }
                    else
                    {
                        extendedLabel.text = "Group issue";
                    }
                }

                extendedUI.gameObject.SetActive(true);

                widget.height = extendedUI.height;
            }
            else if (State == UIState.Collapsed)
            {
                // A collapsed row gets zero height and is deactivated; Uncollapse or the next
                // UpdateUI activates it again.
                widget.height = 0;
                gameObject.SetActive(false);
            }

            // Stretches the row across its parent: relative anchors 0 to 1 with no absolute
            // offsets.
            widget.leftAnchor.relative  = 0;
            widget.rightAnchor.relative = 1;

            widget.leftAnchor.absolute  = 0;
            widget.rightAnchor.absolute = 0;

            UpdateBrickIcon();

            // Children are sized only after the row's own anchors are set, so they pick up the
            // row's current width.
            foreach (var child in resizeChildren)
            {
                child.width = widget.width;
                child.UpdateAnchors();
            }

            OnUpdated?.Invoke(this);
        }

        /// <summary>
        /// Does the same child resizing as the end of UpdateUI, but calls ResetAndUpdateAnchors and
        /// does not redraw the row; the list calls it when its width changes.
        /// </summary>
        public void Size()
        {
            foreach (var child in resizeChildren)
            {
                child.width = widget.width;
                child.ResetAndUpdateAnchors();
            }
        }

        /// <summary>
        /// Does nothing while locked or when the state is unchanged, so OnStateChanged fires only
        /// on a real change, and only after the redraw.
        /// </summary>
        public void SetState(UIState uiState)
        {
            if (locked) return;

            if (State == uiState) return;

            State = uiState;

            UpdateUI();

            OnStateChanged?.Invoke(this);
        }

        public void Extend()
        {
            SetState(UIState.Extended);
        }

        public void Retract()
        {
            SetState(UIState.Open);
        }

        /// <summary>
        /// Unfold and Fold leave a collapsed row alone, so selecting or deselecting never brings
        /// back rows hidden by search.
        /// </summary>
        public void Unfold()
        {
            if (State == UIState.Collapsed) return;

            SetState(UIState.Open);
        }

        public void Fold()
        {
            if (State == UIState.Collapsed) return;

            SetState(UIState.Closed);
        }

        /// <summary>
        /// Opens the row first, unless it is collapsed, and then notifies listeners, so handlers
        /// see the new state.
        /// </summary>
        public void DoSelect()
        {
            Unfold();
            OnSelected?.Invoke(this);
        }

        public void DoDeselect()
        {
            Fold();
            OnDeselected?.Invoke(this);
        }

        public void Collapse()
        {
            SetState(UIState.Collapsed);
        }

        /// <summary>
        /// Only reactivates the GameObject; State stays Collapsed until something calls SetState.
        /// </summary>
        public void Uncollapse()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Collapses the row first, then raises OnApply; the owner carries out the color change.
        /// </summary>
        public void Apply()
        {
            Collapse();
            OnApply?.Invoke(this);
        }

        /// <summary>
        /// Clones the template under the parent, sets its local scale to one and returns its row
        /// component. Returns null when the clone is not a GameObject, and the component lookup can
        /// also yield null.
        /// </summary>
        public static ColorValidatorPartUIBehaviour Create(Object orig, Vector3 pos, Quaternion rot, Transform parent)
        {
            var go = Instantiate(orig, pos, rot, parent) as GameObject;
            
            if (!go) return null;

            go.transform.localScale = Vector3.one;

            return go.GetComponent<ColorValidatorPartUIBehaviour>();
        }
    }
}
