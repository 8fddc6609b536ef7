// Stand-in for Michsky Modern UI Pack's CustomDropdown (a UI plug-in): a plain stand-in. It keeps its items and
// the selected one (internal selectedItemIndex, selectedText). ChangeDropdownInfo selects an item and raises that
// item's OnItemSelection; a listener that calls ChangeDropdownInfo again meanwhile only selects (no second raise).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Michsky.UI.ModernUIPack
{
    public class CustomDropdown : MonoBehaviour
    {
        [Serializable]
        public class Item
        {
            public string itemName = "Dropdown Item";
            public UnityEvent OnItemSelection = new UnityEvent();
        }

        public List<Item> dropdownItems = new List<Item>();
        internal int selectedItemIndex;
        internal string selectedText;
        private bool selecting;

        public void ChangeDropdownInfo(int itemIndex)
        {
            if (itemIndex < 0 || itemIndex >= dropdownItems.Count)
                throw new ArgumentOutOfRangeException(nameof(itemIndex), "The dropdown has " + dropdownItems.Count + " items.");
            selectedItemIndex = itemIndex;
            selectedText = dropdownItems[itemIndex].itemName;
            if (selecting) return;
            selecting = true;
            try
            {
                dropdownItems[itemIndex].OnItemSelection?.Invoke();
            }
            finally
            {
                selecting = false;
            }
        }
    }
}
