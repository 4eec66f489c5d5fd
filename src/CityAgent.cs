/*
 * Drives one ML-Agents agent over a square area of half-width area.range around m_CityArea.
 * CollectObservations reports the agent's pose and up to nine "building"-tagged objects in that
 * square. OnEpisodeBegin drops the agent at a random spot clear of every building.
 * OnActionReceived hands one discrete action code to MoveAgent, which turns and steps the
 * transform directly and clamps it inside the square. Heuristic maps keys to the same codes. The
 * listBuilding field is overwritten by both CollectObservations and OnEpisodeBegin, so neither
 * relies on what the other left there.
 */
using System.Linq;
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;

public class CityAgent : Agent
{
    /// <summary>
    /// Settings for City
    /// </summary>
    private CitySettings m_CitySetting;

    public GameObject m_CityArea;
    private CityArea area; //City Area Script

    private Rigidbody m_AgentRb;
    private GameObject[] listBuilding;


    public float turnSpeed, moveSpeed;


    public bool useVectorObs;


    EnvironmentParameters m_ResetParams;


    /// <summary>
    /// Sets up reference vars.
    /// </summary>
    public override void Initialize()
    {
        m_AgentRb = GetComponent<Rigidbody>();

        area = m_CityArea.GetComponent<CityArea>();
        m_CitySetting = FindObjectOfType<CitySettings>();


        m_ResetParams = Academy.Instance.EnvironmentParameters;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        // When useVectorObs is false nothing is added. Otherwise the vector is always 87 floats:
        // position 3, Euler rotation 3, then nine slots each of position, scale and colour (3 × 9
        // × 3).
        if (useVectorObs)
        {
            // Learning Agent Position Observation
            sensor.AddObservation(this.transform.position);

            // Agent Rotation Observation
            sensor.AddObservation(this.transform.rotation.eulerAngles);
            Debug.Log("agent rotation" + this.transform.rotation.eulerAngles);

            // hull observations: the first 9 buildings inside this area's square
            listBuilding = GameObject.FindGameObjectsWithTag("building").Where(building =>
                Mathf.Abs(building.transform.position.x - m_CityArea.transform.position.x) <= area.range
                && Mathf.Abs(building.transform.position.z - m_CityArea.transform.position.z) <= area.range).Take(9).ToArray();

            Debug.Log("numBuilding" + listBuilding.Length);

            // Counts the filled slots so the padding loop below adds only the missing ones, e.g. 4
            // buildings found gives 5 zero vectors.
            var buildingInd = 0;
            // Slot order follows the search result, so it is not stable between steps.
            foreach (GameObject building in listBuilding)
            {
                // Hull Position Observation
                sensor.AddObservation(building.transform.position);
                Debug.Log("building - " + buildingInd + " postion - " + building.transform.position);
                buildingInd++;
            }

            // Pads to 9 slots so the vector size stays fixed.
            while (buildingInd < 9) {
                sensor.AddObservation(Vector3.zero);
                buildingInd++;
            }

            // hull observations
            buildingInd = 0;
            // Iterates the same listBuilding again, so scale slot i belongs to the same building
            // as position slot i.
            foreach (GameObject building in listBuilding)
            {
                // Hull Scale Observation
                sensor.AddObservation(building.transform.localScale);
                Debug.Log("building - " + buildingInd + " scale - " + building.transform.localScale);
                buildingInd++;
            }
            while (buildingInd < 9)
            {
                sensor.AddObservation(Vector3.zero);
                buildingInd++;
            }

            // Hull Color Observation
            buildingInd = 0;
            foreach (GameObject building in listBuilding)
            {
                var hullColor = building.GetComponent<Renderer>().material.color;
                // Only RGB is sent; alpha is dropped to keep three floats per slot.
                sensor.AddObservation(new Vector3(hullColor.r, hullColor.g, hullColor.b));
                buildingInd++;
            }
            while (buildingInd < 9)
            {
                sensor.AddObservation(Vector3.zero);
                buildingInd++;
            }

        }
    }

