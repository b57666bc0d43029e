// Stand-in for the studio's Graph Maker axis button: names the form data its line graph axis shows.
using UnityEngine;

public class WMG_LineGraphAxisButton : MonoBehaviour
{
	public Briteto.VELNETIX.GraphManager.GraphDataType graphDataType;
}
