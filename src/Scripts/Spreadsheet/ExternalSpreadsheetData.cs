/*
 * Provides attributes that describe how a property appears as a spreadsheet column (names, filter
 * options, sizes), and SpreadsheetComponent, a list-view row that builds one
 * SpreadsheetComponentElement per column and fills it from an ISpreadsheetData. Initialise hands
 * PopulateCoroutine to a host MonoBehaviour. That coroutine clears old elements, creates or reuses
 * one element per kept column, sorts both by Id and stores them as two index-aligned arrays before
 * setting Initialised. SetData then stores ContentData and runs UpdateElementContent, either at
 * once or as a coroutine with a fade. Both paths call ContentData's pre-update hook, then its
 * per-element hook, then its post-update hook, in that order. UpdateElementParents activates or
 * hides elements from the same arrays and rebuilds the layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Briteto;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UIWidgets;
using Briteto.ContentLibrary;

namespace Briteto.Spreadsheet
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class IgnoreAttribute : Attribute { }

    /// <summary>
    /// Supplies up to four names for a column. Unset names fall back along a fixed chain, so only
    /// the full name is ever required.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ItemNameAttribute : Attribute
    {
        private string fullName;
        private string longName;
        private string shortName;
        /// <summary>
        /// Readonly, so it can only come from the constructor, unlike the other three names, which
        /// have setters.
        /// </summary>
        private readonly string hiddenName;

        /// <summary>
        /// Title and FullName read the same field; Title is the settable form for named attribute
        /// arguments.
        /// </summary>
        public string Title { get { return fullName; } set { fullName = value; } }

        public string TitleShort { get { return shortName; } set { shortName = value; } }

        public string TitleLong { get { return longName; } set { longName = value; } }

        public string FullName {
            get { return fullName; }
        }

        /// <summary>
        /// Falls back to the full name when no long name was given.
        /// </summary>
        public string LongName {
            get { return (longName ?? fullName); }
        }

        /// <summary>
        /// Tries short, then long, then full. For example, ItemNameAttribute("Race Number",
        /// shortName: "No") gives ShortName "No", while with only "Race Number" given it also gives
        /// "Race Number".
        /// </summary>
        public string ShortName {
            get { return (shortName ?? longName ?? fullName); }
        }

        public string HiddenName {
            get { return (hiddenName ?? fullName); }
        }

        public ItemNameAttribute(string fullName = null, string shortName = null, string longName = null, string hiddenName = null) {
            this.fullName = fullName;
            this.longName = longName;
            this.shortName = shortName;
            this.hiddenName = hiddenName;
        }
    }

    /// <summary>
    /// Filter and sort options for a column. The readonly fields come from the constructor; the
    /// bool properties can only be set as named arguments and default to false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class FilterDisplayAttribute : Attribute
    {
        public readonly bool CanSort = true;
        /// <summary>
        /// Stored inverted from the constructor's sortAscending, so the default sortAscending =
        /// true leaves this false.
        /// </summary>
        public readonly bool SortDesending = false;
        public readonly bool VisibleData = true;
        public readonly bool VisibleCategory = true;
        public readonly bool CanChangeVisibility = true;
        public readonly bool LocalisedData = false;

        public bool Comparisons { get; set; }
        public bool Checklist { get; set; }
        public bool TextIndicator { get; set; }
        public bool AscendingSort { get; set; }
        public bool DescendingSort { get; set; }
        public bool IncludeExcludeList { get; set; }

        /// <summary>
        /// The field initialisers are overwritten here, so the constructor defaults are the values
        /// that count.
        /// </summary>
        public FilterDisplayAttribute(bool canSort = true, bool sortAscending = true, bool visibleData = true, bool visibleCategory = true,
            bool canChangeVisibility = true, bool localisedData = false)
        {
            this.CanSort = canSort;
            this.SortDesending = !sortAscending;
            this.VisibleData = visibleData;
            this.VisibleCategory = visibleCategory;
            this.CanChangeVisibility = canChangeVisibility;
            this.LocalisedData = localisedData;
        }
    }

    /// <summary>
    /// Each dimension defaults to -1 when not given, a negative value like the ones
    /// SpreadsheetComponentElement's size setters skip.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class MinimumSizeAttribute : Attribute
    {
        public readonly float Width;
        public readonly float Height;

        public MinimumSizeAttribute(float width = -1f, float height = -1f) {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Width can also be set as a named attribute argument, through the field or the width
    /// property; Height is fixed by the constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class PreferredSizeAttribute : Attribute
    {
        public float Width;
        public readonly float Height;

        public float width { get { return Width; } set { Width = value; } }

        public PreferredSizeAttribute(float width = -1f, float height = -1f) {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// One spreadsheet row. Its cachedItemData[i] and cachedComponentElements[i] always describe
    /// the same column, and every loop below indexes both arrays with the same i.
    /// </summary>
    public class SpreadsheetComponent : ListViewItem, IResizableItem
    {
        public delegate System.Collections.IEnumerator CoroutineFunction(SpreadsheetComponentElement element);

        /// <summary>
        /// Hand-placed elements matched by GameObject name against an item's FullName. Each match
        /// is removed from this list once used, so anything left after population triggers a
        /// warning.
        /// </summary>
        [SerializeField]
        private List<SpreadsheetComponentElement> precreatedComponentElements = new List<SpreadsheetComponentElement>();

        /// <summary>
        /// When true, columns whose item data is not VisibleData are hidden and skipped by content
        /// updates; when false, they keep their current active state.
        /// </summary>
        [SerializeField]
        private bool onlyShowVisibleData = true;

        [SerializeField]
        private SpreadsheetComponentElement ComponentElementPrefab = null;

        /// <summary>
        /// Chooses what each element shows: one of the three item names as header text, or Value,
        /// which shows per-row data from ContentData.
        /// </summary>
        [SerializeField]
        private DataValueType dataValueType = DataValueType.FullName;

        [SerializeField]
        private Toggle selectionToggle = null;

        [SerializeField]
        private Image componentImage = null;

        [SerializeField]
        public Briteto.VELNETIX.HorseSilk horseSilkPanel;

        [SerializeField]
        public Briteto.VELNETIX.HorseNumberPanel horseNumberPanel;

        /// <summary>
        /// Subtracted from every override size before it is applied. For example, an
        /// OverrideElementMinSize of (100, 30) with a buffer of (4, 0) becomes (96, 30), while an
        /// unset (-1, -1) becomes (-5, -1) and stays negative, so the size setters skip it.
        /// </summary>
        [SerializeField]
        private Vector2 overrideElementBuffer = Vector2.zero;

        [SerializeField]
        private GameObject toggle = null;

        [SerializeField]
        private GameObject selfConfiguration = null;

        [SerializeField]
        private Transform elementParentTransform = null;

        [SerializeField]
        private CanvasGroup elementsCanvasGroup = null;

        [SerializeField]
        private Sprite nonScratchedSprite = null;

        [SerializeField]
        private Sprite scratchedSprite = null;

        /// <summary>
        /// Host that runs the population and cleanup coroutines. Because they run on the host, the
        /// StopAllCoroutines call in SetData does not cancel a population in progress.
        /// </summary>
        private MonoBehaviour parentCoroutine = null;

        /// <summary>
        /// Set once in Initialise and then detached from this row; reused precreated elements are
        /// placed relative to it.
        /// </summary>
        private Transform cachedDataParent = null;

        private const float FadeInDuration = 0.4f;

        private SpreadsheetItemData[] cachedItemData = null;

        private SpreadsheetComponentElement[] cachedComponentElements = null;

        /// <summary>
        /// Becomes true only after a full, non-append population. AppendColumn and RemoveColumns do
        /// nothing until then, and content updates wait for it.
        /// </summary>
        public bool Initialised { get; private set; }

        /// <summary>
        /// True while a content update is running, including while one waits for initialisation or
        /// a fade.
        /// </summary>
        public bool UpdatingContent { get; private set; }

        [SerializeField]
        private Image backgroundImage = null;

        public Image Background { get { return backgroundImage; } }

        public UnityEngine.Events.UnityEvent OnElementsRearranged = new UnityEngine.Events.UnityEvent();

        #region player win colored color bet display

        [Header("PlayerBet objects")]
        public Image winGradient;

        #endregion player win colored color bet display

        #region Display silk horse finish position Objects

        [Header("Toggle position objects")]
        [SerializeField]
        private CanvasGroup silkToggleCanvasGroup;

        [SerializeField]
        private Image silkPositionImage;

        [SerializeField]
        private Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn silkPositionText;

        [SerializeField]
        private CanvasGroup silkPositionCanvasGroup;

        #endregion Display silk horse finish position Objects

        /// <summary>
        /// Reference to parent/host spreadsheet -- this will be set by the spreadsheet component.
        /// </summary>
        [SerializeField]
        private Spreadsheet mySpreadsheet = null;

        /// <summary>
        /// Get/set the asssociated spreadsheet instance.
        /// </summary>
        /// <returns></returns>
        public Spreadsheet GetSpreadsheet() { return mySpreadsheet; }

        /// <summary>
        /// Get/set the assocated spreadsheet instance.
        /// </summary>
        /// <param name="newSpreadsheet"></param>
        public void SetSpreadsheet(Spreadsheet newSpreadsheet) { mySpreadsheet = newSpreadsheet; }
        #region Public Properties

        public Briteto.VELNETIX.UnityEventBool OnSelectedDataChange = new Briteto.VELNETIX.UnityEventBool();

        [Header("Selected State")]
        [SerializeField]
        private bool selected = true;

        [SerializeField]
        private Color mainColor = Color.white;

        public bool Selected { get { return (selected); } }

        public ISpreadsheetData ContentData { get; private set; }

        public SpreadsheetComponentElement[] ComponentElements { get { return cachedComponentElements; } }

        public SpreadsheetItemData[] ItemData { get { return cachedItemData; } }

        /// <summary>
        /// Null until the first population has stored its elements.
        /// </summary>
        public GameObject[] ObjectsToResize {
            get {
                if (null != cachedComponentElements) {
                    return (Array.ConvertAll(cachedComponentElements, (element) => element.gameObject));
                }

                return (null);
            }
        }
        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// For each axis, prefers the prefab's preferred size, then its min size, and otherwise
        /// gives 0. For example, preferredWidth -1 and minWidth 120 give x = 120, and
        /// preferredHeight 40 gives y = 40.
        /// </summary>
        public Vector2 GetDefaultElementSize() {
            LayoutElement elementPrefabLayoutElement = ComponentElementPrefab.GetComponent<LayoutElement>();
            Vector2 returnValue = Vector2.zero;

            if (0 < elementPrefabLayoutElement.preferredWidth) {
                returnValue.x = elementPrefabLayoutElement.preferredWidth;
            }
            else if (0 < elementPrefabLayoutElement.minWidth) {
                returnValue.x = elementPrefabLayoutElement.minWidth;
            }

            if (0 < elementPrefabLayoutElement.preferredHeight) {
                returnValue.y = elementPrefabLayoutElement.preferredHeight;
            }
            else if (0 < elementPrefabLayoutElement.minHeight) {
                returnValue.y = elementPrefabLayoutElement.minHeight;
            }

            return (returnValue);
        }

        /// <summary>
        /// Clean any existing components and populate the spreadsheet based on the provided array of spreadsheet items
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="itemDataArray"></param>
        /// <returns></returns>
        public UnityEngine.Coroutine Initialise(MonoBehaviour parent, SpreadsheetItemData[] itemDataArray) {
            // Kept so PopulateCoroutine can start the cleanup coroutine on the same host.
            parentCoroutine = parent;
            UpdateElementParents(true);

            if (null == cachedDataParent) {
                // The object returned by CreateChild is detached to the scene root by the next
                // line, so it is not laid out as part of this row.
                cachedDataParent = base.transform.CreateChild("SpreadsheetComponent_" + name).transform;
                cachedDataParent.SetParent(null);
            }

            UpdateElementParents(true);

            // The returned Coroutine lets callers yield until population ends and Initialised is
            // set.
            return (parent.StartCoroutine(PopulateCoroutine(itemDataArray)));
        }

        /// <summary>
        /// Appends new not already inlcuded SpreadsheetItemDatas to the comoponent
        /// </summary>
        /// <param name="itemDataArray">Population item data.</param>
        /// <param name="sortColumns">If set to <c>false</c> sort columns.</param>
        /// <param name="ColumnAppendedCallback">Column appended callback.</param>
        public void AppendColumn(SpreadsheetItemData[] itemDataArray,
                bool sortColumns = true, System.Action ColumnAppendedCallback = null) {
            // The append path keeps the existing elements and skips cleanup and the alpha
            // handling; the new columns are sorted in by Id when sortColumns is true.
            if (Initialised) {
                StartCoroutine(PopulateCoroutine(itemDataArray, true, sortColumns, ColumnAppendedCallback));
            }
        }

        /// <summary>
        /// Removes the elements whose ItemData is in the array, and the matching item data, from
        /// both cached arrays so they stay aligned. Does nothing before initialisation.
        /// </summary>
        public void RemoveColumns(SpreadsheetItemData[] itemDataArray) {
            if (Initialised) {
                List<SpreadsheetComponentElement> componentElementList = cachedComponentElements.ToList();
                // Walks backwards so RemoveAt does not shift entries the loop has yet to visit.
                for (int i = componentElementList.Count - 1; i >= 0; i--) {
                    if (itemDataArray.Contains(componentElementList[i].ItemData)) {
                        // Deactivated first because Destroy only takes effect at the end of the
                        // frame, and the element should leave the layout at once.
                        componentElementList[i].gameObject.SetActive(false);
                        Destroy(componentElementList[i].gameObject);
                        componentElementList.RemoveAt(i);
                    }
                }
                cachedComponentElements = componentElementList.ToArray();

                List<SpreadsheetItemData> itemDataList = cachedItemData.ToList();
                for (int i = 0; i < itemDataArray.Length; i++) {
                    itemDataList.Remove(itemDataArray[i]);
                }
                cachedItemData = itemDataList.ToArray();
            }
        }

        /// <summary>
        /// Builds the element list. A full population (append false) also clears the old elements
        /// and hides this row's own Graphic until the new elements are shown.
        /// </summary>
        private IEnumerator PopulateCoroutine(SpreadsheetItemData[] itemDataArray, bool append = false, bool forceSort = true, System.Action populatedCallback = null) {
            Coroutine cleanOldElements = null;
            Graphic graphic = GetComponent<Graphic>();
            float graphicAlpha = 0f;

            if (!append) {
                // Runs alongside this coroutine; it nulls cachedComponentElements when done, so
                // the new arrays are stored only after waiting on it below.
                cleanOldElements = parentCoroutine.StartCoroutine(CleanCurrentElementsCoroutine());
                if (null != graphic) {
                    Color color = graphic.color;
                    // Remembers the original alpha so it can be restored once the new elements are
                    // in place.
                    graphicAlpha = color.a;
                    color.a = 0f;
                    graphic.color = color;
                }
            }

            int dataValueCount = itemDataArray.Length;
            List<SpreadsheetComponentElement> componentElementList = new List<SpreadsheetComponentElement>();
            List<SpreadsheetItemData> spreadsheetItemDataList = new List<SpreadsheetItemData>();
            if (append) {
                componentElementList.AddRange(cachedComponentElements);
                spreadsheetItemDataList.AddRange(cachedItemData);
            }

            for (int i = 0; i < dataValueCount; i++) {
                SpreadsheetItemData itemData = itemDataArray[i];
                // Columns that are neither visible nor able to change visibility get no element at
                // all, so they cannot be shown later without another population.
                if (itemData.VisibleData || itemData.CanChangeVisibility) {
                    spreadsheetItemDataList.Add(itemData);
                    SpreadsheetComponentElement componentElement = precreatedComponentElements.Find((element) => (element.name == itemData.FullName));
                    if (null == componentElement) {
                        componentElement = ComponentElementPrefab.InstantiatePrefab<SpreadsheetComponentElement>(elementParentTransform);
                        componentElement.SetSpreadsheetComponent(this);
                    }
                    else {
                        // A reused precreated element is marked CustomElement and removed from the
                        // pool so it cannot be matched twice.
                        componentElement.transform.ResetSelfSpace(cachedDataParent, true, false);
                        precreatedComponentElements.Remove(componentElement);
                        componentElement.CustomElement = true;
                    }
                    componentElement.ItemData = itemData;
                    componentElement.SetMinimumSize(itemData.OverrideElementMinSize - overrideElementBuffer);
                    componentElement.SetPreferredSize(itemData.OverrideElementPreferredSize - overrideElementBuffer);
                    componentElement.name = itemData.FullName;

                    switch (dataValueType) {
                        case DataValueType.FullName: { componentElement.SetText(itemData.FullName, true); } break;
                        case DataValueType.LongName: { componentElement.SetText(itemData.LongName, true); } break;
                        case DataValueType.ShortName: { componentElement.SetText(itemData.ShortName, true); } break;
                        // In Value mode, a non-localised placeholder is shown until
                        // UpdateElementContent writes the real value.
                        case DataValueType.Value: { componentElement.SetText("-", false); } break;
                    }

                    componentElementList.Add(componentElement);
                }
                
            }

            // Return null so elements are created, but not placed on screen yet
            yield return null;

            if (0 < precreatedComponentElements.Count) {
                Debug.LogWarning("Not all precreated componenet elements were used!", gameObject);
            }

            // Now allow time for the old elements to be destroyed
            if (null != cleanOldElements) {
                // Yielding on the cleanup coroutine guarantees it has nulled the old array before
                // the new one is stored below.
                yield return cleanOldElements;
            }

            if (forceSort) {
                // Both lists are sorted with the same Id key, which keeps each element at the
                // index of its own item data.
                spreadsheetItemDataList.Sort((x, y) => (x.Id.CompareTo(y.Id)));
                componentElementList.Sort((x, y) => (x.ItemData.Id.CompareTo(y.ItemData.Id)));
            }

            cachedItemData = spreadsheetItemDataList.ToArray();
            cachedComponentElements = componentElementList.ToArray();

            if (!append) {
                ShowElements();
                UpdateElementParents(false);
                // An original alpha of 0 needs no restore, since the Graphic was already
                // invisible.
                if (null != graphic && 0f != graphicAlpha) {
                    Color color = graphic.color;
                    color.a = graphicAlpha;
                    graphic.color = color;
                }
                Initialised = true;
            }
            else {
                UpdateElementParents(false);
            }

            // Called on both paths once the arrays are stored and the layout is rebuilt.
            populatedCallback?.Invoke();
        }

        /// <summary>
        /// Sets the row's data and refreshes its elements. It returns a Coroutine only when a
        /// transition runs, and null otherwise.
        /// </summary>
        public Coroutine SetData(ISpreadsheetData data, bool unselectedVisible, bool newData) {
            // Cancels any content update, fade or append running on this component, so the new
            // data is never overwritten by an older update finishing later.
            StopAllCoroutines();
            ContentData = data;

            // Synchronise the selection state / toggle if there is one
            if (null != selectionToggle) {
                if (null == ContentData) {
                    // With no data, the toggle is shown on but locked.
                    selectionToggle.interactable = false;
                    selectionToggle.isOn = true;
                }
                else {
                    selectionToggle.interactable = ContentData.CanChangeSelected;
                    selectionToggle.isOn = ContentData.Selected;
                }

                // If we aren't supposed to display unselected items and this item isn't selected, turn off the new data flag
                // so it isn't displayed (should be null'ed unless there is actually data in it).
                if (!unselectedVisible && !selectionToggle.isOn) newData = false;
            }

            // Now actually update the content of the component to match the underlying data.
            if (newData && gameObject.activeInHierarchy) {
                return (StartCoroutine(this.UpdateElementContentCoroutine(newData)));
            }
            else {
                UpdateElementContent();
                return (null);
            }
        }

        /// <summary>
        /// Reapplies visibility, then refreshes content without the fade.
        /// </summary>
        public void RefreshCategoryVisibility() {
            UpdateElementParents();
            if (gameObject.activeInHierarchy) { StartCoroutine(UpdateElementContentCoroutine(false)); } 
            else { UpdateElementContent(); }
        }

        public void RefreshElementOrder() {
            UpdateElementParents(true);
        }

        //Sets this list's colour
        public void SetColors(Color color) {
            mainColor = color;
        }

        /// <summary>
        /// Does nothing unless both sprites are assigned. In that case a scratched row also gets a
        /// non-interactive toggle.
        /// </summary>
        public void SetSprite(bool isScratched) {
            if(scratchedSprite != null && nonScratchedSprite != null) {
                if(backgroundImage != null) {
                    backgroundImage.sprite = isScratched ? scratchedSprite : nonScratchedSprite;
                }
                selectionToggle.interactable = !isScratched;
            }
        }

        /// <summary>
        /// Updates the local flag and ContentData and fires the event; the selection toggle itself
        /// is not changed here.
        /// </summary>
        public void SetSelected(bool value) {
            selected = value;
            if(ContentData != null) ContentData.Selected = value;
            OnSelectedDataChange.Invoke(value);
        }

        /// <summary>
        /// Positions 1 to 4 replace the selection toggle with a coloured position badge. Any other
        /// value, including 0 and negatives, shows the toggle again.
        /// </summary>
        public void SetFinishedPosition(int finishPosition) {
            if(finishPosition > 0 && finishPosition <= 4) {
                Color finishPostionColorCode = 
                    Briteto.VELNETIX.StaticReferences.Instance.GetOrdinalColorScheme(Briteto.VELNETIX.StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, finishPosition); 
                // The text tint is derived from the badge colour's brightness so it stays readable
                // against it.
                Color tintColor = Briteto.ContentLibrary.UtilityColor.GetForgroundColorByBackgroundBrightness(finishPostionColorCode);

                silkPositionImage.color = finishPostionColorCode;

                silkToggleCanvasGroup.SetCanvasVisible(false);
                silkPositionCanvasGroup.SetCanvasVisible(true);
                silkPositionText.SetText(finishPosition.Ordinal());
                silkPositionText.TextComponent.color = tintColor;
                return;
            }

            silkToggleCanvasGroup.SetCanvasVisible(true);
            silkPositionCanvasGroup.SetCanvasVisible(false);
        }

        /// <summary>
        /// Update the visibility of this component's child elements based on the visibility and exclusion
        /// of their item data, then rebuild the layout.
        /// </summary>
        public void UpdateElementParents(bool appendNewCategory = true)
        {
            int itemDataCount = (null == cachedItemData) ? 0 : cachedItemData.Length;
            Vector2 defaultMinSize = ComponentElementPrefab.GetMinSize() - overrideElementBuffer;

            for (int i = 0; i < itemDataCount; i++)
            {
                SpreadsheetItemData itemData = cachedItemData[i];
                SpreadsheetComponentElement componentElement = cachedComponentElements[i];

                // Excluded always hides an element. An element that is not visible is hidden only
                // when onlyShowVisibleData is set; otherwise its current active state is kept.
                if ((onlyShowVisibleData && !itemData.VisibleData) || itemData.Excluded)
                {
                    componentElement.gameObject.SetActive(false);
                }
                else if (itemData.VisibleData)
                {
                    Transform elementTransform = componentElement.transform;
                    componentElement.gameObject.SetActive(true);
                }

                if(toggle != null) {
                    toggle.transform.SetAsFirstSibling();
                }
            }

            // Rebuilt immediately so element sizes are final within this frame before
            // OnElementsRearranged listeners run.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
            OnElementsRearranged.Invoke();
        }

        /// <summary>
        /// Forces full alpha on each shown element's Graphic and text, using the same visibility
        /// skip as the content updates.
        /// </summary>
        private void ShowElements()
        {
            int itemDataCount = (null == cachedItemData) ? 0 : cachedItemData.Length;

            for (int i = 0; i < itemDataCount; i++)
            {
                SpreadsheetItemData itemData = cachedItemData[i];

                if ((onlyShowVisibleData) && (!itemData.VisibleData)) continue;
                {
                    SpreadsheetComponentElement componentElement = cachedComponentElements[i];
                    Graphic elementGraphic = componentElement.GetComponent<Graphic>();

                    if (null != elementGraphic)
                    {
                        Color graphicColour = elementGraphic.color;
                        graphicColour.a = 1f;
                        elementGraphic.color = graphicColour;
                    }

                    if (null != componentElement.Text)
                    {
                        Color textColour = componentElement.Text.TextComponent.color;
                        textColour.a = 1f;
                        componentElement.Text.TextComponent.color = textColour;
                    }
                }
            }
        }

        #endregion // Public Functions

        #region Protected Functions

        /// <summary>
        /// Immediate version of the content refresh. It retries itself by name every 0.1 seconds
        /// until Initialised is true.
        /// </summary>
        private void UpdateElementContent() {
            UpdatingContent = true;

            // Always cancel the invoke command if it is running - if the invoke happens we end up stuck swapping
            // between two spreadsheets constantly
            if (IsInvoking("UpdateElementContent")) CancelInvoke("UpdateElementContent");
            
            // If the component isn't initialised yet, just wait for things to come together.
            if (!Initialised) {
                Invoke("UpdateElementContent", 0.1f);
                return;
            }

            // If we aren't passed any data make the spreadsheet empty
            if (null == ContentData) {
                // With no data, the elements keep whatever they last showed.
                UpdatingContent = false;
                return;
            }

            ContentData.OnComponentPreUpdate(this);

            int itemDataCount = cachedItemData.Length;

            // Update row content
            for (int i = 0; i < itemDataCount; i++) {
                SpreadsheetItemData itemData = cachedItemData[i];

                if ((onlyShowVisibleData) && (!itemData.VisibleData)) continue;
                {
                    SpreadsheetComponentElement componentElement = cachedComponentElements[i];
                    componentElement.ItemData = itemData;

                    // A string value clears the image and a Sprite value clears the text. Other
                    // value types leave both as they were, but still reach
                    // OnComponentElementUpdate.
                    if (DataValueType.Value == dataValueType) {
                        if (typeof(string) == itemData.ValueType) {
                            componentElement.SetText(itemData.GetValueString(ContentData), itemData.LocalisedData);
                            componentElement.SetImage(null);
                        }
                        else if (typeof(Sprite) == itemData.ValueType) {
                            componentElement.SetImage(itemData.GetValueImage(ContentData));
                            componentElement.SetText(string.Empty, true);
                        }
                    }

                    // Call any element specific functions that this component requires - there are implicit requirements in components that
                    // use spreadsheet components to know what order calls are made in unfortunately, so this section has to stay fixed where it is.
                    ContentData.OnComponentElementUpdate(itemData.FullName, componentElement);
                }
            }

            // No fade on this path: the elements are shown at full alpha right away.
            elementsCanvasGroup.alpha = 1f;
            ContentData.OnComponentPostUpdate(this, cachedComponentElements);
            UpdatingContent = false;
        }

        // This function has all the same logic as above, but allows a delay to occur while new data request completes.
        private IEnumerator UpdateElementContentCoroutine(bool allowTransitions) {
            UpdatingContent = true;

            // Always cancel the invoke command if it is running - if the invoke happens we end up stuck swapping
            // between two spreadsheets constantly
            if (IsInvoking("UpdateElementContent")) CancelInvoke("UpdateElementContent");

            // If the component isn't initialised yet, just wait for things to come together.
            while (!Initialised) yield return null;

            // If we aren't passed any data make the spreadsheet empty
            if (null == ContentData) {
                UpdatingContent = false;
                yield break;
            }

            ContentData.OnComponentPreUpdate(this);

            int itemDataCount = cachedItemData.Length;

            // Update row content
            for (int i = 0; i < itemDataCount; i++) {
                SpreadsheetItemData itemData = cachedItemData[i];

                if ((onlyShowVisibleData) && (!itemData.VisibleData)) continue;
                {
                    SpreadsheetComponentElement componentElement = cachedComponentElements[i];
                    componentElement.ItemData = itemData;

                    if (DataValueType.Value == dataValueType) {
                        if (typeof(string) == itemData.ValueType) {
                            componentElement.SetText(itemData.GetValueString(ContentData), itemData.LocalisedData);
                            componentElement.SetImage(null);
                        }
                        else if (typeof(Sprite) == itemData.ValueType) {
                            componentElement.SetImage(itemData.GetValueImage(ContentData));
                            componentElement.SetText(string.Empty, true);
                        }
                    }

                    // Call any element specific functions that this component requires - there are implicit requirements in components that
                    // use spreadsheet components to know what order calls are made in unfortunately, so this section has to stay fixed where it is.
                    ContentData.OnComponentElementUpdate(itemData.FullName, componentElement);
                }
            }

            // Do a hide and a fade in call because slightly out of scale text will look a little jarring.
            if (allowTransitions) {
                // Stops any earlier fade so two transitions never drive the same CanvasGroup.
                if (null != elementsFadeRoutine) TransitionManager.StopTransition(elementsFadeRoutine);
                // The completion callback clears the field, so the stop check above only sees a
                // fade still running. Yielding here puts the post-update hook after the fade.
                yield return (elementsFadeRoutine = elementsCanvasGroup.SetCanvasAlphaOverTime(0.0f, 1.0f, FadeInDuration, 0.0f,
                    null, () => { elementsFadeRoutine = null; }));
            }

            ContentData.OnComponentPostUpdate(this, cachedComponentElements);
            UpdatingContent = false;
        }

        #endregion // Protected Functions

        #region Private Variabless

        /// <summary>
        /// The running fade-in, or null when none is active.
        /// </summary>
        private Coroutine elementsFadeRoutine = null;

        #endregion // Private Variabless

        #region  Lifecycle Functions

        /// <summary>
        /// Detaches and deactivates every current element at once, waits a frame, then destroys
        /// them five per frame. For example, 12 elements are destroyed as 5, 5 and then 2 across
        /// three frames.
        /// </summary>
        private IEnumerator CleanCurrentElementsCoroutine() {
            int childCount = (null == cachedComponentElements) ? 0 : cachedComponentElements.Length;
            if (0 < childCount) {
                List<GameObject> dataElementObjects = new List<GameObject>();
                for (int i = 0; i < childCount; i++) {
                    GameObject childObj = cachedComponentElements[i].gameObject;
                    dataElementObjects.Add(childObj);
                    childObj.transform.SetParent(null);
                    childObj.SetActive(false);
                    Debug.Log(childObj);
                }

                yield return null;

                // Counts down from 5 and yields when it reaches 0, then resets.
                int iterations = 5;
                for (int i = 0; i < childCount; i++) {
                    Destroy(dataElementObjects[i]);
                    if (0 == --iterations) {
                        iterations = 5;
                        yield return null;
                    }
                }

                // Null the array because this means that we couldn't possibly have any cached elements
                cachedComponentElements = null;
            }
        }

        #endregion  // Lifecycle Functions

        /// <summary>
        /// The first three values show localised header names; Value shows per-row data that
        /// UpdateElementContent fills in.
        /// </summary>
        private enum DataValueType
        {
            FullName,
            LongName,
            ShortName,
            Value
        }
    }
}
