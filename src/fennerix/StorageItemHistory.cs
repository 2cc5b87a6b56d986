/*
 * Keeps a back and forward history of storage items, each paired with its view state, as a list
 * with a cursor index. The constructor seeds the list with one item so Current works at once.
 * Forward and Back move the cursor without bounds checks, so callers test CanForward or CanBack
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace fennerix
{
    class StorageItemHistory
    {
        public class Item
        {
            public readonly StorageItem StorageItem;
            public StorageViewState StorageListViewState;
            public Item(StorageItem storageItem, StorageViewState listViewState)
            {
                this.StorageItem = storageItem;
                this.StorageListViewState = listViewState;
            }
        };

        private int m_position;

        private List<Item> m_items = new List<Item>();

        public StorageItemHistory(Item firstItem)
        {
            m_items.Add(firstItem);
            m_position = 0;
        }

        public void Append(Item item)
        {
            // Entries ahead of the cursor are dropped before adding: with [A,B,C] at position 0,
            // Append(D) keeps [A], then yields [A,D] at position 1.
            if(m_position + 1 < m_items.Count())
            {
                m_items = m_items.Take(m_position + 1).ToList();
            }
            m_items.Add(item);
            m_position++;
        }

        public void Insert(int index, Item item)
        {
            m_items.Insert(index, item);
            m_position++;
        }

        public bool CanForward()
        {
            return m_position < m_items.Count() - 1;
        }

        public bool CanBack()
        {
            return 0 < m_position;
        }

        public Item Current()
        {
            return m_items[m_position];
        }

        public Item Forward()
        {
            m_position++;
            return m_items[m_position];
        }

        public Item Back()
        {
            m_position--;
            return m_items[m_position];
        }
    };
}
