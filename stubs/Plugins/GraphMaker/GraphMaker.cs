// Stand-in for Graph Maker (WMG_*): graphs keep the series' points, labels and colours they are given; nothing is drawn
// (a pie keeps one child a slice with its label and value as text).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WMG_List<T> : List<T>
{
	public void SetList(IEnumerable<T> values)
	{
		Clear();
		AddRange(values);
	}
}

public class WMG_Graph_Manager : MonoBehaviour
{
	public void changeSpriteColor(GameObject obj, Color color)
	{
		Graphic graphic = obj != null ? obj.GetComponent<Graphic>() : null;
		if (graphic != null) graphic.color = color;
	}

	public void stretchToParent(GameObject obj)
	{
		RectTransform rect = obj.GetComponent<RectTransform>();
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		rect.offsetMin = Vector2.zero;
		rect.offsetMax = Vector2.zero;
	}
}

public class WMG_Legend : MonoBehaviour
{
	public bool hideLegend;
}

public class WMG_Node : MonoBehaviour
{
	public GameObject objectToColor;
}

public class WMG_Axis : MonoBehaviour
{
	public float AxisMinValue;
	public float AxisMaxValue;
	public int AxisNumTicks;
	public bool MinAutoGrow, MaxAutoGrow, MinAutoShrink, MaxAutoShrink;
	public string AxisTitleString = "";
	public int numDecimalsAxisLabels;
	public WMG_List<string> axisLabels = new WMG_List<string>();
	public bool AxisInverted { get; private set; }

	public void InvertAxis()
	{
		AxisInverted = !AxisInverted;
	}
}

public class WMG_Series : MonoBehaviour
{
	public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();

	private readonly List<GameObject> points = new List<GameObject>();

	// One node per point value, each with an Image to colour.
	public List<GameObject> getPoints()
	{
		points.RemoveAll(p => p == null);
		while (points.Count > pointValues.Count)
		{
			Destroy(points[points.Count - 1]);
			points.RemoveAt(points.Count - 1);
		}
		while (points.Count < pointValues.Count)
		{
			GameObject point = new GameObject("Point" + points.Count);
			point.transform.SetParent(transform, false);
			point.AddComponent<Image>();
			point.AddComponent<WMG_Node>().objectToColor = point;
			points.Add(point);
		}
		return points;
	}
}

public class WMG_Axis_Graph : WMG_Graph_Manager
{
	public string graphTitleString = "";
	public List<GameObject> lineSeries = new List<GameObject>();
	public WMG_Axis xAxis;
	public WMG_Axis yAxis;
	public WMG_Axis yAxis2;
	public WMG_Legend legend;
	public GameObject noDataTextObject;
	public bool resizeEnabled;

	public void Init() { }

	/// <summary>
	/// Graph Maker redraws the whole graph on Refresh; here it only matches each series' point
	/// nodes to its point values.
	/// </summary>
	public void Refresh()
	{
		foreach (GameObject series in lineSeries)
		{
			WMG_Series component = series != null ? series.GetComponent<WMG_Series>() : null;
			if (component != null) component.getPoints();
		}
	}
}

public class WMG_Pie_Graph : WMG_Graph_Manager
{
	public enum sortMethod
	{
		None,
	}

	public WMG_List<float> sliceValues = new WMG_List<float>();
	public WMG_List<string> sliceLabels = new WMG_List<string>();
	public WMG_List<Color> sliceColors = new WMG_List<Color>();
	public sortMethod sortBy = sortMethod.None;
	public float animationDuration;
	public Vector2 leftRightPadding;
	public WMG_Legend legend;
	public GameObject background;

	private readonly List<Text> slices = new List<Text>();

	public void Init() { }

	// One child a slice, its text the slice's label and value.
	public void Refresh()
	{
		slices.RemoveAll(s => s == null);
		while (slices.Count > sliceValues.Count)
		{
			Destroy(slices[slices.Count - 1].gameObject);
			slices.RemoveAt(slices.Count - 1);
		}
		while (slices.Count < sliceValues.Count)
		{
			GameObject slice = new GameObject("Slice" + slices.Count);
			slice.transform.SetParent(transform, false);
			slices.Add(slice.AddComponent<Text>());
		}
		for (int i = 0; i < slices.Count; i++)
			slices[i].text = (i < sliceLabels.Count ? sliceLabels[i] : "") + ": " + sliceValues[i];
	}
}
