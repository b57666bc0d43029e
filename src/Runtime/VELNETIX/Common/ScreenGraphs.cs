/*
 * Shows line graphs for the horses of one race, adding or removing a graph as each horse is
 * toggled. Graph objects live in GraphManager's LineGraphPool, and the horse each one belongs to
 * sits in LineGraphHorsePool at the same index. horseList.boolArray marks which horse indexes have
 * a graph, and selectedHorses counts them. Open must receive OpenData carrying the horse and the
 * race, because selecting a horse by index reads the race's horse array. Closing destroys all
 * graphs, clears both pools and the flags, and shuts any open axis dropdown.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Briteto.VELNETIX
{
    public class ScreenGraphs : UISlideBlockDraggable, IScreen
    {
        [SerializeField]
        private UIHorseList horseList;

        RaceHorse selectedHorse;
        RaceData selectedRace;

        public WMG_LineGraphAxisButton[] AxisButtons;

        public int selectedHorses;

        public MonoBehaviour MonoBehaviour => this;

        protected override void Awake()
        {
            base.Awake();

            // The serialized reference is replaced by the first UIHorseList found in the scene.
            horseList = FindObjectOfType<UIHorseList>();
        }

        public void ClearGraphs()
        {
            
            // Destroys every pooled graph object, then empties both pools together so their
            // indexes stay paired.
            for (int i = 0; i < GraphManager.Instance.LineGraphPool.Count; i++)
            {
                Destroy(GraphManager.Instance.LineGraphPool[i]);
            }
            GraphManager.Instance.LineGraphPool.Clear();
            GraphManager.Instance.LineGraphHorsePool.Clear();

            if(null != horseList)
            {
                for (int i = 0; i < horseList.boolArray.Length; i++)
                {
                    horseList.boolArray[i] = false;
                }
            }
            selectedHorses = 0;

            for (int i = 0; i < AxisButtons.Length; i++)
            {
                // Open axis dropdowns are toggled shut so none stays open over the cleared graphs.
                if (AxisButtons[i].GetComponent<DropdownMenu>().IsOpen)
                {
                    AxisButtons[i].GetComponent<DropdownMenu>().ToggleDropDownMenu();
                }
            }
        }

        public override void OnCloseButtonClicked()
        {
           ScreenManager.CloseScreen<ScreenGraphs>();
        }

        public override void Close()
        {
            ClearGraphs();
            // Marks that no graph exists, so SelectHorseByIndex stops redrawing until a graph is
            // created again.
            horseList.GraphCreated = false;
            base.Close();
        }

        public void InvertAxis(int axis)
        {
            GraphManager.Instance.InvertAxis(axis);
        }

        public override void Open(object data = null)
        {

            // A null argument also fails this test, and the screen is then not opened.
            if (data is not OpenData)
            {
                Debug.LogError("Invalid data passed into ScreenGraphs!");
                return;
            }
            base.Open(data);

            var openData = data as OpenData;

            selectedHorse = openData.HorseData;

            selectedRace = openData.RaceData;

        }

        public class OpenData {
            public RaceHorse HorseData { get; private set; }
            public RaceData RaceData { get; private set; }
            public OpenData(RaceHorse newHorseData, RaceData newRaceData) {
                HorseData     = newHorseData;
                RaceData = newRaceData;
            }
        }

        void SelectHorseByIndex(int horseIndex)
        {
            // Set before RefreshScreen, which draws or deletes the graph of selectedHorse.
            selectedHorse = selectedRace.Horses[horseIndex];
            if (horseList.GraphCreated)
            {
                RefreshScreen(horseIndex);
            }

        }

        public void RefreshScreen(int horseIndex)
        {
                // Toggles the horse's flag: a horse without a graph gets one and raises the count,
                // and a shown horse loses its graph. The count is lowered before DeleteGraphSmall
                // runs, which uses it as its loop bound.
                if (!horseList.boolArray[horseIndex])
                {
                    horseList.boolArray[horseIndex] = true;
                    horseList.ShowHorseGraph(selectedHorse);
                    selectedHorses++;
                }
                else if (horseList.boolArray[horseIndex])
                {
                    horseList.boolArray[horseIndex] = false;
                    selectedHorses--;
                DeleteGraphSmall();
                }
        }

        public void DeleteGraph(WMG_Axis_Graph graph)
        {
            GameObject graphObject = graph.gameObject;
            var graphManager = GraphManager.Instance;

            // find graph in pool
            int preExistingGraphPoolIndex = graphManager.LineGraphPool.FindIndex(x => x == graphObject);
            if (preExistingGraphPoolIndex >= 0)
            {
                Destroy(GraphManager.Instance.LineGraphPool[preExistingGraphPoolIndex]);

                // unmark as shown
                int isShownIndex = graphManager.LineGraphHorsePool[preExistingGraphPoolIndex].HorseNumber - 1;
                // Horse numbers start at 1 while flags start at 0, so horse number 3 clears flag
                // 2.
                horseList.boolArray[isShownIndex] = false;

                // remove from pool
                graphManager.LineGraphPool.RemoveAt(preExistingGraphPoolIndex);
                // Removing at the same index from both pools keeps them paired.
                graphManager.LineGraphHorsePool.RemoveAt(preExistingGraphPoolIndex);
                // The count is lowered only in the large landscape layout.
                if (ScreenManager.Instance.UILayout == UILayout.LargeLandscape)
                {
                    selectedHorses--;
                }
            }
        }

        public void DeleteGraphSmall()
        {
            WMG_Axis_Graph[] graphs = GetComponentsInChildren<WMG_Axis_Graph>();
            var graphManager = GraphManager.Instance;
            for (int count = 0; count <= selectedHorses; count++)
            {
                string graphTitle;
                // The title to match is the name alone when ProgramNumber is empty; otherwise it
                // is the program number, a dash and the name, such as "7 - Name".
                if (string.IsNullOrEmpty(selectedHorse.ProgramNumber))
                {
                    graphTitle = selectedHorse.Name;
                }
                else
                {
                    graphTitle = selectedHorse.ProgramNumber + " - " + selectedHorse.Name;
                }
                if (graphManager.LineGraphPool[count].GetComponentInChildren<WMG_Axis_Graph>().graphTitleString.Equals(graphTitle))
                {
                    Destroy(GraphManager.Instance.LineGraphPool[count]);

                    // remove from pool
                    GraphManager.Instance.LineGraphPool.RemoveAt(count);
                    // The horse pool is searched by value here, not by index.
                    GraphManager.Instance.LineGraphHorsePool.Remove(selectedHorse);
                    break;
                }
            }
        }
    }
}
