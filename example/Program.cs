using System;
using System.Linq;
using UnityEngine;
using Unity.MLAgents;

/// <summary>
/// Does the host's part for the scripts of src/: builds in code what the city scene would hold,
/// then runs one Academy step for each line of standard input.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var agent = BuildScene();
        var step = 0;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "reset")
            {
                Academy.Instance.RequestEnvironmentReset();
                line = "";
            }
            Input.HoldKeys(Keys(line));
            Academy.Instance.EnvironmentStep();
            step++;
            Console.WriteLine("step " + step + ": position " + agent.transform.position
                + ", yaw " + agent.transform.rotation.eulerAngles.y.ToString("F1")
                + ", buildings " + GameObject.FindGameObjectsWithTag("building").Length
                + ", observations " + agent.Sensor.Observations.Count);
        }
    }

    /// <summary>
    /// The keys that a line holds down: the letters w, a, s, d and q, in either case.
    /// </summary>
    public static KeyCode[] Keys(string line)
    {
        return line.ToUpperInvariant().Where(c => "WASDQ".Contains(c)).Select(c => Enum.Parse<KeyCode>(c.ToString())).ToArray();
    }

    /// <summary>
    /// Builds the city scene: CitySettings joined to the Academy's reset, and one area with its agent.
    /// </summary>
    public static CityAgent BuildScene()
    {
        new GameObject("CitySettings").AddComponent<CitySettings>().Awake();
        return AddArea(new Vector3(100, 0, 100));
    }

    /// <summary>
    /// Adds a CityArea at position, with its building prefab and an agent that is its child.
    /// </summary>
    public static CityAgent AddArea(Vector3 position)
    {
        var building = new GameObject("Building");
        building.tag = "building";
        building.AddComponent<Renderer>().material = new Material();
        // A prefab is an asset, kept out of the scene.
        GameObject.DestroyImmediate(building);

        var areaObject = new GameObject("CityArea");
        areaObject.transform.position = position;
        var area = areaObject.AddComponent<CityArea>();
        area.building = building;
        area.range = 50;
        area.minNumBuilding = 3;
        area.maxNumBuilding = 8;
        area.buildingColor = new[]
        {
            new Color { r = 0.8f, g = 0.2f, b = 0.2f, a = 1 },
            new Color { r = 0.2f, g = 0.5f, b = 0.9f, a = 1 },
            new Color { r = 0.9f, g = 0.8f, b = 0.3f, a = 1 },
        };

        var agentObject = new GameObject("CityAgent");
        agentObject.tag = "agent";
        agentObject.transform.parent = areaObject.transform;
        agentObject.AddComponent<Rigidbody>();
        var agent = agentObject.AddComponent<CityAgent>();
        agent.m_CityArea = areaObject;
        agent.moveSpeed = 2;
        agent.turnSpeed = 300;
        agent.useVectorObs = true;
        return agent;
    }
}
