/*
 * Holds groups of GameObjects, each keyed by a scenario state string. When given a scenario name,
 * every group whose string matches deactivates its objects. A group latches after its first match,
 * so later calls skip it and nothing is ever reactivated.
 */
using UnityEngine;

public class ObjectsDisabler : MonoBehaviour
{

    [System.Serializable]
    public class ObjToDisableData
    {
        public bool alreadyChecked
        {
            get;
            private set;
        }
        [StringOptionsContainer(dataField = "referenceToScenarioEnum")]
        public string scenarionState;
        public GameObject[] objects;

        /// <summary>
        /// Returns true if the group matches now or has matched before, and false otherwise.
        /// DisableObjectsForGivenScenarioPart ignores the result.
        /// </summary>
        public bool CheckScenario(string screnario)
        {
            if (alreadyChecked)
            {
                return true;
            }

            if (screnario == scenarionState)
            {
                alreadyChecked = true;
                foreach (GameObject go in objects)
                {
                    go.SetActive(false);
                }
                return true;
            }
            return false;
        }
    }

    public ObjToDisableData[] objectsToDisableData;

    void Start()
    {

    }

    public void DisableObjectsForGivenScenarioPart(string scenarioName)
    {
        foreach(ObjToDisableData objToDisData in objectsToDisableData)
        {
            objToDisData.CheckScenario(scenarioName);
        }
    }

    
}
