/*
 * Drives the city scripts through the scene that Program builds, either through
 * Academy.EnvironmentStep or by calling the agent's methods after one such step. Each test's
 * constructor clears the shared scene list, drops the Academy singleton and releases all keys,
 * then builds one area at (100, 0, 100). Because a fresh Academy starts with a reset pending, the
 * first EnvironmentStep of every test also starts every agent's episode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents;
using Xunit;

/// <summary>
/// The jobs of the scripts of src/, in the scene that example/ builds. The scene and the Academy
/// are process-wide, so the tests share this one class, which xunit runs one test at a time, and
/// each starts from an empty scene and a fresh Academy.
/// </summary>
public class CityTests
{
    /// <summary>
    /// Half the side of the area's square, matching the range of 50 that Program sets; the asserts
    /// keep buildings and the agent within center ± Range.
    /// </summary>
    const float Range = 50;

    readonly CityAgent agent;
    readonly Vector3 center;

    public CityTests()
    {
        GameObject.ClearScene();
        // The next Instance is a new Academy with its reset flag set and no OnEnvironmentReset
        // handlers, so the first EnvironmentStep resets.
        Academy.Instance.Dispose();
        // With no arguments, every key is released, so no heuristic sees a key held over from an
        // earlier test.
        Input.HoldKeys();
        agent = Program.BuildScene();
        center = agent.m_CityArea.transform.position;
    }

    [Fact]
    public void EnvironmentResetBuildsTheCity()
    {
        var palette = agent.m_CityArea.GetComponent<CityArea>().buildingColor;
        var previous = new GameObject[0];
        for (var reset = 0; reset < 20; reset++)
        {
            Academy.Instance.RequestEnvironmentReset();
            Academy.Instance.EnvironmentStep();
            var buildings = GameObject.FindGameObjectsWithTag("building");
            // The bounds pair with Program's minNumBuilding 3 and maxNumBuilding 8, with the upper
            // one excluded.
            Assert.InRange(buildings.Length, 3, 7);
            // No building may outlive a reset: each reset must replace the whole previous set.
            Assert.Empty(buildings.Intersect(previous));
            foreach (var building in buildings)
            {
                var position = building.transform.position;
                var scale = building.transform.localScale;
                Assert.InRange(scale.y, 20, 29);
                Assert.InRange(scale.x, 16, 17);
                Assert.InRange(scale.z, 16, 17);
                // Adding half the scale tests the building's far edge, not its center: a building
                // 16 wide centered 42 from center reaches 50, the limit.
                Assert.InRange(Math.Abs(position.x - center.x) + scale.x / 2, 0, Range);
                Assert.InRange(Math.Abs(position.z - center.z) + scale.z / 2, 0, Range);
                // Color is a struct that is compared field by field, so the material must hold one
                // of the palette colors exactly.
                Assert.Contains(building.GetComponent<Renderer>().material.color, palette);
            }
            previous = buildings;
        }
    }

    [Fact]
    public void AreaResetMovesOnlyItsOwnAgents()
    {
        var other = Program.AddArea(new Vector3(-100, 0, -100));
        // Putting the second agent on a marked spot shows whether the first area's reset touches
        // it.
        other.transform.position = new Vector3(1, 2, 3);

        // Every agent in the scene is passed, including the other area's agent, but only this
        // area's agent may move.
        agent.m_CityArea.GetComponent<CityArea>().ResetCityArea(GameObject.FindGameObjectsWithTag("agent"));

        AssertInSpawnSquare(agent.transform.position);
        Assert.Equal(new Vector3(1, 2, 3), other.transform.position);
    }

    [Fact]
    public void EpisodeStartsClearOfTheBuildings()
    {
        var body = agent.GetComponent<Rigidbody>();
        for (var reset = 0; reset < 20; reset++)
        {
            // Setting a nonzero velocity before each reset checks that the episode start sets it
            // back to zero.
            body.velocity = new Vector3(1, 1, 1);
            Academy.Instance.RequestEnvironmentReset();
            Academy.Instance.EnvironmentStep();

            var position = agent.transform.position;
            AssertInSpawnSquare(position);
            foreach (var building in GameObject.FindGameObjectsWithTag("building"))
            {
                var scale = building.transform.localScale;
                var radius = Math.Sqrt(scale.x * scale.x + scale.z * scale.z) / 2;
                var distance = Math.Sqrt(Math.Pow(building.transform.position.x - position.x, 2) + Math.Pow(building.transform.position.z - position.z, 2));
                // The radius is half the building's XZ diagonal, so the agent must stay 5 clear of
                // its bounding circle; for a building 16 by 16 that is about 11.3 + 5 from its
                // center.
                Assert.True(distance - radius >= 5);
            }
            var yaw = agent.transform.rotation.eulerAngles.y;
            // The starting yaw must be a whole number of degrees, to three decimals.
            Assert.Equal(Math.Round(yaw), yaw, 3);
            Assert.Equal(Vector3.zero, body.velocity);
        }
    }

    [Fact]
    public void ObservationsHoldTheAgentAndNineSlotsOfBuildings()
    {
        var area = agent.m_CityArea.GetComponent<CityArea>();
        // A doubled range and exactly 10 buildings, one more than the nine slots, check that only
        // the first nine are observed.
        area.range = 2 * Range;
        area.minNumBuilding = 10;
        area.maxNumBuilding = 11;
        Program.AddArea(new Vector3(-100, 0, -100));
        Academy.Instance.EnvironmentStep();

        // The filter x > 0 keeps this area's buildings, centered at x = 100, and drops the second
        // area's, centered at x = -100.
        var buildings = GameObject.FindGameObjectsWithTag("building").Where(building => building.transform.position.x > 0);
        Assert.Equal(10, buildings.Count());
        var expected = new List<Vector3> { agent.transform.position, agent.transform.rotation.eulerAngles };
        expected.AddRange(NineSlots(buildings.Select(building => building.transform.position)));
        expected.AddRange(NineSlots(buildings.Select(building => building.transform.localScale)));
        expected.AddRange(NineSlots(buildings.Select(building => building.GetComponent<Renderer>().material.color)
            .Select(color => new Vector3(color.r, color.g, color.b))));
        // 2 agent vectors plus 3 groups of 9 slot vectors make 29 vectors of 3 floats, which is
        // 87.
        Assert.Equal(87, agent.Sensor.Observations.Count);
        Assert.Equal(expected.SelectMany(vector => new[] { vector.x, vector.y, vector.z }), agent.Sensor.Observations);

        agent.useVectorObs = false;
        Academy.Instance.EnvironmentStep();
        // The step still gives the agent a new sensor, but nothing is added to it.
        Assert.Empty(agent.Sensor.Observations);
    }

    [Theory]
    [InlineData(1f, 1, 0)]
    [InlineData(2f, 1, 1)]
    [InlineData(3f, 1, -1)]
    [InlineData(4f, 0, 1)]
    [InlineData(5f, 0, -1)]
    [InlineData(0f, 0, 0)]
    [InlineData(6f, 0, 0)]
    [InlineData(-1f, 0, 0)]
    public void ActionMovesAndTurnsTheAgent(float action, int forward, int turn)
    {
        Academy.Instance.EnvironmentStep();
        agent.transform.position = center + new Vector3(0, 4, 0);
        agent.transform.rotation = Quaternion.identity;

        agent.OnActionReceived(new[] { action });

        // Taking 0.02 as the step time, turnSpeed 300 gives 6 degrees per turn, and the move
        // follows the new heading: action 2 ends at (2 sin 6°, 4, 2 cos 6°) from center.
        var yaw = turn * 0.02 * agent.turnSpeed;
        var step = forward * agent.moveSpeed;
        AssertNear(center + new Vector3((float)(Math.Sin(yaw * Math.PI / 180) * step), 4, (float)(Math.Cos(yaw * Math.PI / 180) * step)), agent.transform.position);
        // Adding 360 before the modulo turns a -6 degree turn into 354, to match the [0, 360)
        // range of eulerAngles.
        Assert.Equal((yaw + 360) % 360, agent.transform.rotation.eulerAngles.y, 3);
    }

    [Theory]
    [InlineData(0f, 0, 1)]
    [InlineData(90f, 1, 0)]
    [InlineData(180f, 0, -1)]
    [InlineData(270f, -1, 0)]
    public void StepPastTheEdgeStopsAtTheEdge(float yaw, int x, int z)
    {
        Academy.Instance.EnvironmentStep();
        // A step of 150 passes the edge, 50 from center, in each of the four headings, so only
        // clamping can leave the agent on the edge.
        agent.moveSpeed = 3 * Range;
        agent.transform.position = center + new Vector3(0, 4, 0);
        agent.transform.rotation = Quaternion.Euler(new Vector3(0, yaw, 0));

        agent.OnActionReceived(new[] { 1f });

        AssertNear(center + new Vector3(x * Range, 4, z * Range), agent.transform.position);
    }

    [Theory]
    [InlineData("w", 1f)]
    [InlineData("d", 2f)]
    [InlineData("a", 3f)]
    [InlineData("q", 4f)]
    [InlineData("s", 5f)]
    [InlineData("", 0f)]
    [InlineData("wdaqs", 5f)]
    public void HeldKeysChooseTheAction(string keys, float action)
    {
        Academy.Instance.EnvironmentStep();
        var position = agent.transform.position;
        var rotation = agent.transform.rotation;
        // A direct call records where the action leads, then the pose is restored so that the
        // keyed step starts from the same place.
        agent.MoveAgent(new[] { action });
        var expectedPosition = agent.transform.position;
        var expectedRotation = agent.transform.rotation;
        agent.transform.position = position;
        agent.transform.rotation = rotation;

        // With all five keys held, the expected action is 5, the one that s alone gives.
        Input.HoldKeys(Program.Keys(keys));
        Academy.Instance.EnvironmentStep();

        Assert.Equal(expectedPosition, agent.transform.position);
        Assert.Equal(expectedRotation, agent.transform.rotation);
    }

    [Theory]
    [InlineData(0x102030)]
    [InlineData(0x7F102030)]
    [InlineData(unchecked((int)0xFF102030))]
    public void ToColorUnpacksTheLow24Bits(int hexVal)
    {
        // 0x102030 gives r 16, g 32 and b 48 whether the high byte is 0x00, 0x7F or 0xFF, and
        // alpha is 255 every time.
        Assert.Equal(new Color32(16, 32, 48, 255), agent.ToColor(hexVal));
    }

    void AssertInSpawnSquare(Vector3 position)
    {
        Assert.Equal(4, position.y);
        // The spawn offset lies 15 in from each side, so it is within [-35, 35] on X and Z, with y
        // fixed at 4.
        Assert.InRange(position.x - center.x, -Range + 15, Range - 15);
        Assert.InRange(position.z - center.z, -Range + 15, Range - 15);
    }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
        Assert.Equal(expected.z, actual.z, 3);
    }

    static IEnumerable<Vector3> NineSlots(IEnumerable<Vector3> values)
    {
        // Pads with zero vectors and cuts at nine: 10 buildings give their first nine, and 3
        // buildings give three plus six zeros.
        return values.Concat(Enumerable.Repeat(Vector3.zero, 9)).Take(9);
    }
}
