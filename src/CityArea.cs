/*
 * Fills a square of half-width range around this object with randomly sized, coloured box
 * buildings, and repositions agents parented to it. ResetCityArea first moves those agents, then
 * calls CreateBuilding. CreateBuilding therefore checks clearance against their new positions.
 * Each building's spot is resampled until it is 5 units clear of this area's agent.
 */
using UnityEngine;

public class CityArea : MonoBehaviour
{
    public GameObject building;

    public int minNumBuilding;
    public int maxNumBuilding;

    public Color[] buildingColor;

    public float range;


    private GameObject[] agents;
    private GameObject agent;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }


    void CreateBuilding(int minNumBuilding, int maxNumBuilding, GameObject building)
    {
        // The int overload excludes the maximum, so the count is min to max-1.
        int numBuilding = UnityEngine.Random.Range(minNumBuilding, maxNumBuilding);

        // Learning Agent 찾기.
        agents = GameObject.FindGameObjectsWithTag("agent");


        for (int i = 0; i < numBuilding; i++)
        {
            // Heights are 20–29 and footprints are 16 or 17 per side.
            int temp_height = UnityEngine.Random.Range(20, 30);
            int temp_scaleX = UnityEngine.Random.Range(16, 18);
            int temp_scaleZ = UnityEngine.Random.Range(16, 18);
            float distance = 0.0f;

            // Integer division makes the half-size 8 for both 16 and 17, keeping the footprint
            // inside the square with a 1-unit margin. For range 50 the offset is within [-41, 41].
            float temp_x = UnityEngine.Random.Range(-range + temp_scaleX / 2 + 1, range - temp_scaleX / 2 - 1) + transform.position.x;
            float temp_z = UnityEngine.Random.Range(-range + temp_scaleZ / 2 + 1, range - temp_scaleZ / 2 - 1) + transform.position.z;
            // Clearance is checked only against the first agent of this area; with none, agent is
            // null and this throws.
            agent = System.Array.Find(agents, each => each.transform.parent == transform);

            // distance starts at 0, so the loop always runs and the samples above are replaced.
            while (distance < 5)
            {
                temp_x = UnityEngine.Random.Range(-range + temp_scaleX / 2 + 1, range - temp_scaleX / 2 - 1) + transform.position.x;
                temp_z = UnityEngine.Random.Range(-range + temp_scaleZ / 2 + 1, range - temp_scaleZ / 2 - 1) + transform.position.z;


                float tempX = Mathf.Pow(agent.transform.position.x - temp_x, 2);
                float tempZ = Mathf.Pow(agent.transform.position.z - temp_z, 2);
                float localxx = Mathf.Pow(temp_scaleX / 2f, 2);
                float localzz = Mathf.Pow(temp_scaleZ / 2f, 2);
                float radius = Mathf.Sqrt(localxx + localzz);

                // Same clearance formula as the agent's spawn check, but with float halves, so 17
                // gives 8.5.
                distance = Mathf.Sqrt(tempX + tempZ) - radius;
            }


            // Placing the centre at half the height puts the base at y=0.
            Vector3 temp_position = new Vector3(temp_x, temp_height / 2f, temp_z);


            var new_building = Instantiate(building, temp_position, Quaternion.identity);
            // The colour index is drawn from 0 to Length-1.
            int max = buildingColor.Length;


            var color_idx = UnityEngine.Random.Range(0, max);
            new_building.GetComponent<Renderer>().material.color = buildingColor[color_idx];
            // Emission is set to the same colour so the glow matches the base colour.
            new_building.GetComponent<Renderer>().material.SetColor("_EmissionColor", buildingColor[color_idx]);

            // Scale is applied after Instantiate; its height matches the y = height/2 centre
            // chosen above.
            new_building.transform.localScale = new Vector3(temp_scaleX, temp_height, temp_scaleZ);
        }
    }

    /// <summary>
    /// Receives every agent in the scene and moves only those whose parent is this area.
    /// </summary>
    public void ResetCityArea(GameObject[] agents)
    {
        foreach (GameObject agent in agents)
        {
            if (agent.transform.parent == gameObject.transform)
            {
                // Unlike the agent's own spawn, the whole vector, including y=4, is offset by this
                // area's position.
                agent.transform.position = new Vector3(Random.Range(-range + 15f, range - 15f), 4, Random.Range(-range + 15f, range - 15f)) + transform.position;
                agent.transform.rotation = Quaternion.Euler(new Vector3(0f, Random.Range(0, 360)));
            }
        }

        CreateBuilding(minNumBuilding, maxNumBuilding, building); //건물 생성하기
    }
}
