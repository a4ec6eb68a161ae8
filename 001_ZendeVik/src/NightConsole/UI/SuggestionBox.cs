using ZendeVik.NightConsole.AI;
using UnityEngine;

namespace ZendeVik.NightConsole.UI
{
    /// <summary>
    /// Drop-down of auto-complete entries; each entry is a pooled "SuggestionTemplate" item under
    /// content, kept in the same order as Suggestions so child index and list index match.
    /// </summary>
    public class SuggestionBox : MonoBehaviour
    {
        [field: Space]
        [SerializeField]
        private bool precache = true;

        [SerializeField]
        private GameObject mainUI;

        [SerializeField]
        private Transform content;

        public UnityEngine.UI.Button Selected { get; private set; }
        public System.Collections.Generic.List<Suggestion> Suggestions { get; set; } = new System.Collections.Generic.List<Suggestion>();

        public int SelectedIndex { get; set; }

        public bool IsExpanded => mainUI.activeInHierarchy;

        private void Start()
        {
            // Filling the pool at start means the first suggestions shown need no instantiation.
            if (precache == true)
                PreCache();
        }

        /// <summary>
        /// Expand/Enables the  <see cref="mainUI"/>
        /// </summary>
        public void Expand()
        {
            mainUI.SetActive(true);
            // Expanding always selects the first entry; Select returns early when content is
            // empty.
            Select(0);
        }

        /// <summary>
        /// Collapses/Disables the  <see cref="mainUI"/>
        /// </summary>
        public void Collapse()
        {
            // Clear runs even when the UI is already hidden, so the pooled items always go back.
            Clear();
            if (mainUI.activeInHierarchy == true)// If the UI is already enabled...
                mainUI.SetActive(false);// Turn it off
        }

        /// <summary>
        ///  Add a suggestion to the  <see cref="content"/>
        /// </summary>
        public void AddSuggestion(Suggestion suggestion)
        {
            Suggestions.Add(suggestion);
            // Pooled items come back with no parent, so the parent and local transform are set here.
            Transform item = Utilities.Pool.GetFromPool<Transform>("SuggestionTemplate", "Core/UI");
            item.SetParent(content);
            Utilities.GameHelper.ResetLocalTransform(item);

            UnityEngine.UI.Button renderedButton = item.GetComponent<UnityEngine.UI.Button>();
            // Listeners are stripped first because a reused item would still hold the lambda from
            // its previous use.
            renderedButton.onClick.RemoveAllListeners();
            renderedButton.onClick.AddListener(() => Selected = renderedButton);

            item.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = suggestion.Text;
        }

        /// <summary>
        /// Clears the  <see cref="content"/> and  <see cref="Suggestions"/>
        /// </summary>
        public void Clear()
        {
            // Suggestions is only cleared when content has children; entries added without an item
            // would stay in the list.
            if (content.transform.childCount > 0)
            {
                Suggestions.Clear();
                Utilities.Pool.AddAllChildrenToPool(content, "SuggestionTemplate", false);
            }
        }

        /// <summary>
        /// Select the Button at given index
        /// </summary>
        /// <param name="index">The index to select</param>
        public void Select(int index)
        {
            // With no children, nothing changes and SelectedIndex keeps its old value.
            if (content.childCount == 0)
                return;

            // clamp index
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= Suggestions.Count)
            {
                // Clamped to the last entry, for example index 7 with 3 suggestions becomes 2.
                // This assumes Suggestions.Count matches content.childCount.
                index = Suggestions.Count - 1;
            }

            if (Selected != null)
            {
                Selected.GetComponentInChildren<UnityEngine.UI.Outline>(true).enabled = false;// Disable highlight on current selected
            }

            UnityEngine.UI.Button newSelection = content.GetChild(index).GetComponent<UnityEngine.UI.Button>();
            // Invoking onClick runs the listener from AddSuggestion, which sets Selected to this
            // button.
            newSelection.onClick.Invoke();// Set the selected

            newSelection.GetComponentInChildren<UnityEngine.UI.Outline>().enabled = true;// Highlight the new selection

            SelectedIndex = index;
            Selected = newSelection;
        }

        /// <summary>
        /// Precache <see cref="Suggestion"/>s to be used later on.
        /// </summary>
        private void PreCache(int cacheSize = 10)
        {
            GameObject itemTemplate = Resources.Load<GameObject>("Prefabs/Core/UI/SuggestionTemplate");
            for (int i = 0; i < cacheSize; i++)
            {
                // The template is loaded once and cloned cacheSize times, 10 by default.
                Utilities.Pool.AddToPool(Instantiate(itemTemplate).transform, "SuggestionTemplate");
            }
        }
    }
}
