// Stand-in for UIWidgets' ListViewItem: the base component of a list view's item.
using UnityEngine;

namespace UIWidgets
{
	public class ListViewItem : MonoBehaviour { }
}
