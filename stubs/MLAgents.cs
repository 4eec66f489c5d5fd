// Stand-in for the ML-Agents package, written from the calls of src/ and the few that a host
// needs to step it. It is not ML-Agents: no trainer or model connects, so every step runs the
// agents' heuristics, as heuristic inference would.
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        /// <summary>
        /// The observations added so far, three floats for each vector.
        /// </summary>
        public readonly List<float> Observations = new List<float>();

        public void AddObservation(Vector3 observation)
        {
            Observations.Add(observation.x);
            Observations.Add(observation.y);
            Observations.Add(observation.z);
        }
    }
}

namespace Unity.MLAgents
{
    public class EnvironmentParameters
    {
    }

    public class Agent : MonoBehaviour
    {
        internal bool initialized;

        /// <summary>
        /// The sensor that this agent's last step collected its observations into.
        /// </summary>
        public VectorSensor Sensor { get; internal set; }

        public virtual void Initialize()
        {
        }

        public virtual void OnEpisodeBegin()
        {
        }

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(float[] vectorAction)
        {
        }

        public virtual void Heuristic(float[] actionsOut)
        {
        }
    }

    public class Academy
    {
        static Academy s_Instance;

        bool m_ResetRequested = true;

        public static Academy Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new Academy();
                }
                return s_Instance;
            }
        }

        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

        public event System.Action OnEnvironmentReset;

        /// <summary>
        /// Asks for an environment reset before the next step, as a trainer would.
        /// </summary>
        public void RequestEnvironmentReset()
        {
            m_ResetRequested = true;
        }

        /// <summary>
        /// Lets Instance start over with a fresh Academy.
        /// </summary>
        public void Dispose()
        {
            if (s_Instance == this)
            {
                s_Instance = null;
            }
        }

        /// <summary>
        /// On the first step and after a requested reset, resets the environment and starts an
        /// episode for every agent in the scene; then every agent observes, decides by its
        /// heuristic and acts.
        /// </summary>
        public void EnvironmentStep()
        {
            if (m_ResetRequested)
            {
                m_ResetRequested = false;
                OnEnvironmentReset?.Invoke();
                foreach (var agent in Object.FindObjectsOfType<Agent>())
                {
                    if (!agent.initialized)
                    {
                        agent.Initialize();
                        agent.initialized = true;
                    }
                    agent.OnEpisodeBegin();
                }
            }
            foreach (var agent in Object.FindObjectsOfType<Agent>())
            {
                agent.Sensor = new VectorSensor();
                agent.CollectObservations(agent.Sensor);
                var actions = new float[1];
                agent.Heuristic(actions);
                agent.OnActionReceived(actions);
            }
        }
    }
}
