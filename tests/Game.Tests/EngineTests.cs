using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// A game behaviour on the stand-in engine: its messages and a delayed action run at their simulated times.
    /// </summary>
    public class EngineTests
    {
        class Probe : MonoBehaviourWrapper
        {
            public readonly List<string> calls = new List<string>();
            int updates, fixedUpdates;

            void Awake() { calls.Add("Awake@" + Time.time.ToString("0.00")); }

            void Start()
            {
                calls.Add("Start@" + Time.time.ToString("0.00"));
                StartDelayedCoroutine(() => calls.Add("Delayed@" + Time.time.ToString("0.00")), 0.5f);
            }

            void Update() { updates++; }

            void FixedUpdate() { fixedUpdates++; }

            public (int, int) Counts() { return (updates, fixedUpdates); }
        }

        [Fact]
        public void MessagesAndADelayedActionRunAtTheirSimulatedTimes()
        {
            Host.Reset();
            Probe probe = new GameObject("Probe").AddComponent<Probe>();

            Host.Run(0.4f);
            Assert.Equal(new[] { "Awake@0.00", "Start@0.02" }, probe.calls);
            Host.Run(0.2f);

            Assert.Equal(new[] { "Awake@0.00", "Start@0.02", "Delayed@0.52" }, probe.calls);
            Assert.Equal((36, 30), probe.Counts());
            Assert.True(probe.isActiveAndEnabled);
        }
    }
}
