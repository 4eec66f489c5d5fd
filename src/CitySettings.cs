using UnityEngine;
using Unity.MLAgents;


public class CitySettings : MonoBehaviour
{
    [HideInInspector]
    public GameObject[] agents;
    [HideInInspector]
    public CityArea[] listArea;

    public void Awake()
    {
        // Every environment reset rebuilds all areas from scratch.
        Academy.Instance.OnEnvironmentReset += EnvironmentReset;
    }

    private void EnvironmentReset()
    {
        var buildings = GameObject.FindGameObjectsWithTag("building");
        // Destroyed at once, so the new buildings and episodes of this frame don't find them by tag.
        ClearObjects(buildings);

        agents = GameObject.FindGameObjectsWithTag("agent");
        listArea = FindObjectsOfType<CityArea>();
        foreach (CityArea area in listArea)
        {
            area.ResetCityArea(agents);
        }
    }

    private void ClearObjects(GameObject[] objects)
    {
        foreach (var building in objects)
        {
            DestroyImmediate(building);
        }
    }
}
