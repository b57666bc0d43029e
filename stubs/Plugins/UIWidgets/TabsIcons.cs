// Stand-in for UIWidgets' TabsIcons: tabs whose selected tab shows its object.
using System;
using UnityEngine;

namespace UIWidgets
{
	[Serializable]
	public class TabIcons
	{
		public string Name;
		public GameObject TabObject;
	}

	public class TabsIcons : MonoBehaviour
	{
		public TabIcons[] TabObjects = new TabIcons[0];

		public TabIcons SelectedTab { get; private set; }

		protected virtual void Start()
		{
			if (SelectedTab == null && TabObjects.Length > 0) SelectTab(TabObjects[0].Name);
		}

		public void SelectTab(string tabName)
		{
			TabIcons tab = Array.Find(TabObjects, t => t.Name == tabName);
			if (tab == null) return;
			SelectedTab = tab;
			foreach (TabIcons t in TabObjects)
			{
				if (t.TabObject != null) t.TabObject.SetActive(t == tab);
			}
		}
	}
}