    /// <summary>
    /// Unpacks a 0xRRGGBB integer into an opaque colour; bits above the low 24 are masked away. For
    /// example, 0x336699 gives r=51, g=102, b=153, a=255.
    /// </summary>
    public Color32 ToColor(int hexVal)
    {
        byte r = (byte)((hexVal >> 16) & 0xFF);
        byte g = (byte)((hexVal >> 8) & 0xFF);
        byte b = (byte)(hexVal & 0xFF);
        return new Color32(r, g, b, 255);
    }


    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("agent")) // agent crush
        {
            var positionX = this.transform.position.x;
            var positionY = this.transform.position.y;
            var positionZ = this.transform.position.z;

            this.transform.position = new Vector3(positionX, positionY, positionZ);
        }
    }

    public override void OnActionReceived(float[] vectorAction)
    {
        MoveAgent(vectorAction);
    }

    public void MoveAgent(float[] act)
    {
        var forwardAxis = 0f;
        var leftAxis = Vector3.zero;

        // Flooring turns the float action into a code. 1 moves forward; 2 and 3 move forward while
        // turning about +up or -up; 4 and 5 only turn. Any other value, including 0, leaves
        // leftAxis zero and forwardAxis 0.
        var action = Mathf.FloorToInt(act[0]);

        var AgentpositionX = this.transform.position.x;
        var AgentpositionY = this.transform.position.y;
        var AgentpositionZ = this.transform.position.z;


        switch (action)
        {
            case 1:
                forwardAxis = moveSpeed;
                break;
            case 2:
                forwardAxis = moveSpeed;
                leftAxis = this.transform.up * 1f;
                break;
            case 3:
                forwardAxis = moveSpeed;
                leftAxis = this.transform.up * -1f;
                break;
            case 4:
                forwardAxis = 0f;
                leftAxis = this.transform.up * 1f;
                break;
            case 5:
                forwardAxis = 0f;
                leftAxis = this.transform.up * -1f;
                break;
            default:
                break;
        }

        // The turn happens before the step, so the step below uses the new heading. The angle is
        // in degrees, 0.02 × turnSpeed per action.
        this.transform.Rotate(leftAxis, 0.02f * turnSpeed);

        var agentRotation = this.transform.rotation.eulerAngles; // player_agent Rotation
        // Turns Unity yaw (measured from +z toward +x) into a math angle from +x: yaw 0 gives 90°,
        // a step along +z; yaw 90 gives 0°, a step along +x. Each step is moveSpeed units, and y
        // is unchanged.
        AgentpositionX = AgentpositionX + Mathf.Cos((90 - agentRotation[1]) / 180 * Mathf.PI) * forwardAxis;
        AgentpositionZ = AgentpositionZ + Mathf.Sin((90 - agentRotation[1]) / 180 * Mathf.PI) * forwardAxis;

        // Clamps to [centre-range, centre+range] on each axis. With centre x=100 and range 50,
        // x=160 becomes 150.
        if (AgentpositionX < (-area.range + m_CityArea.transform.position.x))
            AgentpositionX = -area.range + m_CityArea.transform.position.x;
        if (AgentpositionX > (area.range + m_CityArea.transform.position.x))
            AgentpositionX = area.range + m_CityArea.transform.position.x;

        if (AgentpositionZ < (-area.range + m_CityArea.transform.position.z))
            AgentpositionZ = -area.range + m_CityArea.transform.position.z;
        if (AgentpositionZ > (area.range + m_CityArea.transform.position.z))
            AgentpositionZ = area.range + m_CityArea.transform.position.z;


        // Position is written straight to the transform rather than moved through the Rigidbody.
        this.transform.position = new Vector3(AgentpositionX, AgentpositionY, AgentpositionZ);
    }

    public override void OnEpisodeBegin()
    {
        m_AgentRb.velocity = Vector3.zero;

        // Find the building
        listBuilding = GameObject.FindGameObjectsWithTag("building");

        // Holds each building's clearance from the candidate spawn: centre distance minus its
        // footprint's half-diagonal.
        float[] distance_arr = new float[listBuilding.Length];

        var buildingInd = 0;
        float xx = 0.0f;
        float zz = 0.0f;

        // The 15-unit margin keeps the spawn well inside the square walls enforced in MoveAgent.
        xx = Random.Range(-area.range + 15f, area.range - 15f) + area.transform.position.x;
        zz = Random.Range(-area.range + 15f, area.range - 15f) + area.transform.position.z;


        foreach (GameObject building_each in listBuilding)
        {
            float tempX = Mathf.Pow(building_each.transform.position.x - xx, 2);
            float tempZ = Mathf.Pow(building_each.transform.position.z - zz, 2);
            float localxx = Mathf.Pow(building_each.transform.localScale.x / 2, 2);
            float localzz = Mathf.Pow(building_each.transform.localScale.z / 2, 2);
            // Radius of the circle enclosing the box footprint. A 16×16 footprint gives
            // sqrt(64+64) ≈ 11.31, so a centre 20 away leaves about 8.69 of clearance.
            float radius = Mathf.Sqrt(localxx + localzz);

            distance_arr[buildingInd] = Mathf.Sqrt(tempX + tempZ) - radius;
            buildingInd++;
        }

        // Resamples until every building, in any area since the tag search is global, is at least
        // 5 units clear. With no buildings the array is empty and the first sample is kept.
        while (distance_arr.Length > 0 && Mathf.Min(distance_arr) < 5)
        {
            xx = Random.Range(-area.range + 15f, area.range - 15f) + area.transform.position.x;
            zz = Random.Range(-area.range + 15f, area.range - 15f) + area.transform.position.z;


            buildingInd = 0;
            foreach (GameObject building_each in listBuilding)
            {
                float tempX = Mathf.Pow(building_each.transform.position.x - xx, 2);
                float tempZ = Mathf.Pow(building_each.transform.position.z - zz, 2);
                float localxx = Mathf.Pow(building_each.transform.localScale.x / 2, 2);
                float localzz = Mathf.Pow(building_each.transform.localScale.z / 2, 2);
                float radius = Mathf.Sqrt(localxx + localzz);

                distance_arr[buildingInd] = Mathf.Sqrt(tempX + tempZ) - radius;
                buildingInd++;
            }
        }


        // Height is fixed at 4 in world space, not offset by the area's y.
        this.transform.position = new Vector3(xx, 4, zz);
        // The int overload of Random.Range excludes 360, so the yaw is a whole degree from 0 to
        // 359.
        this.transform.rotation = Quaternion.Euler(new Vector3(0f, Random.Range(0, 360)));
    }

    public override void Heuristic(float[] actionsOut)
    {

        // Later checks overwrite earlier ones, so with several keys held the priority is S, Q, A,
        // W, then D. With no key the code is 0, meaning no move.
        actionsOut[0] = 0;
        if (Input.GetKey(KeyCode.D))
        {
            actionsOut[0] = 2;
        }
        if (Input.GetKey(KeyCode.W))
        {
            actionsOut[0] = 1;
        }
        if (Input.GetKey(KeyCode.A))
        {
            actionsOut[0] = 3;
        }
        if (Input.GetKey(KeyCode.Q))
        {
            actionsOut[0] = 4;
        }
        if (Input.GetKey(KeyCode.S))
        {
            actionsOut[0] = 5;
        }
    }
}
