/*
 * Holds an ordered list of debug entries added as separators, text boxes or buttons, each tagged
 * with a category and a creator id. A host reads items to show them or to press a button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldator.Core
{
    public class DebugMenu : MonoBehaviour
    {
        /// <summary>
        /// A separator has no label, a text box no action, a button both.
        /// </summary>
        public class Item
        {
            public string category;
            public string label;
            public Action onPressed;
            public string creatorId;
        }

        /// <summary>
        /// Kept in the order added; nothing here removes items, and labels need not be unique.
        /// </summary>
        public readonly List<Item> items = new List<Item>();

        public void AddSeparator(string category, string creatorId)
        {
            items.Add(new Item { category = category, creatorId = creatorId });
        }

        public void AddTextBox(string category, string text, string creatorId)
        {
            items.Add(new Item { category = category, label = text, creatorId = creatorId });
        }

        public void AddButton(string category, string label, Action onPressed, string creatorId)
        {
            items.Add(new Item { category = category, label = label, onPressed = onPressed, creatorId = creatorId });
        }
    }
}
